// Stand-in for the Post Office web service connectors (post office, DRG, DHA members) and the DoH
// personal profile connector: the post office connectors work on the folder post office
// (FolderPostOffice); the personal profile stand-in answers every member as processed and changes nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galvelin.Connect;
using Galvelin.Connect.Transactions;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Entities;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Services;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Core.Settings.Logins;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.PostOffices
{
    // The responses carry the Core response codes (the Soap namespace has a copy of them).
    using ResponseCodeEnum = Galvelin.Connectivity.Core.Connectors.WebServices.Entities.ResponseCodeEnum;

    /// <summary>
    /// A post office connector over the folder post office. Each call works in the environment of the
    /// login it is given.
    /// </summary>
    public class FolderPostOfficeConnector : IPostOfficeConnector
    {
        private readonly FolderPostOffice _postOffice = new FolderPostOffice();

        public FolderPostOfficeConnector(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, TimeSpan timeout, IConnectivitySettings connectivitySettings)
        {
            PostOfficeEnvironmentType = postOfficeEnvironmentType;
            Timeout = timeout;
            ConnectivitySettings = connectivitySettings;
        }

        public PostOfficeEnvironmentTypeEnum PostOfficeEnvironmentType { get; }

        public TimeSpan Timeout { get; }

        public IConnectivitySettings ConnectivitySettings { get; }

        public SearchResponse SearchTransactions(PostOfficeLogin login, SearchingSettings searchingSettings, SearchingModeEnum searchingMode, CancellationToken cancellationToken)
        {
            return _postOffice.Search(login, searchingSettings, cancellationToken);
        }

        public Task<SearchResponse> SearchTransactionsAsync(PostOfficeLogin login, SearchingSettings searchingSettings, SearchingModeEnum searchingMode, CancellationToken cancellationToken)
        {
            return Task.Run(() => _postOffice.Search(login, searchingSettings, cancellationToken));
        }

        public UploadResponse UploadTransaction(PostOfficeLogin login, UploadingSettings uploadingSettings)
        {
            return _postOffice.Upload<UploadResponse>(login, uploadingSettings?.FileName, uploadingSettings?.Content);
        }

        /// <summary>With setDownloaded the file is also marked downloaded.</summary>
        public DownloadResponse DownloadTransactionFile(PostOfficeLogin login, string fileId, bool setDownloaded)
        {
            return _postOffice.Download(login, fileId, setDownloaded);
        }

        public BaseResponse SetTransactionDownloaded(PostOfficeLogin login, string fileId)
        {
            return _postOffice.SetDownloaded(login, fileId);
        }
    }

    /// <summary>
    /// The HAAD post office connector, which also takes DRG data for e-claims.
    /// </summary>
    public class HaadFolderPostOfficeConnector : FolderPostOfficeConnector, IDrgConnector
    {
        public HaadFolderPostOfficeConnector(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, TimeSpan timeout, IConnectivitySettings connectivitySettings)
            : base(postOfficeEnvironmentType, timeout, connectivitySettings)
        {
        }

        /// <summary>Answers OK with the claim's DRG data echoed, for a login of a HAAD environment.</summary>
        public AddDrgResponse AddDrgToEClaim(PostOfficeLogin login, AddDrgRequest request)
        {
            if (login == null || !Galvelin.Connect.Services.XmlEnvironmentFactory.IsHaad(login.PostOfficeType))
            {
                return new AddDrgResponse { ResponseCode = ResponseCodeEnum.InvalidParameters, ErrorMessage = "DRG data is taken only for a login of a HAAD environment." };
            }

            if (request == null || string.IsNullOrWhiteSpace(request.ClaimId))
            {
                return new AddDrgResponse { ResponseCode = ResponseCodeEnum.InvalidParameters, ErrorMessage = "The DRG request names no claim." };
            }

            return new AddDrgResponse { ResponseCode = ResponseCodeEnum.OK, ClaimId = request.ClaimId, DrgCode = request.DrgCode };
        }
    }

    /// <summary>
    /// The DHA members connector: member registers go to the folder post office like any upload.
    /// </summary>
    public class FolderDhaMembersConnector : IDhaMembersConnector
    {
        private readonly FolderPostOffice _postOffice = new FolderPostOffice();

        public FolderDhaMembersConnector(TimeSpan timeout, IConnectivitySettings connectivitySettings)
        {
            Timeout = timeout;
            ConnectivitySettings = connectivitySettings;
        }

        public TimeSpan Timeout { get; }

        public IConnectivitySettings ConnectivitySettings { get; }

        public DhaMembersUploadResponse UploadTransaction(PostOfficeLogin login, byte[] content)
        {
            bool isZip = content != null && content.Length >= 2 && content[0] == 0x50 && content[1] == 0x4B;
            string fileName = "MemberRegister_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", System.Globalization.CultureInfo.InvariantCulture) + (isZip ? ".zip" : ".xml");
            return _postOffice.Upload<DhaMembersUploadResponse>(login, fileName, content);
        }
    }

    /// <summary>
    /// The DoH personal profile service stand-in: every member is answered as processed and nothing changes.
    /// </summary>
    public class DohPersonalProfileConnector : IPersonalProfileConnector
    {
        public DohPersonalProfileConnector(IConnectivitySettings connectivitySettings)
        {
            ConnectivitySettings = connectivitySettings;
        }

        public IConnectivitySettings ConnectivitySettings { get; }

        public PersonalProfileTransactionData GetPersonalProfileDetails(PersonalProfileLogin login, DohPostOfficeTransaction transaction, int numberOfAttempts)
        {
            var batch = new PersonalProfileDataBatch();
            if (transaction != null)
            {
                foreach (DohRootObject record in transaction.RootObjects)
                {
                    batch.PersonalProfileDataList.Add(new PersonalProfileData
                    {
                        MemberId = record.Member?.Id.Value,
                        PersonalProfileResponse = new PersonalProfileResponse { ResponseCode = ResponseCodeEnum.Processed }
                    });
                }
            }

            return new PersonalProfileTransactionData
            {
                IsSuccess = true,
                IsAnyChangeFound = false,
                ModifiedPostOfficeTransaction = null,
                ValidPostOfficeTransaction = null,
                FailedPostOfficeTransaction = null,
                PersonalProfileDataBatch = batch,
                ErrorMessages = new List<string>()
            };
        }
    }
}
