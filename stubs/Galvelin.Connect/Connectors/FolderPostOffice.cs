// Stand-in for the Post Office server's upload, search, download, "downloaded" and DRG services, working
// on the folder post office (FolderPostOfficeStore). The login's environment picks the environment's
// subfolder and its transaction reader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Connect;
using Galvelin.Connect.Services;
using Galvelin.Connect.Transactions;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.Services
{
    // The responses carry the Core response codes (the Soap namespace has a copy of them).
    using ResponseCodeEnum = Galvelin.Connectivity.Core.Connectors.WebServices.Entities.ResponseCodeEnum;

    public class FolderPostOffice
    {
        private readonly XmlEnvironmentFactory _xmlEnvironmentFactory = new XmlEnvironmentFactory();

        /// <summary>
        /// Reads and checks the file. A refused or failing file answers a non-OK code (failing records
        /// with an error report: zipped CSV, or XML for a DHA environment); a clean file is stored under
        /// a new id, unless its disposition flag is a validate or intermediate state, which is only checked.
        /// </summary>
        public TResponse Upload<TResponse>(PostOfficeLogin login, string fileName, byte[] content) where TResponse : UploadResponse, new()
        {
            if (login == null)
            {
                return Fail<TResponse>(ResponseCodeEnum.LoginFailed, "No login is given.");
            }

            if (content == null || content.Length == 0)
            {
                return Fail<TResponse>(ResponseCodeEnum.InvalidParameters, "The file " + fileName + " has no content.");
            }

            PostOfficeTransaction transaction;
            try
            {
                transaction = _xmlEnvironmentFactory.GetRepositoryFactory(login.PostOfficeType).GetTransaction(content, fileName);
            }
            catch (Exception ex)
            {
                return Fail<TResponse>(ResponseCodeEnum.InvalidParameters, "The file " + fileName + " cannot be read: " + ex.Message);
            }

            if (transaction == null)
            {
                return Fail<TResponse>(ResponseCodeEnum.InvalidParameters, "The file " + fileName + " holds no known transaction.");
            }

            string senderId = transaction.SenderId.Value?.Trim();
            IList<string> licenses = GetLicenses(login);
            if (licenses.Count > 0 && !licenses.Contains(senderId ?? string.Empty, StringComparer.OrdinalIgnoreCase))
            {
                return Fail<TResponse>(ResponseCodeEnum.SenderNotAuthorized,
                    "The sender " + (senderId ?? "(none)") + " of the file " + fileName + " is not among the licences of the login " + login.Name + ".");
            }

            IList<RecordError> errors = TransactionChecker.Check(transaction);
            if (errors.Count > 0)
            {
                TResponse failed = Fail<TResponse>(ResponseCodeEnum.ValidationFailed,
                    errors.Count + " error(s) found in the file " + fileName + ". See the error report.");
                failed.ErrorReport = ErrorReport.Create(transaction.TransactionType.Value, errors, XmlEnvironmentFactory.IsDha(login.PostOfficeType));
                return failed;
            }

            DispositionFlagEnum dispositionFlag = transaction.DispositionFlag.Value;
            if (dispositionFlag == DispositionFlagEnum.ValidateState || dispositionFlag == DispositionFlagEnum.IntermediateState)
            {
                return new TResponse { ResponseCode = ResponseCodeEnum.OK };
            }

            var metaData = new SearchFileMetaData
            {
                SenderId = senderId,
                ReceiverId = transaction.ReceiverId.Value?.Trim(),
                TransactionDate = transaction.TransactionDate.Value ?? DateTime.MinValue,
                RecordCount = transaction.Records.Count(),
                TransactionType = transaction.TransactionType.Value,
                UploadDate = DateTime.Now,
                UploadedBy = login.Name,
                IsDownloaded = false
            };

            string fileId = new FolderPostOfficeStore(login.PostOfficeType).Store(fileName, content, metaData);
            return new TResponse { ResponseCode = ResponseCodeEnum.OK, FileId = fileId };
        }

        /// <summary>
        /// The stored files of the login's environment that the settings select: Outbox gives the files
        /// whose receiver is one of the login's licences (or its name), Inbox the files whose sender is.
        /// </summary>
        public SearchResponse Search(PostOfficeLogin login, SearchingSettings settings, CancellationToken cancellationToken)
        {
            if (login == null)
            {
                return Fail<SearchResponse>(ResponseCodeEnum.LoginFailed, "No login is given.");
            }

            if (settings == null)
            {
                return Fail<SearchResponse>(ResponseCodeEnum.InvalidParameters, "No searching settings are given.");
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return Fail<SearchResponse>(ResponseCodeEnum.OperationCanceledByUser, "The search is cancelled by user.");
            }

            IList<string> identities = GetIdentities(login);
            bool isOutbox = settings.Direction == SendingDirectionEnum.Outbox;
            var found = new List<SearchFileMetaData>();
            foreach (SearchFileMetaData file in new FolderPostOfficeStore(login.PostOfficeType).GetAll())
            {
                string ownSide = isOutbox ? file.ReceiverId : file.SenderId;
                string otherSide = isOutbox ? file.SenderId : file.ReceiverId;
                if (!Contains(identities, ownSide) ||
                    (settings.CallerLicenses.Count > 0 && !Contains(settings.CallerLicenses, ownSide)) ||
                    (settings.EPartners.Count > 0 && !Contains(settings.EPartners, otherSide)) ||
                    !IsStatusSelected(settings.DownloadStatus, file.IsDownloaded) ||
                    (settings.TransactionType != TransactionTypeEnum.NULL && (settings.TransactionType & file.TransactionType) == TransactionTypeEnum.NULL) ||
                    (settings.FileName != null && (file.Name ?? string.Empty).IndexOf(settings.FileName, StringComparison.OrdinalIgnoreCase) < 0) ||
                    (settings.TransactionDateFrom.HasValue && file.TransactionDate < settings.TransactionDateFrom.Value) ||
                    (settings.TransactionDateTo.HasValue && file.TransactionDate >= EndOf(settings.TransactionDateTo.Value)) ||
                    (settings.MinRecordCount > 0 && file.RecordCount < settings.MinRecordCount) ||
                    (settings.MaxRecordCount > 0 && file.RecordCount > settings.MaxRecordCount))
                {
                    continue;
                }

                found.Add(file);
            }

            return new SearchResponse { ResponseCode = ResponseCodeEnum.OK, FoundedFiles = found };
        }

        /// <summary>The stored file's bytes; marks it downloaded when asked to.</summary>
        public DownloadResponse Download(PostOfficeLogin login, string fileId, bool setDownloaded)
        {
            FolderPostOfficeStore store;
            SearchFileMetaData file = FindFile(login, fileId, out store, out BaseResponse failure);
            if (file == null)
            {
                return new DownloadResponse { ResponseCode = failure.ResponseCode, ErrorMessage = failure.ErrorMessage };
            }

            byte[] content = store.ReadContent(file.Id);
            if (content == null)
            {
                return Fail<DownloadResponse>(ResponseCodeEnum.FileNotFound, "The post office holds no content for the file id " + fileId + ".");
            }

            if (setDownloaded)
            {
                store.MarkDownloaded(file.Id);
            }

            return new DownloadResponse
            {
                ResponseCode = ResponseCodeEnum.OK,
                File = new DownloadedTransactionFile { Name = file.Name, Content = content }
            };
        }

        public BaseResponse SetDownloaded(PostOfficeLogin login, string fileId)
        {
            SearchFileMetaData file = FindFile(login, fileId, out FolderPostOfficeStore store, out BaseResponse failure);
            if (file == null)
            {
                return failure;
            }

            return store.MarkDownloaded(file.Id)
                ? new BaseResponse(ResponseCodeEnum.OK)
                : new BaseResponse(ResponseCodeEnum.FileNotFound, "The post office holds no file with the id " + fileId + ".");
        }

        /// <summary>
        /// Records the DRG code as the DRG element of the claim with the claim ID, in the latest stored
        /// claim submission that the login sent or receives; a claim that no such file holds is refused.
        /// </summary>
        public AddDrgResponse AddDrg(PostOfficeLogin login, string claimId, string drgCode)
        {
            var store = new FolderPostOfficeStore(login.PostOfficeType);
            IList<string> identities = GetIdentities(login);
            foreach (SearchFileMetaData file in store.GetAll().Reverse())
            {
                if (file.TransactionType != TransactionTypeEnum.ClaimSubmission || !IsSentOrReceivedBy(identities, file))
                {
                    continue;
                }

                byte[] content = store.ReadContent(file.Id);
                PostOfficeTransaction transaction = _xmlEnvironmentFactory.GetRepositoryFactory(login.PostOfficeType).GetTransaction(content, file.Name);
                TransactionRootObject claim = transaction.Records.FirstOrDefault(x => x.Id.Value?.Trim() == claimId.Trim());
                if (claim != null)
                {
                    XmlFields.SetText(claim.Element, "DRG", drgCode);
                    byte[] xml = transaction.ToXmlContent();
                    store.WriteContent(file.Id, ZipContent.IsZip(content) ? ZipArchivingManager.ZipContent(xml, transaction.TransactionOriginalFileName) : xml);
                    return new AddDrgResponse { ResponseCode = ResponseCodeEnum.OK, ClaimId = claimId, DrgCode = drgCode };
                }
            }

            return Fail<AddDrgResponse>(ResponseCodeEnum.FileNotFound, "The post office holds no claim with the ID " + claimId + " for the login " + login.Name + ".");
        }

        /// <summary>A stored file the login sent or receives; null (with the failure) otherwise.</summary>
        private static SearchFileMetaData FindFile(PostOfficeLogin login, string fileId, out FolderPostOfficeStore store, out BaseResponse failure)
        {
            store = null;
            failure = null;
            if (login == null)
            {
                failure = new BaseResponse(ResponseCodeEnum.LoginFailed, "No login is given.");
                return null;
            }

            store = new FolderPostOfficeStore(login.PostOfficeType);
            SearchFileMetaData file = store.Find(fileId);
            IList<string> identities = GetIdentities(login);
            if (file == null || !IsSentOrReceivedBy(identities, file))
            {
                failure = new BaseResponse(ResponseCodeEnum.FileNotFound, "The post office holds no file with the id " + fileId + " for the login " + login.Name + ".");
                return null;
            }

            return file;
        }

        private static IList<string> GetLicenses(PostOfficeLogin login)
        {
            return (login.Licenses ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToList();
        }

        /// <summary>The licences of the login and its name: the parties it speaks for.</summary>
        private static IList<string> GetIdentities(PostOfficeLogin login)
        {
            IList<string> identities = GetLicenses(login);
            if (!string.IsNullOrWhiteSpace(login.Name))
            {
                identities.Add(login.Name.Trim());
            }

            return identities;
        }

        /// <summary>True when the file's sender or receiver is one of the login's identities.</summary>
        private static bool IsSentOrReceivedBy(IList<string> identities, SearchFileMetaData file)
        {
            return Contains(identities, file.ReceiverId) || Contains(identities, file.SenderId);
        }

        private static bool Contains(IEnumerable<string> values, string value)
        {
            return !string.IsNullOrWhiteSpace(value) && values.Contains(value.Trim(), StringComparer.OrdinalIgnoreCase);
        }

        private static bool IsStatusSelected(DownloadStatusEnum status, bool isDownloaded)
        {
            switch (status)
            {
                case DownloadStatusEnum.NotDownloaded:
                    return !isDownloaded;
                case DownloadStatusEnum.Downloaded:
                    return isDownloaded;
                default:
                    return true;
            }
        }

        /// <summary>The exclusive end of a "to" bound: a date without time of day covers its whole day.</summary>
        private static DateTime EndOf(DateTime to)
        {
            if (to >= DateTime.MaxValue.Date)
            {
                return DateTime.MaxValue;
            }

            return to.TimeOfDay == TimeSpan.Zero ? to.Date.AddDays(1) : to.AddTicks(1);
        }

        private static T Fail<T>(ResponseCodeEnum code, string message) where T : BaseResponse, new()
        {
            return new T { ResponseCode = code, ErrorMessage = message };
        }
    }
}
