using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// The files found for download, keyed by their post office file id, with one temporary folder
    /// where their downloads are kept until they are moved into place.
    /// </summary>
    public class FileCollection
    {
        public FileCollection()
        {
            TemporalDirectory = Path.Combine(Path.GetTempPath(), "VelriTia", Guid.NewGuid().ToString());
        }

        public IDictionary<string, GMFile> Files { get; private set; } = new Dictionary<string, GMFile>();

        public int FilesCount => Files.Count;

        public string TemporalDirectory { get; }

        public bool HasFiles()
        {
            return Files.Count > 0;
        }

        public bool ContainsFileWithKey(string id)
        {
            return Files.ContainsKey(id);
        }

        public GMFile GetFileWithKey(string id)
        {
            return Files[id];
        }

        public void AddFile(GMFile file)
        {
            file.ParentFileCollection = this;
            Files.Add(file.Id, file);
        }

        /// <summary>
        /// Orders the files by transaction date, then by id.
        /// </summary>
        public void SortFilesAsc()
        {
            Files = Files.OrderBy(x => x.Value.TransactionDate).ThenBy(x => x.Key, StringComparer.Ordinal)
                .ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
