// Stand-in for the post office web service entities: the upload and search settings a caller passes
// and the responses the (folder) post office answers with.
using System;
using System.Collections.Generic;
using System.Linq;
using Galvelin.Connect;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities
{
    public class UploadingSettings
    {
        public UploadingSettings(string fileName, byte[] content)
        {
            FileName = fileName;
            Content = content;
        }

        public string FileName { get; }

        public byte[] Content { get; }
    }

    /// <summary>
    /// The filters of a search. Each filter method returns the settings, so calls can be chained.
    /// </summary>
    public class SearchingSettings
    {
        public SearchingSettings(SendingDirectionEnum direction, DownloadStatusEnum downloadStatus)
        {
            Direction = direction;
            DownloadStatus = downloadStatus;
        }

        public SendingDirectionEnum Direction { get; }

        public DownloadStatusEnum DownloadStatus { get; }

        /// <summary>Licences of the caller's side (the receiver for Outbox, the sender for Inbox); empty means any.</summary>
        public IList<string> CallerLicenses { get; private set; } = new List<string>();

        /// <summary>Licences of the other side (the sender for Outbox, the receiver for Inbox); empty means any.</summary>
        public IList<string> EPartners { get; private set; } = new List<string>();

        /// <summary>Transaction types as flags; TransactionTypeEnum.NULL means any.</summary>
        public TransactionTypeEnum TransactionType { get; private set; } = TransactionTypeEnum.NULL;

        public string FileName { get; private set; }

        public DateTime? TransactionDateFrom { get; private set; }

        public DateTime? TransactionDateTo { get; private set; }

        /// <summary>Lower record count bound; applies only when above 0.</summary>
        public int MinRecordCount { get; private set; } = -1;

        /// <summary>Upper record count bound; applies only when above 0.</summary>
        public int MaxRecordCount { get; private set; } = -1;

        /// <summary>Null or blank entries are left out.</summary>
        public SearchingSettings WithLicenses(IList<string> callerLicenses, IList<string> ePartners)
        {
            CallerLicenses = Clean(callerLicenses);
            EPartners = Clean(ePartners);
            return this;
        }

        public SearchingSettings WithTransactionId(TransactionTypeEnum transactionType)
        {
            TransactionType = transactionType;
            return this;
        }

        /// <summary>A file matches when its name contains the text (case-insensitive); null or blank means any.</summary>
        public SearchingSettings SetFileNameFilter(string fileName)
        {
            FileName = string.IsNullOrWhiteSpace(fileName) ? null : fileName.Trim();
            return this;
        }

        /// <summary>Both bounds are inclusive; a bound without a time of day covers that whole day.</summary>
        public SearchingSettings AddDateCondition(DateTime? from, DateTime? to)
        {
            TransactionDateFrom = from;
            TransactionDateTo = to;
            return this;
        }

        public SearchingSettings AddRecordCountCondition(int min, int max)
        {
            MinRecordCount = min;
            MaxRecordCount = max;
            return this;
        }

        private static IList<string> Clean(IList<string> licenses)
        {
            return (licenses ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToList();
        }
    }

    /// <summary>
    /// What the post office knows about a stored file.
    /// </summary>
    public class SearchFileMetaData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string SenderId { get; set; }
        public string ReceiverId { get; set; }
        public DateTime TransactionDate { get; set; }
        public int RecordCount { get; set; }
        public TransactionTypeEnum TransactionType { get; set; }
        public DateTime UploadDate { get; set; }
        public string UploadedBy { get; set; }
        public bool IsDownloaded { get; set; }
    }

    public class UploadResponse : BaseResponse
    {
        /// <summary>The id of the stored file; null when nothing was stored.</summary>
        public string FileId { get; set; }

        /// <summary>The error report when records failed (zipped CSV, or XML for a DHA environment); otherwise null.</summary>
        public byte[] ErrorReport { get; set; }
    }

    public class DhaMembersUploadResponse : UploadResponse
    {
    }

    public class SearchResponse : BaseResponse
    {
        public IList<SearchFileMetaData> FoundedFiles { get; set; } = new List<SearchFileMetaData>();
    }

    public class DownloadedTransactionFile
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }
    }

    public class DownloadResponse : BaseResponse
    {
        /// <summary>Never null; its content is null when the file could not be given.</summary>
        public DownloadedTransactionFile File { get; set; } = new DownloadedTransactionFile();
    }

    public class AddDrgRequest
    {
        public string ClaimId { get; set; }
        public string DrgCode { get; set; }
    }

    public class AddDrgResponse : BaseResponse
    {
        public string ClaimId { get; set; }
        public string DrgCode { get; set; }
    }
}
