// Stand-in for the Post Office server's file store: the folder post office keeps each accepted file in
// a folder named by the environment variable POST_OFFICE_DIR (default: "PostOffice" under the temp
// folder), one subfolder per environment, one subfolder per file id holding the file's bytes under
// its own name and a metadata.json beside them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galvelin.Connect;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Newtonsoft.Json;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.Services
{
    public class FolderPostOfficeStore
    {
        public const string DIRECTORY_VARIABLE = "POST_OFFICE_DIR";

        private const string METADATA_FILE_NAME = "metadata.json";

        private static readonly object SyncRoot = new object();

        public FolderPostOfficeStore(PostOfficeEnvironmentTypeEnum environment)
        {
            Environment = environment;
        }

        public PostOfficeEnvironmentTypeEnum Environment { get; }

        /// <summary>The post office folder, read from POST_OFFICE_DIR on every use.</summary>
        public static string RootDirectory
        {
            get
            {
                string directory = System.Environment.GetEnvironmentVariable(DIRECTORY_VARIABLE);
                return string.IsNullOrWhiteSpace(directory) ? Path.Combine(Path.GetTempPath(), "PostOffice") : directory;
            }
        }

        public string EnvironmentDirectory => Path.Combine(RootDirectory, Environment.ToString());

        /// <summary>Keeps the file under a new id, which is set on the metadata and returned.</summary>
        public string Store(string fileName, byte[] content, SearchFileMetaData metaData)
        {
            string id = Guid.NewGuid().ToString();
            string directory = Path.Combine(EnvironmentDirectory, id);
            metaData.Id = id;
            metaData.Name = SafeFileName(fileName);

            lock (SyncRoot)
            {
                Directory.CreateDirectory(directory);
                File.WriteAllBytes(Path.Combine(directory, metaData.Name), content);
                WriteMetaData(directory, metaData);
            }

            return id;
        }

        public IList<SearchFileMetaData> GetAll()
        {
            var result = new List<SearchFileMetaData>();
            if (!Directory.Exists(EnvironmentDirectory))
            {
                return result;
            }

            lock (SyncRoot)
            {
                foreach (string directory in Directory.GetDirectories(EnvironmentDirectory))
                {
                    SearchFileMetaData metaData = ReadMetaData(directory);
                    if (metaData != null)
                    {
                        result.Add(metaData);
                    }
                }
            }

            return result.OrderBy(x => x.UploadDate).ToList();
        }

        /// <summary>The file's metadata, or null when the post office does not hold it.</summary>
        public SearchFileMetaData Find(string fileId)
        {
            string directory = GetFileDirectory(fileId);
            if (directory == null)
            {
                return null;
            }

            lock (SyncRoot)
            {
                return ReadMetaData(directory);
            }
        }

        /// <summary>The file's bytes, or null when the post office does not hold it.</summary>
        public byte[] ReadContent(string fileId)
        {
            SearchFileMetaData metaData = Find(fileId);
            if (metaData == null)
            {
                return null;
            }

            string path = Path.Combine(GetFileDirectory(fileId), metaData.Name);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>Replaces the bytes of a file the post office holds.</summary>
        public void WriteContent(string fileId, byte[] content)
        {
            string path = Path.Combine(GetFileDirectory(fileId), Find(fileId).Name);
            lock (SyncRoot)
            {
                File.WriteAllBytes(path, content);
            }
        }

        /// <summary>Sets the downloaded flag; false when the post office does not hold the file.</summary>
        public bool MarkDownloaded(string fileId)
        {
            string directory = GetFileDirectory(fileId);
            if (directory == null)
            {
                return false;
            }

            lock (SyncRoot)
            {
                SearchFileMetaData metaData = ReadMetaData(directory);
                if (metaData == null)
                {
                    return false;
                }

                metaData.IsDownloaded = true;
                WriteMetaData(directory, metaData);
                return true;
            }
        }

        private string GetFileDirectory(string fileId)
        {
            // Only ids the store gave out are looked up, so an id never reaches outside the folder.
            if (string.IsNullOrWhiteSpace(fileId) || !Guid.TryParse(fileId.Trim(), out Guid id))
            {
                return null;
            }

            string directory = Path.Combine(EnvironmentDirectory, id.ToString());
            return Directory.Exists(directory) ? directory : null;
        }

        private static SearchFileMetaData ReadMetaData(string directory)
        {
            string path = Path.Combine(directory, METADATA_FILE_NAME);
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SearchFileMetaData>(File.ReadAllText(path));
        }

        private static void WriteMetaData(string directory, SearchFileMetaData metaData)
        {
            string path = Path.Combine(directory, METADATA_FILE_NAME);
            string temporaryPath = path + ".tmp";
            File.WriteAllText(temporaryPath, JsonConvert.SerializeObject(metaData, Formatting.Indented));
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Move(temporaryPath, path);
        }

        private static string SafeFileName(string fileName)
        {
            // Callers may pass a path or a Windows path; only the last part names the stored file.
            string name = (fileName ?? string.Empty).Replace('\\', '/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            if (string.IsNullOrWhiteSpace(name) || name.StartsWith(METADATA_FILE_NAME, StringComparison.OrdinalIgnoreCase))
            {
                name = "transaction" + (string.IsNullOrWhiteSpace(name) ? ".xml" : "_" + name);
            }

            return name;
        }
    }
}
