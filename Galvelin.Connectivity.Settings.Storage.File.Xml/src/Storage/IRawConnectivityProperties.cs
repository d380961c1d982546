namespace Galvelin.Connectivity.Settings.Storage
{
    /// <summary>
    /// The stored form of the connectivity settings: plain values and one JSON object per section.
    /// </summary>
    public interface IRawConnectivityProperties
    {
        int Version { get; set; }
        bool IsDebug { get; set; }
        int CountOfParallelThread { get; set; }
        string SearchSettingsJson { get; set; }
        string WebServiceSettingsJson { get; set; }
        string LoginsSettingsJson { get; set; }
        string ProxySettingsJson { get; set; }
        string AdditionalSettingsJson { get; set; }
    }
}
