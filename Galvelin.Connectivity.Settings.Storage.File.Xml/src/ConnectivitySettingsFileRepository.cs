/*
 * Loads, saves and upgrades connectivity settings kept in an IFileStorage, turning the raw stored
 * values into an IConnectivitySettings object and back through an ISettingsConverter.
 * ReadFromRepository reloads the storage, refuses versions above 2 and converts it into
 * ConnectivitySettings. SaveToRepository goes the other way at the storage's own version, merges
 * the JSON sections at version 2, then saves. PatchStorageVersion backs the file up through the
 * backup manager and rewrites the storage at version 2. CopySettingsFromBackupToLocalFolder only
 * checks its preconditions and hands the copy to the backup manager.
 */
using Galvelin.Common.Extensions;
using Galvelin.Common.Templates;
using Galvelin.Connectivity.Core.Base;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Core.Settings.Storage;
using Galvelin.Connectivity.Settings.Storage.File.Xml.BackupService;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Converters;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Exceptions;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Extensions;
using log4net.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    [System.Obsolete("Use XmlConnectivitySettingsFileRepository as it a platform agnostic solution")]
    public class ConnectivitySettingsFileRepository : IFileRepository
    {
        private ISettingsConverter<IRawConnectivityProperties> _settingsConverter;
        private IBackupManager _backupManager;

        public ConnectivitySettingsFileRepository()
            : this(new SettingsFileStorage())
        {
        }

        public ConnectivitySettingsFileRepository(IFileStorage storage)
        {
            storage.ThrowIfNull("storage", "Storage object is null. Settings repository cannot have the storage as null.");
            // Starts with a fresh settings object, so IsNewVersion and PatchStorageVersion can
            // compare versions even before anything has been read.
            this.ConnectivitySettings = new ConnectivitySettings();
            this.Storage = storage;

            this._settingsConverter = new SettingsStorageConverter();
            this._backupManager = new ConnectivitySettingsBackupManager(null);
        }

        /// <summary>
        /// Returns this so that it can be chained after the constructor. A null converter restores
        /// the default SettingsStorageConverter, which builds its storage objects through
        /// FileStorageFactory.
        /// </summary>
        public ConnectivitySettingsFileRepository SetConverter(ISettingsConverter<IRawConnectivityProperties> converter)
        {
            this._settingsConverter = converter
                                      ?? new SettingsStorageConverter();
            return this;
        }

        /// <summary>
        /// Also chainable; passing null restores the default backup manager.
        /// </summary>
        public ConnectivitySettingsFileRepository SetBackupManager(IBackupManager backupManager)
        {
            this._backupManager = backupManager
                                  ?? new ConnectivitySettingsBackupManager(null);
            return this;
        }

        public IConnectivitySettings ConnectivitySettings { get; private set; }
        public IFileStorage Storage { get; private set; }

        public void ReadFromRepository()
        {
            this.Storage.ReadFromStorage();
            // A storage at version 3 or higher throws before conversion, so ConnectivitySettings
            // keeps whatever it held before the call.
            if (this.Storage.Version > 2)
            {
                throw new NewerXmlStorageVersionException("The storage has newer version of settings. The application has to be updated.");
            }

            this.ConnectivitySettings = this._settingsConverter.Convert(this.Storage);
        }

        public void SaveToRepository()
        {
            // Converts the in-memory settings to the version the storage already has, so saving
            // never changes the file's version.
            // The converted storage may wrap the same settings as this one, so the stored values
            // are copied before converting.
            var stored = new XmlStorage(this.Storage);
            // At version 2 the converter writes logins in its version 2 form; the other sections
            // ignore the version.
            var storage = this._settingsConverter.Convert(ConnectivitySettings, this.Storage.Version);

            // merge existing in the storage settings with the new one when it is the same version
            if (this.Storage.Version == 2)
            {
                // New values win on shared keys, and keys found only in the old file survive. For
                // example, an old search {"a":1,"b":2} and a new {"a":5} give {"a":5,"b":2}. The
                // converter's "{}" additional settings leave the old additional settings as they
                // were.
                stored.Merge(storage);
                // Merges the combined result into this.Storage, so it ends up holding the merged
                // JSON whether or not it shares backing with the converted object.
                this.Storage.Merge(stored);
            }

            this.Storage.SaveToStorage();
        }

        public void PatchStorageVersion()
        {
            if (Storage.Version == ConnectivitySettings.Version)
            {
                "The storage is the last supported version.".ToLog(Level.Debug);
                return;
            }

            // Once equal versions have returned, a false result here means the storage is newer
            // than the settings, and that is rejected.
            if (!IsNewVersion())
            {
                "The storage file version is greater than framework's supported version. ".ToLog(Level.Error);
                throw new PatchXmlStorageException("Unexpected exception: cannot to patch Storage version as it greater than expected.");
            }

            if (Storage.Version > ConnectivitySettings.Version)
            {
                $"Version could not be patched in the direct {Storage.Version} -> {ConnectivitySettings.Version}".ToLog(Level.Error);
                throw new PatchXmlStorageException("Connectivity storage version could not to be patched because it greater than the current supported version of the connectivity framework.");
            }

            // The backup is taken before anything is overwritten. An empty or null path stops the
            // patch while the file is still unchanged.
            var path = this._backupManager.MakeBackup(this.Storage);
            if (path.IsNullOrEmpty())
            {
                throw new Galvelin.Connectivity.Settings.Storage.Exceptions.StorageException("Error while making backup of Connectivity settings file. See log for detailed information.");
            }

            // The converter builds a new storage object through its factory, so the cast holds
            // only while that factory returns an IFileStorage. It may wrap the same settings as
            // this one, so the stored values are copied first, and the additional settings, which
            // the settings object does not hold, are merged back.
            var stored = new XmlStorage(this.Storage);
            this.Storage = (IFileStorage) this._settingsConverter.Convert(this.ConnectivitySettings, 2);
            // The converter always writes "{}" here, so the merge brings back the old additional
            // settings unchanged. For example, an old {"x":1} stays {"x":1}.
            this.Storage.AdditionalSettingsJson = this.Storage.AdditionalSettingsJson.MergeJsonString(stored.AdditionalSettingsJson);
            this.Storage.SaveToStorage();
        }

        public void CopySettingsFromBackupToLocalFolder()
        {
            // Copying is refused when the settings file is already local, or when the in-memory
            // settings are newer than the storage.
            if (this.Storage.IsLocalFile)
            {
                "Cannot copy backup settings file to local directory because it already has a local settings file.".ToLog(Level.Warn);
                throw new CopyXmlStorageException("Could not copy the storage file to the local directory as it already has a local settings file.");
            }

            if (IsNewVersion())
            {
                throw new CopyXmlStorageException("The connectivity settings version greater than last storage version. The copy operation of the backup storage file could not be processed.");
            }

            this._backupManager.CopyBackupFileToLocalDir();
        }

        public bool IsNewVersion()
        {
            // True when the file needs upgrading. For example, settings at version 2 and storage
            // at version 1 give true, and equal versions give false.
            return ConnectivitySettings.Version > Storage.Version;
        }
    }
}
