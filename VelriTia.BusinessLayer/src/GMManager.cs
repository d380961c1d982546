/*
 * Holds result status strings, a license manager and the post office connectors, plus helpers for
 * proxy setup, URI testing, saving content and logging replies. Callers construct it with a
 * license manager, which is validated at that point if it has not been already. They then call
 * InitializePostOfficeService, which corrects stored connectivity settings and only then builds
 * both connectors. PostOfficeService and DhaMembersPostOfficeService stay null until that call
 * succeeds. TestUri relies on GetProxy, which reads the same shared connectivity settings.
 */
using System;
using System.Net;

using Galvelin.Common.Licensing.Services.Contracts;
using Galvelin.Common.Services;
using Galvelin.Common.Services.IO;
using Galvelin.Connect.Messenger;
using Galvelin.Connectivity.Connectors.PostOffice.Soap;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Builders;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Core.Settings.Logins;
using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.Services;
using VelriTia.BusinessLayer.Services.Contracts;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Represents an API manager.
    /// </summary>
    public class GMManager
    {
        #region Static Properties

        /// <summary>
        /// Successful statuses.
        /// </summary>
        public const string STATUS_SUCCESS = "Success";
        /// <summary>
        /// Paired with STATUS_SUCCESS as a successful outcome that still carries warnings.
        /// </summary>
        public const string STATUS_SUCCESS_WITH_WARNINGS = "Success with warnings";

        /// <summary>
        /// Failed statuses.
        /// </summary>
        public const string STATUS_FAILED = "Failed";
        /// <summary>
        /// Grouped with the failed statuses under the summary above.
        /// </summary>
        public const string STATUS_CANCELLED = "Cancelled";

        /// <summary>
        /// A failed status that also states the cause.
        /// </summary>
        public const string STATUS_FAILED_UNLICENSED = "Failed - Unlicensed";

        #endregion

        #region Properties

        /// <summary>
        /// URI of the post office site.
        /// </summary>
        public string PostOfficeURI { get; set; }

        /// <summary>
        /// License manager.
        /// </summary>
        public ILicenseManager LicenseManager { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes an instance of GMManager.
        /// </summary>
        public GMManager(ILicenseManager licenseManager)
        {
            // A null license manager is logged and rejected with a general Exception, so no
            // instance exists without one.
            if (licenseManager == null)
            {
                LoggingService.Log.Error("Licenses must be specified to use VelriTia API.");
                throw new Exception("Licenses must be specified to use VelriTia API.");
            }

            // Validate runs only when there is no earlier result, so an already validated manager
            // is kept as is and is not validated again here.
            if (licenseManager.LastValidationResult == null)
            {
                licenseManager.Validate(false, false);
            }

            this.LicenseManager = licenseManager;
        }

        #endregion

        #region Services

        /// <summary>
        /// Post office service.
        /// </summary>
        public IPostOfficeConnectorWrapper PostOfficeService { get; private set; }

        /// <summary>
        /// DHA post office service.
        /// </summary>
        public IDhaMembersConnector DhaMembersPostOfficeService { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the post office service.
        /// </summary>
        /// <param name="login">Login credentials.</param>
        public void InitializePostOfficeService(PostOfficeLogin login)
        {
            try
            {
                // This is a process-wide ServicePointManager switch: requests send their body at
                // once instead of waiting for a 100-Continue reply.
                ServicePointManager.Expect100Continue = false;

                // Check number of attempts
                if (GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.WebServiceSettings.NumberOfAttempts == 10)
                {
                    // Only a stored value of exactly 10 is rewritten, to 3, and saved. Any other
                    // value, for example 5, is left alone, and once 3 is saved the rewrite does
                    // not repeat.
                    GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.WebServiceSettings.NumberOfAttempts = 3;
                    GlobalSettings.ConnectivitySettingsRepository.SaveToRepository();
                }

                // Check web service max limit of records
                if (GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.SearchSettings.WebServiceLimitOfRecords != 1000)
                {
                    // Any limit other than 1000 replaces the whole SearchSettings object. For
                    // example, a limit of 500 becomes 1000 and MaxCountOfRecords becomes 500000,
                    // and other search settings take the values of a new instance.
                    var newSearchSettingsInstance = new SearchSettings
                                                {
                                                    WebServiceLimitOfRecords = 1000,
                                                    MaxCountOfRecords = 500000
                                                };

                    GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.SearchSettings = newSearchSettingsInstance;
                    GlobalSettings.ConnectivitySettingsRepository.SaveToRepository();
                }

                PostOfficeService = new PostOfficeConnectorWrapper();
                // Built after the settings above are saved, so the DHA connector receives the
                // corrected settings, with a five-minute timeout.
                DhaMembersPostOfficeService = new DhaMembersConnectorBuilder()
                                                  .SetTimeout(new TimeSpan(days: 0,
                                                                           hours: 0,
                                                                           minutes: 5,
                                                                           seconds: 0))
                                                  .BuildWithCustomConnectivitySettings(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings);
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                // A bare throw keeps the original stack trace. If building the DHA connector
                // fails, PostOfficeService may already hold a new wrapper.
                throw;
            }
        }

        /// <summary>
        /// Gets proxy to post office.
        /// </summary>
        /// <returns>Proxy used for post office.</returns>
        private static IWebProxy GetProxy()
        {
            try
            {
                // Check whether we should use any proxy
                if (GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.IsProxyDisabled)
                {
                    // Returning null means no proxy; TestUri then falls back to
                    // WebRequest.DefaultWebProxy.
                    LoggingService.Log.Info($"Proxy is not used to connect to {PostOfficeEnvironment.ServerName}.");
                    return null;
                }

                // Get proxy address from the settings and parse it
                string strProxyAddress = GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Address;
                if (GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Port != null)
                {
                    // The port is appended to the address, so address "host" with port 8080
                    // becomes "host:8080".
                    strProxyAddress += ":" + GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Port.ToString();
                }

                // RelativeOrAbsolute also accepts strings without a scheme. The thrown exception
                // is logged here and again in the catch below.
                if (!Uri.IsWellFormedUriString(strProxyAddress, UriKind.RelativeOrAbsolute))
                {
                    string strDescription = "Proxy address " + strProxyAddress + " cannot be parsed.";
                    LoggingService.Log.Error(strDescription);
                    throw new Exception(strDescription);
                }
                LoggingService.Log.Info($"Proxy {strProxyAddress} will be used to connect to {PostOfficeEnvironment.ServerName}.");

                // Create proxy
                IWebProxy proxy;
                // Explicit credentials are used when either the user name or the password is
                // non-empty. The log shows the user name but only whether a password exists.
                if (!string.IsNullOrEmpty(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.UserName) ||
                    !string.IsNullOrEmpty(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Password))
                {
                    LoggingService.Log.Info("Proxy will be created with login " + (string.IsNullOrEmpty(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.UserName) ? "Unspecified" : GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.UserName)
                        + " and password " + (string.IsNullOrEmpty(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Password) ? "Unspecified" : "Specified") + ".");

                    var credentials = new NetworkCredential(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.UserName,
                                                             GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.ProxySettings.ManualSettings.Password);
                    // The second argument, bypassOnLocal, is true, so local addresses skip the
                    // proxy.
                    proxy = new WebProxy(strProxyAddress, true, null, credentials);
                }
                else
                {
                    LoggingService.Log.Info("Proxy will be created with default credentials.");
                    // With no stored credentials, the proxy authenticates as the current user.
                    proxy = new WebProxy(strProxyAddress, true) { UseDefaultCredentials = true };
                }

                LoggingService.Log.Info("Proxy has been successfully created.");

                return proxy;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Saves file from content to file system.
        /// </summary>
        /// <param name="fileName">File name to save file.</param>
        /// <param name="fileContent">File content to save.</param>
        /// <returns>File name.</returns>
        public string SaveFileFromByteArray(string fileName, byte[] fileContent)
        {
            // The name from GetUniqueFileName is the one written and returned, so it can differ
            // from fileName and callers must use the return value.
            string strFileName = FileManager.GetUniqueFileName(fileName);
            using (System.IO.FileStream fs = System.IO.File.Create(strFileName))
            {
                // A null fileContent throws here, after File.Create has already created the file.
                fs.Write(fileContent, 0, fileContent.Length);
            }

            return strFileName;
        }

        /// <summary>
        /// Check URI provided.
        /// </summary>
        /// <param name="uri">URI to check.</param>
        /// <param name="errorMessage">Error message if the check failed with an error.</param>
        /// <returns>Flag which indicates whether URI is correct or not.</returns>
        public static bool TestUri(string uri, out string errorMessage)
        {
            try
            {
                // errorMessage is assigned before any return, so an empty uri gives false with a
                // null message.
                errorMessage = null;
                if (string.IsNullOrEmpty(uri))
                    return false;

                HttpWebRequest request = WebRequest.Create(uri + @"?wsdl") as HttpWebRequest;
                // The timeout is in milliseconds, so 30000 is 30 seconds.
                request.Timeout = 30000;
                // GetProxy may throw for a malformed proxy address; that lands in the catch below
                // and yields false with a message.
                request.Proxy = (GetProxy()?? WebRequest.DefaultWebProxy);

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    // Error statuses make GetResponse throw, so they reach the catch. Only a
                    // non-OK success status returns false here, with a null message.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return false;
                    }
                } 

                return true;
            }
            catch (Exception ex)
            {
                // Any failure (timeout, DNS, HTTP error or proxy parsing) is turned into false
                // plus a message built from the exception, rather than rethrown.
                errorMessage = $"Error message: {ex.Message} Error source: {ex.Source}";
                LoggingService.Log.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Logs web service reply.
        /// </summary>
        /// <param name="webServiceName">Web service name.</param>
        /// <param name="webServiceReply">Web service reply code.</param>
        /// <param name="errorMessage">Web service error message.</param>
        protected void LogWebServiceReturnStatus(string webServiceName, int webServiceReply, string errorMessage)
        {
            // The code is always logged, followed by either the error message or a note that none
            // came back.
            LoggingService.Log.InfoFormat("{0} web service returned code: {1}.", webServiceName, webServiceReply);
            if (string.IsNullOrEmpty(errorMessage))
                LoggingService.Log.InfoFormat("{0} web service returned no error message.", webServiceName);
            else
                LoggingService.Log.InfoFormat("{0} web service returned error message: {1}.", webServiceName, errorMessage);
        }

        #endregion
    }
}
