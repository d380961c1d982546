/*
 * All paths come from one shared CustomFileStorageProvider. Reset removes the local file and the
 * whole public directory, backup folder included, then optionally writes a new public file.
 */
using System.IO;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Providers;

namespace VelriTia.Tests.Settings
{
    /// <summary>
    /// Where the connectivity settings file lives for the tests, and a clean start for each test.
    /// </summary>
    internal static class SettingsFiles
    {
        private static readonly CustomFileStorageProvider Provider = new CustomFileStorageProvider();

        public static string PublicFile => Path.Combine(Provider.PublicAppDirectory, "Connectivity.settings");

        public static string LocalFile => Path.Combine(Provider.LocalAppDirectory, "Connectivity.settings");

        /// <summary>
        /// The backup folder sits inside the public directory, so deleting that directory also
        /// removes every backup.
        /// </summary>
        public static string BackupFolder => Path.Combine(Provider.PublicAppDirectory, "backup");

        /// <summary>
        /// Passing null leaves no public file at all, which is how tests get the missing-file
        /// defaults. Any other text becomes the public Connectivity.settings exactly as given.
        /// </summary>
        public static void Reset(string publicContent = null)
        {
            File.Delete(LocalFile);
            if (Directory.Exists(Provider.PublicAppDirectory))
            {
                Directory.Delete(Provider.PublicAppDirectory, true);
            }

            if (publicContent != null)
            {
                Directory.CreateDirectory(Provider.PublicAppDirectory);
                File.WriteAllText(PublicFile, publicContent);
            }
        }
    }
}
