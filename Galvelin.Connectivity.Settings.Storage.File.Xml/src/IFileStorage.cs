using Galvelin.Common.Settings;
using Galvelin.Common.Settings.Storage;
using Galvelin.Common.Version;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Core.Settings.Storage;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml
{
    /// <summary>
    /// Provides an default wrapper on connectivity xml file settings
    /// </summary>
    public interface IFileStorage : IConnectivityStorage, IStorage, IRawConnectivityProperties
    {
        /// <summary>
        /// Full path of the settings file; the backup folder is derived from its directory.
        /// </summary>
        string FileName{ get; }
        bool IsLocalFile { get; }
    }
}
