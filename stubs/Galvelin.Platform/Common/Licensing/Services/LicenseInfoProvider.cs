// Stand-in for the Galvelin.Common licensing: reads the stored licence key from the application settings.
using System;
using System.Configuration;
using Galvelin.Common.Services.CryptoServices;

namespace Galvelin.Common.Licensing.Services
{
    public sealed class LicenseInfoProvider
    {
        /// <summary>The settings property holding the stored (encrypted) licence key, if the settings define it.</summary>
        public const string LicenseKeyPropertyName = "LicenseKey";

        private readonly ApplicationSettingsBase _settings;
        private readonly ICryptoService _cryptoService;

        public LicenseInfoProvider(ApplicationSettingsBase settings, ICryptoService cryptoService)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        }

        /// <summary>The stored licence key as kept in the settings (encrypted), or null when none is stored.</summary>
        internal string GetStoredLicenseKey()
        {
            if (_settings.Properties[LicenseKeyPropertyName] == null)
            {
                return null;
            }

            var value = _settings[LicenseKeyPropertyName] as string;
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>The plain licence key. Throws NotSupportedException: nothing can be decoded in this build.</summary>
        internal string DecryptLicenseKey(string storedKey)
        {
            return _cryptoService.Decrypt(storedKey);
        }
    }
}
