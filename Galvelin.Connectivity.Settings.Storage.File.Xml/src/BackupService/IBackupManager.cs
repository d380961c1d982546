using Galvelin.Common.Version;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.BackupService
{
    /// <summary>
    /// Saves a versioned copy of the settings file and restores it next to the running program.
    /// </summary>
    public interface IBackupManager
    { 
        /// <summary>
        /// Makes connectivity settings file backup
        /// </summary>
        /// <param name="storage"></param>
        /// <returns></returns>
        string MakeBackup(IFileStorage storage);
    

        /// <summary>
        /// Copy backup file from the backup folder to the local directory file path
        /// </summary>
        /// <returns></returns>
        void CopyBackupFileToLocalDir();

    }
}
