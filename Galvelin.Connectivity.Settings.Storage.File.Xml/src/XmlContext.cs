/*
 * Translates between settings-file text and IConnectivitySettings by way of XmlStorage. XmlStorage
 * is a serializable class whose elements under a Settings root hold the version, the flags, the
 * thread count and one JSON string per section. Reading returns null for blank text; otherwise it
 * normalizes boolean text, deserializes into XmlStorage and hands the result to the converter.
 * Writing asks the converter for raw properties at version 2, copies them into a detached
 * XmlStorage and serializes that. Written content is therefore version 2 whatever version was
 * read.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Galvelin.Common.Settings.ConfigurationRepository.Context;
using Galvelin.Connectivity.Core.Base;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Converters;
using log4net.Core;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    [Serializable]
    [XmlRoot("Settings")]
    public class XmlStorage : IRawConnectivityProperties
    {
        /// <summary>
        /// These names are the XML element names in the file. Changing one changes the format, and
        /// existing files would no longer fill that property.
        /// </summary>
        private const string VERSION = "SettingsVersion";
        private const string DEBUG = "IsDebug";
        private const string ADDITIONAL = "AdditionalSettings";
        private const string PROXY = "ProxySettings";
        private const string WEB_CONNECTION = "WebServiceConnection";
        private const string THREADS_COUNT = "CountOfParallelThreads";
        private const string LOGINS = "LoginsSettings";
        private const string SEARCH = "SearchSettings";

        public XmlStorage()
        {
        }

        /// <summary>
        /// Copies all eight values into a plain object with no shared backing. A null source leaves
        /// the defaults: 0, false and null strings.
        /// </summary>
        public XmlStorage(IRawConnectivityProperties obj)
        {
            if (obj == null) return;
            
            this.Version = obj.Version;
            this.IsDebug = obj.IsDebug;
            this.CountOfParallelThread = obj.CountOfParallelThread;
            this.SearchSettingsJson = obj.SearchSettingsJson;
            this.WebServiceSettingsJson = obj.WebServiceSettingsJson;
            this.LoginsSettingsJson = obj.LoginsSettingsJson;
            this.ProxySettingsJson = obj.ProxySettingsJson;
            this.AdditionalSettingsJson = obj.AdditionalSettingsJson;
        }

        [XmlElement(VERSION)]
        public int Version { get; set; }

        [XmlElement(DEBUG)]
        public bool IsDebug { get; set; }

        [XmlElement(THREADS_COUNT)]
        public int CountOfParallelThread { get; set; }

        [XmlElement(SEARCH)]
        public string SearchSettingsJson { get; set; }

        [XmlElement(WEB_CONNECTION)]
        public string WebServiceSettingsJson { get; set; }

        [XmlElement(LOGINS)]
        public string LoginsSettingsJson { get; set; }

        [XmlElement(PROXY)]
        public string ProxySettingsJson { get; set; }

        [XmlElement(ADDITIONAL)]
        public string AdditionalSettingsJson { get; set; } 
    }

    internal class XmlContext : IFileContentContext<IConnectivitySettings>
    {
        private readonly ISettingsConverter<IRawConnectivityProperties> _converter;
        
        public XmlContext(ISettingsConverter<IRawConnectivityProperties> converter)
        {
            // A missing converter fails here rather than at the first conversion.
            this._converter = converter ?? throw new ArgumentNullException(nameof(converter),"The XML content converter is not provided!");
        }
        
        public IConnectivitySettings Convert(string rawContent)
        {
            // Whitespace-only content counts as empty and gives null, not a deserialization error.
            if (string.IsNullOrWhiteSpace(rawContent))
            {
                return ReturnNullAsCannotParseContent();
            }

            return ParseContent(rawContent);
        }

        public string Convert(IConnectivitySettings settings)
        {
            if (settings == null)
            {
                return null;
            }
            
            return ConvertToLastSupportedVersionOfXmlContent(settings);
        }

        private static XmlSerializer GetSerializerToXmlStorage()
        {
            return new XmlSerializer(typeof(XmlStorage));
        }
        
        private static ConnectivitySettings ReturnNullAsCannotParseContent()
        {
            "Content of the settings file is not provided or empty!".ToLog(Level.Warn);
            return null;
        }
        
        private IConnectivitySettings ParseContent(string content)
        {
            "Read XML properties from the content".ToLog(Level.Debug);
            var storage = ReadStorageDataFromXml(content);
            
            "Convert content to the ConnectivitySettings object".ToLog(Level.Debug);
            return this._converter.Convert(storage);
        }

        private IRawConnectivityProperties ReadStorageDataFromXml(string xmlContent)
        {
            var normalizedContent = NormalizeBooleanValues(xmlContent);
            using (var textReader = new StringReader(normalizedContent))
            {
                // Malformed XML, or a root other than Settings, makes Deserialize throw, and
                // nothing here catches it.
                return (XmlStorage) GetSerializerToXmlStorage().Deserialize(textReader);
            }
        }
        
        /// <summary>
        /// Lowers a whole element value of "true"/"false" in any case, because XmlSerializer accepts
        /// only lowercase booleans; text inside the JSON strings stays. For example, an IsDebug
        /// element holding "True" holds "true" afterwards.
        /// </summary>
        private static string NormalizeBooleanValues(string content)
        {
            return Regex.Replace(content, @">\s*(true|false)\s*</", m => m.Value.ToLowerInvariant(), RegexOptions.IgnoreCase);
        }
        
        private string ConvertToLastSupportedVersionOfXmlContent(IConnectivitySettings settings)
        {
            "Prepare the xml storage with raw xml data".ToLog(Level.Debug);
            // With the FileStorageFactory of the default repository, this conversion also writes
            // the values into the shared Settings.Default. The copy hands the serializer a plain
            // XmlStorage.
            var data = new XmlStorage(this._converter.Convert(settings, 2));
            return ConvertRawStorageToXmlRepresentation(data);
        }

        private static string ConvertRawStorageToXmlRepresentation(IRawConnectivityProperties storage)
        {
            "Convert Connectivity settings to version 2".ToLog(Level.Debug);
            using (var stringWriter = new StringWriter())
            {
                // The writer is disposed before ToString, so all of its output has been flushed
                // into the StringWriter. Because StringWriter is UTF-16, the XML declaration
                // states utf-16.
                using (var writer = XmlWriter.Create(stringWriter))
                {
                    GetSerializerToXmlStorage().Serialize(writer, storage);
                }

                return stringWriter.ToString();
            }
        }
    }
}
