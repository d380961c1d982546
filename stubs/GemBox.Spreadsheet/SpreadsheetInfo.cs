// Stand-in for the GemBox.Spreadsheet package (not served here): SpreadsheetInfo, which only keeps the licence key.
namespace GemBox.Spreadsheet
{
    /// <summary>Library-wide settings. The stand-in needs no licence; the key is only kept.</summary>
    public static class SpreadsheetInfo
    {
        private static string _licenseKey;

        /// <summary>Keeps the given key. Nothing is checked against it.</summary>
        public static void SetLicense(string productKey)
        {
            _licenseKey = productKey;
        }
    }
}
