// Stand-in for the Galvelin.Common licensing: the licence manager. The check stays in force: no key can be verified here and the server refuses, so every validation ends not valid, not trial, with no organisation licences.
using System;
using System.Collections.Generic;
using Galvelin.Common.Licensing.Entities;
using Galvelin.Common.Licensing.Services.Contracts;
using Galvelin.Common.Services;

namespace Galvelin.Common.Licensing.Services
{
    public sealed class LicenseManager : ILicenseManager
    {
        private readonly ProductInfo _productInfo;
        private readonly ValidationSettings _validationSettings;
        private readonly LicenseInfoProvider _licenseInfoProvider;
        private readonly LicensingWebServiceFactory _licensingWebServiceFactory;

        public LicenseManager(ProductInfo productInfo, ValidationSettings validationSettings,
            LicenseInfoProvider licenseInfoProvider, LicensingWebServiceFactory licensingWebServiceFactory)
        {
            _productInfo = productInfo ?? throw new ArgumentNullException(nameof(productInfo));
            _validationSettings = validationSettings ?? throw new ArgumentNullException(nameof(validationSettings));
            _licenseInfoProvider = licenseInfoProvider ?? throw new ArgumentNullException(nameof(licenseInfoProvider));
            _licensingWebServiceFactory = licensingWebServiceFactory ?? throw new ArgumentNullException(nameof(licensingWebServiceFactory));
        }

        public LicenseValidationResult LastValidationResult { get; private set; }

        /// <summary>
        /// Validates the stored licence key (or the default trial key when none is stored), asking
        /// the server when the settings say so or <paramref name="forceServerCheck"/> is set.
        /// Nothing is shown to the user. In this build no key can be verified, so the result is
        /// always not valid, not trial, with no organisation licences; its Message says why.
        /// </summary>
        public LicenseValidationResult Validate(bool forceServerCheck, bool showMessages)
        {
            var reasons = new List<string>();
            var storedKey = _licenseInfoProvider.GetStoredLicenseKey();

            if (storedKey != null)
            {
                try
                {
                    _licenseInfoProvider.DecryptLicenseKey(storedKey);
                }
                catch (NotSupportedException ex)
                {
                    reasons.Add("The stored licence key cannot be read. " + ex.Message);
                }
            }
            else if (!string.IsNullOrWhiteSpace(_validationSettings.DefaultTrialKey))
            {
                reasons.Add("No licence key is stored, and the trial key of " + _productInfo.Name +
                            " cannot be verified: this build holds no verification key.");
            }
            else
            {
                reasons.Add("No licence key is stored.");
            }

            if (forceServerCheck || _validationSettings.CheckOnServer)
            {
                if (!_licensingWebServiceFactory.CheckLicense(_productInfo, _validationSettings, storedKey ?? _validationSettings.DefaultTrialKey, out var refusal))
                {
                    reasons.Add(refusal);
                }
            }

            var message = "The licence of " + _productInfo.Name + " is not valid. " + string.Join(" ", reasons);
            LoggingService.Log.Warn(message);

            LastValidationResult = new LicenseValidationResult(false, false, new string[0], message);
            return LastValidationResult;
        }
    }
}
