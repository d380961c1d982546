// Stand-in for the Galvelin.Common zip service: one-entry zip archives in memory (System.IO.Compression).
using System;
using System.IO;
using System.IO.Compression;

namespace Galvelin.Common.Services.ZipArchivingService
{
    public static class ZipArchivingManager
    {
        /// <summary>A zip archive holding <paramref name="content"/> as its one entry.</summary>
        public static byte[] ZipContent(byte[] content, string entryName)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            if (string.IsNullOrWhiteSpace(entryName))
            {
                throw new ArgumentException("An entry name must be given.", nameof(entryName));
            }

            using (var output = new MemoryStream())
            {
                using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
                    using (var entryStream = entry.Open())
                    {
                        entryStream.Write(content, 0, content.Length);
                    }
                }

                return output.ToArray();
            }
        }

        /// <summary>The bytes of the archive's first entry.</summary>
        public static byte[] UnzipContent(byte[] zipContent)
        {
            return UnzipContent(zipContent, out _);
        }

        /// <summary>The bytes of the archive's first entry, and that entry's name. Throws
        /// InvalidDataException when the bytes are no zip archive or it holds no file.</summary>
        public static byte[] UnzipContent(byte[] zipContent, out string entryName)
        {
            if (zipContent == null)
            {
                throw new ArgumentNullException(nameof(zipContent));
            }

            using (var input = new MemoryStream(zipContent, false))
            using (var archive = new ZipArchive(input, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    // Folder entries ("dir/") hold no content.
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal) && entry.Length == 0)
                    {
                        continue;
                    }

                    entryName = entry.FullName;
                    using (var entryStream = entry.Open())
                    using (var buffer = new MemoryStream())
                    {
                        entryStream.CopyTo(buffer);
                        return buffer.ToArray();
                    }
                }
            }

            throw new InvalidDataException("The zip archive holds no file.");
        }
    }
}
