using Galvelin.Common.Settings.Storage;
using Galvelin.Common.Templates;
using Galvelin.Common.Version;
using Galvelin.Connectivity.Settings.Storage.File.Xml.BackupService;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Converters;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Providers;
using System.Linq;
using Galvelin.Connectivity.Core.Base;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Core.Settings.Storage;
using log4net.Core;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{

    /// <summary>
    /// Provides connectivity settings repository from an file system
    /// </summary>
    public interface IFileRepository : IStorageRepository<IFileStorage>, ISettingsRepository
    {
        /// <summary>
        /// Updates connectivity xml file storage version to the actual connectivity settings version
        /// </summary>
        void PatchStorageVersion();

        /// <summary>
        /// Takes settings from the backup folder and copies to the public app. directory
        /// </summary>
        void CopySettingsFromBackupToLocalFolder();

        /// <summary>
        /// Returns true if settings file version is lesser then actual version on the application
        /// </summary>
        /// <returns></returns>
        bool IsNewVersion();

    }
}
