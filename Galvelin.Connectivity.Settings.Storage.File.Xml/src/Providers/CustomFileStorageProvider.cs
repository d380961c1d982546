/*
 * Chooses where the "Connectivity" settings live. When a Connectivity.settings file lies beside
 * the assembly holding this class, both application and user settings resolve to that folder.
 * Otherwise they resolve to Galvelin\Connectivity under the common documents folder. IsLocal is
 * checked on every read of the directory properties, so adding or removing that file moves the
 * location at the next read.
 */
using System;
using System.IO;
using System.Reflection;
using Galvelin.Common.Settings;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.Providers
{
    public class CustomFileStorageProvider : FileStorageSettingsProvider
    {
        public override string ApplicationName => "Connectivity";

        private static readonly string SETTINGS_SUBFOLDER = "Galvelin";

        /// <summary>
        /// Resolves to CommonDocuments\Galvelin\Connectivity, shared by all users.
        /// </summary>
        public string PublicAppDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    SETTINGS_SUBFOLDER,
                    ApplicationName);
            }
        }

        /// <summary>
        /// Returns the same path as PublicAppDirectory, so user settings are not kept apart per
        /// user.
        /// </summary>
        public string PublicUserDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                    SETTINGS_SUBFOLDER,
                    ApplicationName);
            }
        }

        public string LocalAppDirectory
        {
            // This is the folder of the assembly that contains this provider, which is not
            // necessarily the folder of the running executable.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        public string LocalUserDirectory
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Looks only in LocalAppDirectory, for a file named after ApplicationName with a
        /// ".settings" extension.
        /// </summary>
        public bool IsLocal()
        {
            var fileName = Path.Combine(LocalAppDirectory,
                ApplicationName + ".settings");

            return System.IO.File.Exists(fileName);
        }

        public override string ApplicationSettingsDirectory => IsLocal()
            ? this.LocalAppDirectory
            : this.PublicAppDirectory;

        public override string UserSettingsDirectory => IsLocal()
            ? this.LocalUserDirectory
            : this.PublicUserDirectory;
    }
}
