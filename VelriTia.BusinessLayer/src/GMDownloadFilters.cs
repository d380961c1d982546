using Galvelin.Connect;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Represents a filters for download files operation.
    /// </summary>
    public class GMDownloadFilters
    {
        public SendingDirectionEnum Direction { get; }
        public string CallerLicense { get; }
        public string EPartner { get; }
        public TransactionTypeEnum TransactionType { get; }
        public DownloadStatusEnum TransactionStatus { get; }
        public string TransactionFileName { get; }
        public System.DateTime TransactionFromDate { get; }
        public System.DateTime TransactionToDate { get; }
        public int MinRecordCount { get; }
        public int MaxRecordCount { get; }

        /// <summary>
        /// Initializes an instance of a download filters class.
        /// </summary>
        /// <param name="direction">A current direction for filters.</param>
        /// <param name="callerLicense">A caller license for filters.</param>
        /// <param name="ePartner">A receiver ID for filters.</param>
        /// <param name="isClaimSubmissionSelected">A value which indicates whether claim submission transaction type will be used in the filters.</param>
        /// <param name="isRemittanceAdviceSelected">A value which indicates whether remittance advice transaction type will be used in the filters.</param>
        /// <param name="isPersonRegisterSelected">A value which indicates whether person register transaction type will be used in the filters.</param>
        /// <param name="isPriorRequestSelected">A value which indicates whether prior request transaction type will be used in the filters.</param>
        /// <param name="isPriorAuthorizationSelected">A value which indicates whether prior authorization transaction type will be used in the filters.</param>
        /// <param name="isPrescription">A value which indicates whether prescription transaction type will be used in the filters.</param>
        /// <param name="transactionStatus">A status for filters.</param>
        /// <param name="transactionFileName">A file name for filters.</param>
        /// <param name="transactionFromDate">A date from for filters.</param>
        /// <param name="transactionToDate">A date to for filters.</param>
        /// <param name="minRecordCount">A minimum record count for filters.</param>
        /// <param name="maxRecordCount">A maximum record count for filters.</param>
        public GMDownloadFilters(SendingDirectionEnum direction, string callerLicense, string ePartner,
            bool isClaimSubmissionSelected, bool isRemittanceAdviceSelected, bool isPersonRegisterSelected, bool isPriorRequestSelected, bool isPriorAuthorizationSelected, bool isPrescription,
            DownloadStatusEnum transactionStatus, string transactionFileName, System.DateTime transactionFromDate, System.DateTime transactionToDate, int minRecordCount, int maxRecordCount)
        {
            // A null or empty license becomes null, and any other value is trimmed, so whitespace
            // around it never reaches the filter.
            CallerLicense = string.IsNullOrEmpty(callerLicense) ? null : callerLicense.Trim();
            EPartner = string.IsNullOrEmpty(ePartner) ? null : ePartner.Trim();
            TransactionFileName = string.IsNullOrEmpty(transactionFileName) ? null : transactionFileName.Trim();
            // Counts below -1 are clamped to -1, so -1 is the lowest value either limit can hold.
            MinRecordCount = minRecordCount < -1 ? -1 : minRecordCount;
            MaxRecordCount = maxRecordCount < -1 ? -1 : maxRecordCount;
            TransactionFromDate = transactionFromDate;
            TransactionToDate = transactionToDate;
            Direction = direction;
            TransactionStatus = transactionStatus;

            // When no type is selected, the filter carries TransactionTypeEnum.NULL and the
            // combining steps are skipped.
            if (!isClaimSubmissionSelected &&
                !isRemittanceAdviceSelected &&
                !isPersonRegisterSelected &&
                !isPriorRequestSelected &&
                !isPriorAuthorizationSelected &&
                !isPrescription)
            {
                TransactionType = TransactionTypeEnum.NULL;
                return;
            }

            // The selected types are ORed together as flags. For example, choosing claim
            // submission and remittance advice sets both bits in one value.
            TransactionType = TransactionTypeEnum.NULL;
            if(isClaimSubmissionSelected)
            {
                TransactionType = TransactionType | TransactionTypeEnum.ClaimSubmission;
            }
            if(isRemittanceAdviceSelected)
            {
                TransactionType = TransactionType | TransactionTypeEnum.RemittanceAdvice;
            }
            if(isPersonRegisterSelected)
            {
                TransactionType = TransactionType | TransactionTypeEnum.PersonRegister;
            }
            if (isPriorRequestSelected)
            {
                TransactionType = TransactionType | TransactionTypeEnum.PriorRequest;
            }
            if (isPriorAuthorizationSelected)
            {
                TransactionType = TransactionType | TransactionTypeEnum.PriorAuthorization;
            }
            if (isPrescription)
            {
                TransactionType = TransactionType | TransactionTypeEnum.Prescription;
            }
        }
    }
}
