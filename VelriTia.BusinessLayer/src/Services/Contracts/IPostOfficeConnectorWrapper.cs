/*
 * Puts the post office calls behind one interface. Every transaction operation takes a
 * PostOfficeLogin as its first argument and returns a response object. Creating a connector
 * depends only on the environment type.
 */
using Galvelin.Connect;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.PostOffices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;
using System.Threading;
using System.Threading.Tasks;

namespace VelriTia.BusinessLayer.Services.Contracts
{
    public interface IPostOfficeConnectorWrapper {
        DownloadResponse DownloadTransaction(PostOfficeLogin login, string fileId);
        AddDrgResponse AddDrgToEClaim(PostOfficeLogin login, AddDrgRequest request);
        IPostOfficeConnector CreateConnector(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType);
        /// <summary>
        /// The token source defaults to null, so callers may leave it out.
        /// </summary>
        SearchResponse SearchTransactions(PostOfficeLogin login, SearchingSettings searchingSettings, CancellationTokenSource cancellationTokenSource = null);
        Task<SearchResponse> SearchTransactionsAsync(PostOfficeLogin login, SearchingSettings searchingSettings, CancellationTokenSource cancellationTokenSource = null);
        UploadResponse UploadTransaction(PostOfficeLogin login, UploadingSettings uploadingSettings);
        /// <summary>
        /// This call takes the same file id that DownloadTransaction uses.
        /// </summary>
        BaseResponse SetTransactionDownloaded(PostOfficeLogin login, string fileId);
    }
}
