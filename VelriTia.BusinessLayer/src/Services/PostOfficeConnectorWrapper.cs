/*
 * Routes each post-office operation to a connector built for the login's environment type. Every
 * operation method calls CreateConnector with login.PostOfficeType and passes its arguments on
 * unchanged. Because a new connector is built on each call, no connector state carries over
 * between operations. CreateConnector sets a five-minute timeout and applies the connectivity
 * settings held in GlobalSettings.
 */
using System.Threading.Tasks;
using Galvelin.Connectivity.Connectors.PostOffice.Soap;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Builders;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.PostOffices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;
using System.Threading;
using System;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;

namespace VelriTia.BusinessLayer.Services
{
    public class PostOfficeConnectorWrapper : Contracts.IPostOfficeConnectorWrapper
    {
        #region Implementation of IPostOfficeConnectorWrapper
        public SearchResponse SearchTransactions(PostOfficeLogin login, SearchingSettings searchingSettings, CancellationTokenSource cancellationTokenSource = null)
        {
            // Searches always use MetadataAndSpecifiedIds mode. A null token source is replaced by
            // a default CancellationToken, which can never be cancelled.
            return this.CreateConnector(login.PostOfficeType).SearchTransactions(login, searchingSettings, SearchingModeEnum.MetadataAndSpecifiedIds, cancellationTokenSource?.Token ?? new CancellationToken());
        }

        public Task<SearchResponse> SearchTransactionsAsync(PostOfficeLogin login, SearchingSettings searchingSettings, CancellationTokenSource cancellationTokenSource = null)
        {
            return this.CreateConnector(login.PostOfficeType).SearchTransactionsAsync(login, searchingSettings, SearchingModeEnum.MetadataAndSpecifiedIds, cancellationTokenSource?.Token ?? new CancellationToken());
        }


        public UploadResponse UploadTransaction(PostOfficeLogin login, UploadingSettings uploadingSettings)
        {
            return this.CreateConnector(login.PostOfficeType).UploadTransaction(login, uploadingSettings);
        }

        public DownloadResponse DownloadTransaction(PostOfficeLogin login, string fileId)
        {
            return this.CreateConnector(login.PostOfficeType).DownloadTransactionFile(login, fileId, false);
        }

        public AddDrgResponse AddDrgToEClaim(PostOfficeLogin login, AddDrgRequest request)
        {
            IPostOfficeConnector connector = this.CreateConnector(login.PostOfficeType);
            // Only this operation checks for a null connector, and it throws ArgumentException in
            // that case. The cast to IDrgConnector throws InvalidCastException if the built
            // connector does not implement it.
            return connector != null ? ((IDrgConnector)connector).AddDrgToEClaim(login, request) : throw new ArgumentException();
        }

        public Galvelin.Connectivity.Core.Connectors.WebServices.Entities.BaseResponse SetTransactionDownloaded(PostOfficeLogin login, string fileId)
        {
            return this.CreateConnector(login.PostOfficeType).SetTransactionDownloaded(login, fileId);
        }

        public IPostOfficeConnector CreateConnector(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            // TimeSpan(0, 5, 0) means 0 hours, 5 minutes and 0 seconds. The settings are read on
            // each call, so changes in the repository apply to the next connector built.
            return new CommonPostOfficeConnectorBuilder().ForPostOfficeEnvironmentType(postOfficeEnvironmentType).SetTimeout(new TimeSpan(0, 5, 0)).BuildWithCustomConnectivitySettings(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings);
        }

        #endregion
    }
}
