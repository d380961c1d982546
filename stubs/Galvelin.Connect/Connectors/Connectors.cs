// Stand-in for the Post Office web service connectors (post office, DRG, DHA members) and the DoH
// personal profile connector: the post office connectors work on the folder post office
// (FolderPostOffice); the personal profile stand-in looks each person up in PersonalProfiles.xml there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Galvelin.Connect;
using Galvelin.Connect.Transactions;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Entities;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Services;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Splitters;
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

        /// <summary>Records the DRG code on the login's stored claim (see FolderPostOffice.AddDrg), for a login of a HAAD environment.</summary>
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

            return new FolderPostOffice().AddDrg(login, request.ClaimId, request.DrgCode);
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
    /// The DoH personal profile service stand-in. The profiles it knows are in PersonalProfiles.xml in the
    /// folder post office: a Profiles element holding one Person element per profile, with the person's ID
    /// and details as child elements named as in the person record (FirstName, BirthDate, Gender, ...).
    /// </summary>
    public class DohPersonalProfileConnector : IPersonalProfileConnector
    {
        public const string PROFILES_FILE_NAME = "PersonalProfiles.xml";

        public DohPersonalProfileConnector(IConnectivitySettings connectivitySettings)
        {
            ConnectivitySettings = connectivitySettings;
        }

        public IConnectivitySettings ConnectivitySettings { get; }

        /// <summary>
        /// Looks each record up by its ID: a known one is processed and takes the profile's values where they
        /// differ (the modified transaction); an unknown one fails with an error message, and so does every
        /// record when the login has no user name or password. A mix also gives the
        /// processed and the failed records as two transactions.
        /// </summary>
        public PersonalProfileTransactionData GetPersonalProfileDetails(PersonalProfileLogin login, DohPostOfficeTransaction transaction, int numberOfAttempts)
        {
            string path = Path.Combine(FolderPostOfficeStore.RootDirectory, PROFILES_FILE_NAME);
            List<XElement> profiles = File.Exists(path) ? XDocument.Load(path).Root.Elements().ToList() : new List<XElement>();
            // The splitter's copies keep the header and the file names (the failed side's end with "_Failed").
            var copies = new TransactionSplitter(null, null);
            PostOfficeTransaction modified = copies.Copy(transaction);
            var result = new PersonalProfileTransactionData();
            var failedNumbers = new HashSet<int>();
            int number = 0;
            foreach (TransactionRootObject record in modified.Records)
            {
                number++;
                string id = record.Id.Value?.Trim();
                XElement profile = profiles.FirstOrDefault(x => !string.IsNullOrEmpty(id) && XmlFields.GetText(x, "ID")?.Trim() == id);
                var data = new PersonalProfileData { MemberId = id, PersonalProfileResponse = new PersonalProfileResponse { ResponseCode = ResponseCodeEnum.Processed } };
                result.PersonalProfileDataBatch.PersonalProfileDataList.Add(data);
                if (string.IsNullOrWhiteSpace(login?.Login) || string.IsNullOrWhiteSpace(login.Password))
                {
                    data.PersonalProfileResponse = new PersonalProfileResponse { ResponseCode = ResponseCodeEnum.LoginFailed, ErrorMessage = "No personal profile login is given." };
                }
                else if (profile == null)
                {
                    data.PersonalProfileResponse = new PersonalProfileResponse { ResponseCode = ResponseCodeEnum.ValidationFailed, ErrorMessage = "No personal profile is known for the person ID " + id + "." };
                }

                if (data.PersonalProfileResponse.ResponseCode != ResponseCodeEnum.Processed)
                {
                    result.PersonalProfileDataBatch.FailedPersonalProfileDataList.Add(data);
                    result.ErrorMessages.Add(data.PersonalProfileResponse.ErrorMessage);
                    failedNumbers.Add(number);
                    continue;
                }

                foreach (XElement detail in profile.Elements().Where(x => x.Name.LocalName != "ID" && XmlFields.GetText(record.Element, x.Name.LocalName) != x.Value))
                {
                    XmlFields.SetText(record.Element, detail.Name.LocalName, detail.Value);
                    result.IsAnyChangeFound = true;
                }
            }

            result.IsSuccess = failedNumbers.Count == 0;
            result.ModifiedPostOfficeTransaction = result.IsAnyChangeFound ? modified : null;
            if (failedNumbers.Count > 0 && failedNumbers.Count < number)
            {
                result.ValidPostOfficeTransaction = copies.Select(modified, n => !failedNumbers.Contains(n), false);
                result.FailedPostOfficeTransaction = copies.Select(modified, failedNumbers.Contains, true);
            }

            return result;
        }
    }
}
