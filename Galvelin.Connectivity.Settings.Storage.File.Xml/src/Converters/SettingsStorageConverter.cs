/*
 * Converts between the raw stored properties (flags, a thread count and one JSON string per
 * section) and an IConnectivitySettings object, passing each JSON section to its own section
 * converter. Reading builds a new ConnectivitySettings; writing takes a storage object from the
 * factory, stamps the target version on it and fills every field. Only the logins conversion takes
 * the version into account. Null input returns null in both directions.
 */
using System;
using Galvelin.Common.Extensions;
using Galvelin.Connectivity.Core.Base;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Settings.Storage.Settings.Converters;
using log4net.Core;

namespace Galvelin.Connectivity.Settings.Storage.File.Xml.Converters
{
    public class SettingsStorageConverter : ISettingsConverter<IRawConnectivityProperties>
    {
        /// <summary>
        /// Decides the concrete type that Convert returns. The default FileStorageFactory yields
        /// SettingsFileStorage, whose setters write into the shared application settings, so the
        /// result is not a detached copy.
        /// </summary>
        private readonly IFileStorageFactory _storageFactory;

        public SettingsStorageConverter()
        {
            this._storageFactory = new FileStorageFactory();
        }
        
        public SettingsStorageConverter(IFileStorageFactory storageFactory)
        {
            storageFactory.ThrowIfNull(nameof(storageFactory), "Storage factory could not be null.");
            this._storageFactory = storageFactory;    
        }
        
        /// <summary>
        /// The storage version reaches only the logins converter. The Version of the returned
        /// settings is not set here.
        /// </summary>
        public IConnectivitySettings Convert(IRawConnectivityProperties storage)
        {
            if (storage == null)
            {
                "Noting to convert when storage is null".ToLog(Level.Debug);
                return null;
            }
            
            return new ConnectivitySettings
            {
                IsDebug = storage.IsDebug,
                CountOfParallelThreads = storage.CountOfParallelThread,

                SearchSettings = SearchSettingsConverter.FromJson(storage.SearchSettingsJson),
                LoginsSettings = LoginsSettingsConverter.FromJson(storage.LoginsSettingsJson, storage.Version),
                ProxySettings = ProxySettingsConverter.FromJson(storage.ProxySettingsJson),
                WebServiceSettings = WebServiceSettingsConverter.FromJson(storage.WebServiceSettingsJson),
            };
        }

        /// <summary>
        /// Writes version 2 unless told otherwise. A version of 0 or below is logged and returns
        /// null before any storage object is created.
        /// </summary>
        public IRawConnectivityProperties Convert(IConnectivitySettings settings, int toVersion = 2)
        {
            if (settings == null)
            {
                "Noting to convert when connectivity settings is null".ToLog(Level.Warn);
                return null;
            }

            if (toVersion <= 0)
            {
                $"Could not convert settings to version = '{toVersion}'".ToLog(Level.Warn);
                return null;
            }

            var search = SearchSettingsConverter.ToJson(settings.SearchSettings);
            var logins = LoginsSettingsConverter.ToJson(settings.LoginsSettings, toVersion);
            var proxy = ProxySettingsConverter.ToJson(settings.ProxySettings);
            var webService = WebServiceSettingsConverter.ToJson(settings.WebServiceSettings);
            // Additional settings are always written as an empty JSON object.
            var additional = "{}";

            // With the default factory, each assignment below goes straight into the shared
            // settings and overwrites the values that were loaded there.
            var storage = this._storageFactory.Create();
            storage.Version = toVersion;
            storage.IsDebug = settings.IsDebug;
            storage.CountOfParallelThread = settings.CountOfParallelThreads;
            storage.SearchSettingsJson = search;
            storage.LoginsSettingsJson = logins;
            storage.ProxySettingsJson = proxy;
            storage.WebServiceSettingsJson = webService;
            storage.AdditionalSettingsJson = additional;

            return storage;
        }
    }
}
