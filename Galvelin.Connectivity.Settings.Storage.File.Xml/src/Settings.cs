/*
 * Holds the application-scoped values that the settings storage persists: a format version, a
 * debug flag, a thread count and five sections kept as JSON text. Each property reads and writes
 * through ApplicationSettingsBase's indexer under its own name. The attribute hands loading and
 * saving to CustomFileStorageProvider instead of the default configuration-file provider.
 */
using System.Configuration;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Providers;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    /// <summary>
    /// The application settings that SettingsFileStorage reads and writes; the values live in the
    /// settings file that CustomFileStorageProvider points at. Every JSON section defaults to an
    /// empty object.
    /// </summary>
    [SettingsProvider(typeof(CustomFileStorageProvider))]
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized. The
        /// one shared instance is created when the class is first used.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default, 2, makes LoginsSettingsConverter use its plain layout, which it uses for
        /// every version except 1.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("2")]
        public int SettingsVersion
        {
            // The indexer returns object, so each getter casts. The key comes from nameof, so
            // renaming a property also renames the setting that the base class looks up and
            // stores.
            get { return (int)this[nameof(SettingsVersion)]; }
            set { this[nameof(SettingsVersion)] = value; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IsDebug
        {
            get { return (bool)this[nameof(IsDebug)]; }
            set { this[nameof(IsDebug)] = value; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public int CountOfParallelThreads
        {
            get { return (int)this[nameof(CountOfParallelThreads)]; }
            set { this[nameof(CountOfParallelThreads)] = value; }
        }

        /// <summary>
        /// The default "{}" is an empty JSON object, which SectionJson reads as a section holding
        /// all of its default values.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("{}")]
        public string SearchSettings
        {
            get { return (string)this[nameof(SearchSettings)]; }
            set { this[nameof(SearchSettings)] = value; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("{}")]
        public string WebServiceConnection
        {
            get { return (string)this[nameof(WebServiceConnection)]; }
            set { this[nameof(WebServiceConnection)] = value; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("{}")]
        public string LoginsSettings
        {
            get { return (string)this[nameof(LoginsSettings)]; }
            set { this[nameof(LoginsSettings)] = value; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("{}")]
        public string ProxySettings
        {
            get { return (string)this[nameof(ProxySettings)]; }
            set { this[nameof(ProxySettings)] = value; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("{}")]
        public string AdditionalSettings
        {
            get { return (string)this[nameof(AdditionalSettings)]; }
            set { this[nameof(AdditionalSettings)] = value; }
        }
    }
}
