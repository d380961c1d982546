// Stand-in for the Galvelin.Common configuration repository: reads and writes the settings file that the
// Product and File attributes name, in the product's public folder, through a content context.
using System;
using System.IO;
using System.Reflection;

namespace Galvelin.Common.Settings.ConfigurationRepository.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ProductAttribute : Attribute
    {
        public ProductAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FileAttribute : Attribute
    {
        public FileAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}

namespace Galvelin.Common.Settings.ConfigurationRepository.Context
{
    public interface IFileContentContext<T>
    {
        T Convert(string rawContent);
        string Convert(T settings);
    }
}

namespace Galvelin.Common.Settings.ConfigurationRepository.Storage
{
    public interface IFileStorage
    {
        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        string Read(string path);

        void Write(string path, string content);
    }

    public class FileStorage : IFileStorage
    {
        public string Read(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, content);
        }
    }
}

namespace Galvelin.Common.Settings.ConfigurationRepository
{
    using Galvelin.Common.Settings.ConfigurationRepository.Attributes;
    using Galvelin.Common.Settings.ConfigurationRepository.Context;
    using Galvelin.Common.Settings.ConfigurationRepository.Storage;

    public abstract class FileSettingsRepository<T>
    {
        private readonly IFileStorage _storage;
        private readonly IFileContentContext<T> _context;

        protected FileSettingsRepository(IFileStorage storage, IFileContentContext<T> context)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        protected FileSettingsRepository(IFileContentContext<T> context) : this(new FileStorage(), context)
        {
        }

        /// <summary>
        /// CommonDocuments\Galvelin\Product\FileName.
        /// </summary>
        public string FilePath
        {
            get
            {
                var product = GetType().GetCustomAttribute<ProductAttribute>()?.Name ?? string.Empty;
                var fileName = GetType().GetCustomAttribute<FileAttribute>()?.FileName ?? product + ".settings";
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Galvelin", product, fileName);
            }
        }

        /// <summary>
        /// The settings in the file; default (null) when the file is missing or empty.
        /// </summary>
        public T Read()
        {
            var content = _storage.Read(FilePath);
            return content == null ? default : _context.Convert(content);
        }

        public void Save(T settings)
        {
            _storage.Write(FilePath, _context.Convert(settings));
        }
    }
}
