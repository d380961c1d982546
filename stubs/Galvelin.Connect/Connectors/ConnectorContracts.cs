// Stand-in for the post office connector contracts: the post office itself, its DRG service, the DHA
// members service and the DoH personal profile service.
using System.Threading;
using System.Threading.Tasks;
using Galvelin.Connect.Transactions;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Entities;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.PostOffices
{
    public interface IPostOfficeConnector
    {
        SearchResponse SearchTransactions(PostOfficeLogin login, SearchingSettings searchingSettings, SearchingModeEnum searchingMode, CancellationToken cancellationToken);

        Task<SearchResponse> SearchTransactionsAsync(PostOfficeLogin login, SearchingSettings searchingSettings, SearchingModeEnum searchingMode, CancellationToken cancellationToken);

        UploadResponse UploadTransaction(PostOfficeLogin login, UploadingSettings uploadingSettings);

        DownloadResponse DownloadTransactionFile(PostOfficeLogin login, string fileId, bool isDownloadedFlagSet);

        BaseResponse SetTransactionDownloaded(PostOfficeLogin login, string fileId);
    }
}

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap
{
    public interface IDrgConnector
    {
        AddDrgResponse AddDrgToEClaim(PostOfficeLogin login, AddDrgRequest request);
    }

    public interface IDhaMembersConnector
    {
        DhaMembersUploadResponse UploadTransaction(PostOfficeLogin login, byte[] content);
    }

    public interface IPersonalProfileConnector
    {
        PersonalProfileTransactionData GetPersonalProfileDetails(PersonalProfileLogin login, DohPostOfficeTransaction transaction, int numberOfAttempts);
    }
}
