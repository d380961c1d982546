// Stand-in for the Galvelin.Common settings provider: keeps application settings in an XML file,
// <Settings> with one element per value, at ApplicationSettingsDirectory/ApplicationName.settings.
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace Galvelin.Common.Settings
{
    public abstract class FileStorageSettingsProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; }

        public abstract string ApplicationSettingsDirectory { get; }

        public abstract string UserSettingsDirectory { get; }

        public string ApplicationSettingsFilePath => Path.Combine(ApplicationSettingsDirectory, ApplicationName + ".settings");

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var path = ApplicationSettingsFilePath;
            var root = File.Exists(path) ? XDocument.Load(path).Root : null;
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                var element = root?.Element(property.Name);
                if (element != null)
                {
                    value.SerializedValue = element.Value;
                }

                value.IsDirty = false;
                values.Add(value);
            }

            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            var root = new XElement("Settings");
            foreach (SettingsPropertyValue value in collection)
            {
                root.Add(new XElement(value.Name, value.SerializedValue as string ?? string.Empty));
            }

            var path = ApplicationSettingsFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            new XDocument(root).Save(path);
        }
    }
}

namespace Galvelin.Common.Settings.Storage
{
    public interface IStorage
    {
        void ReadFromStorage();
        void SaveToStorage();
    }
}

namespace Galvelin.Common.Version
{
    public static class ConnectivityStorageVersions
    {
        /// <summary>
        /// The storage version before the current one.
        /// </summary>
        public const int CORE_2 = 1;
    }
}
