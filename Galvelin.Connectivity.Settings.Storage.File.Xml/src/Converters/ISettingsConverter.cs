/*
 * Converts between stored raw connectivity properties and settings, targeting a given version when
 * storing.
 */
using Galvelin.Connectivity.Core.Settings;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.Converters
{
    public interface ISettingsConverter<T> where T : IRawConnectivityProperties
    {
        IConnectivitySettings Convert(T storage);
        T Convert(IConnectivitySettings settings, int toVersion);

    }
}
