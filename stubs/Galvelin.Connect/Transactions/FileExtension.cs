// Stand-in for the Galvelin.Connect transaction model: FileExtension, file extensions of the
// FileExtensionType kinds.
using System;

namespace Galvelin.Connect
{
    public static class FileExtension
    {
        /// <summary>".xml", ".zip" or ".csv"; Unknown gives the empty string.</summary>
        public static string GetFileExtension(FileExtensionType fileExtensionType)
        {
            switch (fileExtensionType)
            {
                case FileExtensionType.XML:
                    return ".xml";
                case FileExtensionType.ZIP:
                    return ".zip";
                case FileExtensionType.CSV:
                    return ".csv";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The kind of an extension (".zip", "zip", any case); anything else gives Unknown.
        /// </summary>
        public static FileExtensionType GetFileExtensionType(string extension)
        {
            string value = (extension ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
            switch (value)
            {
                case "xml":
                    return FileExtensionType.XML;
                case "zip":
                    return FileExtensionType.ZIP;
                case "csv":
                    return FileExtensionType.CSV;
                default:
                    return FileExtensionType.Unknown;
            }
        }

        /// <summary>The name with ".csv" appended, unless it already ends with it.</summary>
        public static string GetCsvFileName(string name)
        {
            string csvExtension = GetFileExtension(FileExtensionType.CSV);
            if (name == null)
            {
                return null;
            }

            return name.EndsWith(csvExtension, StringComparison.OrdinalIgnoreCase) ? name : name + csvExtension;
        }
    }
}
