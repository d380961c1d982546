/*
 * Builds the objects the messenger features need. It creates a license manager in one of two
 * forms: set up for daily server checks through the user's proxy settings, or with only the
 * default trial key. It also creates upload, download and DRG conversion managers, each given a
 * license manager. Both license-manager methods build the same product description from the class
 * constants and the same stored-license provider, and differ only in their validation settings.
 * Each static creator first runs a prerequisite check. If that check fails, the creator returns
 * null and reports the status through its out parameter, so callers must test the status before
 * using the result.
 */
using Galvelin.Common.Licensing.Entities;
using Galvelin.Common.Licensing.Services;
using Galvelin.Common.Licensing.Services.Contracts;
using Galvelin.Common.Services;
using Galvelin.Common.Services.CryptoServices;
using Galvelin.Connect.Messenger;
using Galvelin.Connect.Messenger.Properties;
using System;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Only the two license-manager methods need an instance. The three messenger creators are
    /// static and read no instance state.
    /// </summary>
    public class GMessengerFactory
    {
        #region Static Variables

        /// <summary>
        /// Product Name of the VelriTia
        /// </summary>
        private const string PRODUCT_NAME = "VelriTia";
        /// <summary>
        /// Major Version
        /// </summary>
        private const int MAJOR_VERSION = 6;
        /// <summary>
        /// Minor Version
        /// </summary>
        private const int MINOR_VERSION = 3;
        /// <summary>
        /// Encryption Key used to Encrypt the Data in License 
        /// </summary>
        private const string ENCRYPTION_KEY = "<ENCRYPTION_KEY>";
        /// <summary>
        /// Product Id as it is Configured in the Galvelin Licensing website.
        /// </summary>
        private const int PRODUCT_ID = 12;
        /// <summary>
        /// Product GUID of the VelriTia Configured in the Galvelin Licensing website.
        /// </summary>
        private const string PRODUCT_GUID = "<PRODUCT_GUID>";
        /// <summary>
        /// Public Key for GMessenger Product
        /// </summary>
        private const string PUBLIC_KEY = "<PUBLIC_KEY>";
        /// <summary>
        /// Default trial License key for Messenger Product
        /// </summary>
        private const string DEFAULT_TRIAL_LICENSE_KEY = "<DEFAULT_TRIAL_LICENSE_KEY>";

        #endregion

        #region Public Method

        /// <summary>
        /// Creates the License Manager.
        /// </summary>
        /// <returns></returns>
        public ILicenseManager CreateLicenseManager()
        {
            // Both factory methods build this same object from the constants above. When a product
            // value changes, keep the two initializers identical.
            var productInfo = new ProductInfo
            {
                EncryptionKey = GMessengerFactory.ENCRYPTION_KEY,
                Guid = GMessengerFactory.PRODUCT_GUID,
                Id = GMessengerFactory.PRODUCT_ID,
                MajorVersion = GMessengerFactory.MAJOR_VERSION,
                MinorVersion = GMessengerFactory.MINOR_VERSION,
                Name = GMessengerFactory.PRODUCT_NAME,
                PublicKey = GMessengerFactory.PUBLIC_KEY
            };

            // Turns on server checking with a one-day interval and a server time check. Proxy
            // values are read on every call from the global connectivity settings. UseProxy is the
            // inverse of IsProxyDisabled. A missing manual port becomes -1: a null Port gives
            // ProxyPort -1, while a port of 8080 passes through unchanged. The manual address and
            // credentials are copied even when the proxy is disabled.
            var validationSettings = new ValidationSettings()
            {
                CheckOnServer = true,
                CheckServerTime = true,
                DefaultTrialKey = GMessengerFactory.DEFAULT_TRIAL_LICENSE_KEY,
                ServerCheckDays = 1,
                WebServiceUrl = "https://licensing.example/LicenseManager/LicensingWebService.asmx",
                UseProxy = !GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.IsProxyDisabled,
                ProxyAddress = GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Address,
                ProxyPort = GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Port ?? -1,
                ProxyLogin = GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.UserName,
                ProxyPassword = GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Password,
                BypassLocal = GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.BypassLocal
            };

            // Reads stored license data through the application's default settings and the
            // AES/HMAC crypto service, as the offline path also does.
            var licenseInfoProvider = new LicenseInfoProvider(AppSettings.Default,new AesHmacCryptoService());
            var licensingService = new LicensingWebServiceFactory();
            return new LicenseManager(productInfo, validationSettings, licenseInfoProvider, licensingService);
        }

        /// <summary>
        /// Creates the License Manager without server validation.
        /// </summary>
        /// <returns></returns>
        public ILicenseManager CreateOfflineLicenseManager()
        {
            var productInfo = new ProductInfo
            {
                EncryptionKey = GMessengerFactory.ENCRYPTION_KEY,
                Guid = GMessengerFactory.PRODUCT_GUID,
                Id = GMessengerFactory.PRODUCT_ID,
                MajorVersion = GMessengerFactory.MAJOR_VERSION,
                MinorVersion = GMessengerFactory.MINOR_VERSION,
                Name = GMessengerFactory.PRODUCT_NAME,
                PublicKey = GMessengerFactory.PUBLIC_KEY
            };

            // Sets only the default trial key, and every other option keeps its ValidationSettings
            // default. Proxy settings are never read here, so this path does not touch the global
            // connectivity settings.
            var validationSettings = new ValidationSettings()
            {
                DefaultTrialKey = GMessengerFactory.DEFAULT_TRIAL_LICENSE_KEY
            };

            var licenseInfoProvider = new LicenseInfoProvider(AppSettings.Default, new AesHmacCryptoService());
            // Passes the same web service factory as the online path; only the validation settings
            // differ between the two.
            var licensingService = new LicensingWebServiceFactory();
            return new LicenseManager(productInfo, validationSettings, licenseInfoProvider, licensingService);
        }

        /// <summary>
        /// Gathers the checks that must pass before any messenger object is created. At present it
        /// returns exactly the login check's status. A new check can be added before the final
        /// SUCCESS, returning early on failure. Exceptions are logged and then rethrown.
        /// </summary>
        private static GMessengerStatus ValidatePrerequisites()
        {
            try
            {
                GMessengerStatus result = ValidateLogin();
                if (result != GMessengerStatus.SUCCESS)
                    return result;

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                Galvelin.Common.Services.LoggingService.Log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns ERROR_POST_OFFICE_CREDENTIALS_DO_NOT_EXIST when GMLoginManager reports no stored
        /// login details, and SUCCESS otherwise. Exceptions from the login manager go up to
        /// ValidatePrerequisites.
        /// </summary>
        private static GMessengerStatus ValidateLogin()
        {
            try
            {
                bool bLoginDetailsExist = GMLoginManager.LoginDetailsExist(false);
                if (!bLoginDetailsExist)
                    return GMessengerStatus.ERROR_POST_OFFICE_CREDENTIALS_DO_NOT_EXIST;

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// If a prerequisite fails, returns null with the failing status in status. On success,
        /// status is SUCCESS and the upload manager receives licenseManager as given. Exceptions
        /// are logged here and rethrown.
        /// </summary>
        public static GMUploadManager CreateUploadMessengerObject(ILicenseManager licenseManager, out GMessengerStatus status)
        {
            try
            {
                status = ValidatePrerequisites();
                if (status != GMessengerStatus.SUCCESS)
                    return null;

                return new GMUploadManager(licenseManager);
            }
            catch (Exception ex)
            {
                Galvelin.Common.Services.LoggingService.Log.Error(ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same contract as the upload creator: either null with a non-success status,
        /// or a download manager bound to licenseManager. Exceptions are rethrown without logging
        /// here, though any raised by the prerequisite check were already logged inside it.
        /// </summary>
        public static GMDownloadManager CreateDownloadMessengerObject(ILicenseManager licenseManager, out GMessengerStatus status)
        {
            try
            {
                status = ValidatePrerequisites();
                if (status != GMessengerStatus.SUCCESS)
                    return null;

                return new GMDownloadManager(licenseManager);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same contract as the download creator and returns a DRG conversion manager.
        /// The status value is set before any manager is built.
        /// </summary>
        public static GMDRGConversionManager CreateDRGConversionMessengerObject(ILicenseManager licenseManager, out GMessengerStatus status)
        {
            try
            {
                status = ValidatePrerequisites();
                if (status != GMessengerStatus.SUCCESS)
                    return null;

                return new GMDRGConversionManager(licenseManager);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
