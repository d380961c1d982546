/*
 * Supplies the converter with its storage objects, each one a new SettingsFileStorage.
 */
namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    public class FileStorageFactory : IFileStorageFactory
    {
        public IFileStorage Create()
        {
            return new SettingsFileStorage();
        }
    }
}
