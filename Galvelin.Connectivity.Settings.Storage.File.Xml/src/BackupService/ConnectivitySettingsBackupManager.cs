/*
 * Copies the connectivity settings file into a versioned backup folder beside it, and restores the
 * CORE_2 backup from the public app directory into the local app directory. Both operations go
 * through the injected file provider for existence checks and copying. Both use the same path
 * layout: directory, then backup, then version, then file name.
 */
using System.IO;
using Galvelin.Common.Settings;
using Galvelin.Common.Settings.Storage;
using Galvelin.Common.Templates;
using Galvelin.Common.Version;
using Galvelin.Connectivity.Core.Base;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Exceptions;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Providers;
using log4net.Core;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.BackupService
{
    public class ConnectivitySettingsBackupManager : IBackupManager
    {
        /// <summary>
        /// Folder name placed between the settings file's directory and the version folder in every
        /// backup path.
        /// </summary>
        public static readonly string BACKUP_FOLDER = "backup";

        private readonly IFileProvider _fileProvider;

        public ConnectivitySettingsBackupManager(IFileProvider fileProvider = null)
        {
            // Falls back to a new FileProvider when no provider is passed in.
            _fileProvider = fileProvider ?? new FileProvider();
        }

        public string MakeBackup(IFileStorage storage)
        {
           
            // A null storage or an empty file name only logs and returns null, whereas a missing
            // file throws, so callers must handle both outcomes.
            if (storage == null)
            {
                ("File storage is not set. Backup logic cannot find file name to proceed.").ToLog(Level.Error);
                return null;
            }

            string connectivitySettingsFilePath = storage.FileName;
            ("Settings file name is '" + connectivitySettingsFilePath + "'").ToLog(Level.Debug);

            if (connectivitySettingsFilePath.IsNullOrEmpty())
            {
               ("Connectivity settings file name is empty").ToLog(Level.Error);
                return null;
            }

            if (!_fileProvider.Exists(connectivitySettingsFilePath))
            {
                ("File name " + connectivitySettingsFilePath + " does not exist.").ToLog(Level.Error);
                throw new SettingsFileNotFoundException("Connectivity settings file does not exists in the public directory.");
            }

            // GetDirectoryName can return null, and the empty string keeps Path.Combine working;
            // e.g. C:\data\settings.xml whose version prints as 3 gives
            // C:\data\backup\3\settings.xml.
            string connectivitySettingsFileDir = Path.GetDirectoryName(connectivitySettingsFilePath) ?? "";
            string connectivitySettingFileName = Path.GetFileName(connectivitySettingsFilePath);

            // IFileStorage extends IRawConnectivityProperties, so this cast holds for any non-null
            // storage reaching here.
            string version = ((IRawConnectivityProperties)storage).Version.ToString();
            string backupFileName = Path.Combine(connectivitySettingsFileDir, BACKUP_FOLDER, version, connectivitySettingFileName);
            ("Backup '" + connectivitySettingsFilePath + "' to '" + backupFileName + "'").ToLog(Level.Info);

            _fileProvider.Copy(connectivitySettingsFilePath, backupFileName);

            return backupFileName;
        }

        public void CopyBackupFileToLocalDir()
        {
            var storageProvider = new CustomFileStorageProvider();

            string origin = storageProvider.PublicAppDirectory;
            string originFilename = Path.GetFileName(storageProvider.ApplicationSettingsFilePath);
            // Always looks for the CORE_2 backup, whatever version the current file has, under the
            // public app directory.
            string backupOriginPath = Path.Combine(origin, BACKUP_FOLDER, ConnectivityStorageVersions.CORE_2.ToString(), originFilename);

            if (!_fileProvider.Exists(backupOriginPath))
            {
                throw new SettingsFileNotFoundException($"Backup file for version '{ConnectivityStorageVersions.CORE_2}' could not be found.");
            }

            // The restored file keeps its original name and goes straight into the local app
            // directory.
            string destination = Path.Combine(storageProvider.LocalAppDirectory, originFilename);

            ("Trying to copy file '" + backupOriginPath + "' to " + destination + "...").ToLog(Level.Debug);

            _fileProvider.Copy(backupOriginPath, destination);
        }
    }
}
