// Stand-in for the messenger's global settings (Galvelin.Connect.Messenger): the connectivity
// settings storage's ConnectivitySettingsFileRepository, read once when first used, and the messenger options as plain statics.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Galvelin.Connectivity.Core.Settings.Logins;
using Galvelin.Connectivity.Settings.Storage.File.Xml;

namespace Galvelin.Connect.Messenger
{
    public static class GlobalSettings
    {
        private static readonly Lazy<IFileRepository> Repository = new Lazy<IFileRepository>(() =>
        {
#pragma warning disable CS0618
            var repository = new ConnectivitySettingsFileRepository();
#pragma warning restore CS0618
            repository.ReadFromRepository();
            return repository;
        });

        public static IFileRepository ConnectivitySettingsRepository => Repository.Value;

        public static bool IsKsaVersion { get; set; }
        public static bool SplitFailedRecords { get; set; }
        public static bool CalculateClaimedAmounts { get; set; }
        public static bool ReplaceTransactionDate { get; set; }
        public static bool UpdatePersonRegisterDetails { get; set; }
        public static decimal? DefaultVatForClaimSubmission { get; set; }
        public static decimal? DefaultVatForPersonRegister { get; set; }
        public static PostOfficeEnvironmentTypeEnum DefaultPostOfficeEnvironment { get; set; }
        public static string FileDirectory { get; set; } = string.Empty;

        /// <summary>
        /// The stored logins of the environment; only the named one when a name is given.
        /// </summary>
        public static IList<PostOfficeLogin> GetLogins(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string login)
        {
            return ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Logins
                .Where(x => x.PostOfficeType == postOfficeEnvironmentType && (string.IsNullOrEmpty(login) || x.Name == login))
                .ToList();
        }

        public static bool HasPostOfficeCredentials()
        {
            return ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Logins.Any();
        }
    }
}

namespace Galvelin.Connect.Messenger.Properties
{
    /// <summary>
    /// The messenger's own application settings, handed to the licence info provider.
    /// </summary>
    public sealed class AppSettings : ApplicationSettingsBase
    {
        public static AppSettings Default { get; } = (AppSettings)Synchronized(new AppSettings());
    }
}
