/*
 * Binds the shared file settings repository to IConnectivitySettings; its attributes name the
 * product and the settings file. The parameterless constructor wires in an XmlContext whose
 * converter builds storage objects through FileStorageFactory.
 */
using Galvelin.Common.Settings.ConfigurationRepository;
using Galvelin.Common.Settings.ConfigurationRepository.Attributes;
using Galvelin.Common.Settings.ConfigurationRepository.Context;
using Galvelin.Common.Settings.ConfigurationRepository.Storage;
using Galvelin.Connectivity.Core.Settings;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    [Product("Connectivity")]
    [FileAttribute("Connectivity.xml.settings")]
    public class XmlConnectivitySettingsFileRepository : FileSettingsRepository<IConnectivitySettings>
    {
        public XmlConnectivitySettingsFileRepository(Galvelin.Common.Settings.ConfigurationRepository.Storage.IFileStorage storage,
            IFileContentContext<IConnectivitySettings> context) : base(storage, context)
        {
        }

        public XmlConnectivitySettingsFileRepository(IFileContentContext<IConnectivitySettings> context) :
            base(context)
        {
        }

        public XmlConnectivitySettingsFileRepository() : this(
            new XmlContext(new Converters.SettingsStorageConverter(new FileStorageFactory())))
        {
        }
    }
}
