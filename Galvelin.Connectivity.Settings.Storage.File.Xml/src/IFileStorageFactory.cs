/*
 * Creates file storage for connectivity settings through one parameterless method.
 */
using Galvelin.Common.Version;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Providers;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    public interface IFileStorageFactory
    {
        IFileStorage Create();
    }
}
