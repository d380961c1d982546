/*
 * Abstracts file existence checks and copying so callers can substitute implementations.
 */
namespace Galvelin.Connectivity.Settings.Storage.File.Xml.Providers
{
    public interface IFileProvider
    {
        void Copy(string originFileName, string destinationFileName);

        bool Exists(string fileName);
    }
}
