/*
 * Exposes the generated Settings.Default as an IFileStorage. Every property reads and writes
 * straight through to that one shared object, so every instance sees and changes the same values.
 * ReadFromStorage reloads them from the settings store and SaveToStorage writes them back.
 * Location questions go to the first registered settings provider.
 */
using Galvelin.Common.Settings;
using Galvelin.Connectivity.Core.Base;
using Galvelin.Connectivity.Settings.Storage.Exceptions;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Providers;
using log4net.Core;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    internal class SettingsFileStorage : IFileStorage
    {
        public string FileName
        {
            get
            {
                // The typed foreach casts each provider and returns from the first one. With no
                // providers the name is empty.
                foreach (FileStorageSettingsProvider provider in Settings.Default.Providers)
                {
                    return provider.ApplicationSettingsFilePath;
                }

                return string.Empty;
            }
        }

        public bool IsLocalFile
        {
            get
            {
                // No providers throws, and more than one only logs a warning. In both the second
                // case and the single case, the first provider decides.
                if (Settings.Default.Providers.Count == 0)
                {
                    throw new StorageException("Fatal error: the storage has no providers.");
                }

                if (Settings.Default.Providers.Count > 1)
                {
                    "The storage has more than one provider. It may lead to runtime problems.".ToLog(Level.Warn);
                }

                // The loop casts to CustomFileStorageProvider, so a first provider of another type
                // fails the cast.
                foreach (CustomFileStorageProvider provider in Settings.Default.Providers)
                {
                    return provider.IsLocal();
                }

                return false;
            }
        }

        public int Version
        {
            get { return Settings.Default.SettingsVersion; }
            // Because this writes into shared settings, setting Version on any
            // SettingsFileStorage, for example in the converter, changes it for every instance.
            set { Settings.Default.SettingsVersion = value; }
        }
        
        public bool IsDebug
        {
            get { return Settings.Default.IsDebug; }
            set { Settings.Default.IsDebug = value; }
        }

        public int CountOfParallelThread
        {
            get { return Settings.Default.CountOfParallelThreads; }
            set { Settings.Default.CountOfParallelThreads = value; }
        }

        public string SearchSettingsJson
        {
            get { return Settings.Default.SearchSettings; }
            set { Settings.Default.SearchSettings = value; }
        }

        public string WebServiceSettingsJson
        {
            get { return Settings.Default.WebServiceConnection; }
            set { Settings.Default.WebServiceConnection = value; }
        }
        
        public string LoginsSettingsJson
        {
            get { return Settings.Default.LoginsSettings; }
            set { Settings.Default.LoginsSettings = value; }
        }
        
        public string ProxySettingsJson
        { 
            get { return Settings.Default.ProxySettings; }
            set { Settings.Default.ProxySettings = value; }
        }
        
        public string AdditionalSettingsJson
        { 
            get { return Settings.Default.AdditionalSettings; }
            set { Settings.Default.AdditionalSettings = value; }
        }


        public void ReadFromStorage()
        {
            Settings.Default.Reload();
        }

        public void SaveToStorage()
        {
            Settings.Default.Save();
        }
    }
}
