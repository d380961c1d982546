// Stand-in for the Galvelin.Common file service: FileManager.GetUniqueFileName ("name (2).ext").
using System;
using System.Globalization;
using System.IO;

namespace Galvelin.Common.Services.IO
{
    public static class FileManager
    {
        /// <summary>
        /// The path itself when no file or folder has that name; otherwise the first free one of
        /// "name (2).ext", "name (3).ext", ... in the same folder. Both '\' and '/' count as folder
        /// separators, so the folder part is kept as the caller wrote it.
        /// </summary>
        public static string GetUniqueFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("A file path must be given.", nameof(path));
            }

            if (!Exists(path))
            {
                return path;
            }

            var nameStart = Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/')) + 1;
            var dot = path.LastIndexOf('.');
            // A dot that starts the name (".hidden") or sits in a folder name is no extension.
            if (dot <= nameStart)
            {
                dot = path.Length;
            }

            var stem = path.Substring(0, dot);
            var extension = path.Substring(dot);

            for (var number = 2; ; number++)
            {
                var candidate = stem + " (" + number.ToString(CultureInfo.InvariantCulture) + ")" + extension;
                if (!Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        private static bool Exists(string path) => File.Exists(path) || Directory.Exists(path);
    }
}
