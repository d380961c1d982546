// Stand-in for the post office transaction splitter: it sends a copy of the transaction to the post
// office in the validate state, reads the error report, and returns the records that failed and the
// records that passed as two transactions with the original header.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galvelin.Common.Primitives;
using Galvelin.Connect;
using Galvelin.Connect.Services;
using Galvelin.Connect.Transactions;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.PostOffices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Services;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.Splitters
{
    // The responses carry the Core response codes (the Soap namespace has a copy of them).
    using ResponseCodeEnum = Galvelin.Connectivity.Core.Connectors.WebServices.Entities.ResponseCodeEnum;

    /// <summary>
    /// The result of a split, with the post office's answer to the validation.
    /// </summary>
    public class SplitTransactionResponse : BaseResponse
    {
        /// <summary>The records that failed; null when none failed or the transaction could not be checked.</summary>
        public PostOfficeTransaction FailedTransaction { get; set; }

        /// <summary>The records that passed; null when none passed or the transaction could not be checked.</summary>
        public PostOfficeTransaction ValidTransaction { get; set; }
    }

    public class TransactionSplitter
    {
        public const string FAILED_FILE_NAME_SUFFIX = "_Failed";

        private readonly IPostOfficeConnector _postOfficeConnector;
        private readonly XmlEnvironmentFactory _xmlEnvironmentFactory;

        public TransactionSplitter(IPostOfficeConnector postOfficeConnector, XmlEnvironmentFactory xmlEnvironmentFactory)
        {
            _postOfficeConnector = postOfficeConnector;
            _xmlEnvironmentFactory = xmlEnvironmentFactory ?? new XmlEnvironmentFactory();
        }

        /// <summary>
        /// Both sides keep the original header (sender, receiver, date, disposition flag) with the record
        /// count of their records. The valid side keeps the file names; the failed side's names end with
        /// "_Failed". When the post office refuses the file without a report, both sides are null.
        /// </summary>
        public SplitTransactionResponse SplitTransaction(PostOfficeLogin login, PostOfficeTransaction transaction)
        {
            if (transaction == null)
            {
                return new SplitTransactionResponse { ResponseCode = ResponseCodeEnum.InvalidParameters, ErrorMessage = "No transaction is given." };
            }

            PostOfficeTransaction validationCopy = Copy(transaction);
            validationCopy.DispositionFlag = DispositionFlagEnum.ValidateState;
            string fileName = Path.ChangeExtension(string.IsNullOrWhiteSpace(transaction.TransactionOriginalFileName) ? transaction.TransactionFileName ?? "transaction" : transaction.TransactionOriginalFileName, ".xml");
            UploadResponse response = _postOfficeConnector.UploadTransaction(login, new UploadingSettings(fileName, validationCopy.ToXmlContent()));

            var result = new SplitTransactionResponse { ResponseCode = response.ResponseCode, ErrorMessage = response.ErrorMessage };
            if (response.IsSuccess)
            {
                result.ValidTransaction = Select(transaction, number => true, false);
                return result;
            }

            if (response.ErrorReport == null || response.ErrorReport.Length == 0)
            {
                return result;
            }

            ISet<int> failedNumbers = ErrorReport.GetFailedRecordNumbers(response.ErrorReport);
            if (failedNumbers.Count == 0)
            {
                // A report that names no record fails the whole transaction.
                result.FailedTransaction = Select(transaction, number => true, true);
                return result;
            }

            result.FailedTransaction = Select(transaction, failedNumbers.Contains, true);
            result.ValidTransaction = Select(transaction, number => !failedNumbers.Contains(number), false);
            return result;
        }

        /// <summary>A copy holding the records whose 1-based number is selected; null when none is.</summary>
        internal PostOfficeTransaction Select(PostOfficeTransaction transaction, System.Func<int, bool> isSelected, bool isFailedSide)
        {
            PostOfficeTransaction copy = Copy(transaction);
            List<TransactionRootObject> records = copy.Records.ToList();
            for (int i = 0; i < records.Count; i++)
            {
                if (!isSelected(i + 1))
                {
                    copy.RemoveRecord(records[i]);
                }
            }

            int count = copy.Records.Count();
            if (count == 0)
            {
                return null;
            }

            copy.HeaderRecordCount = new Sourceable<string, int?>(null, count);
            if (isFailedSide)
            {
                copy.TransactionFileName = AddSuffix(transaction.TransactionFileName);
                copy.TransactionOriginalFileName = AddSuffix(transaction.TransactionOriginalFileName);
            }

            return copy;
        }

        /// <summary>A separate transaction of the same family, read back from the transaction's XML.</summary>
        internal PostOfficeTransaction Copy(PostOfficeTransaction transaction)
        {
            byte[] content = transaction.ToXmlContent();
            PostOfficeTransaction copy = _xmlEnvironmentFactory.GetRepositoryFactory(transaction).GetTransaction(content, transaction.TransactionFileName);
            copy.TransactionFileName = transaction.TransactionFileName;
            copy.TransactionOriginalFileName = transaction.TransactionOriginalFileName;
            copy.TransactionFileContent = content;
            return copy;
        }

        private static string AddSuffix(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            return Path.GetFileNameWithoutExtension(fileName) + FAILED_FILE_NAME_SUFFIX + Path.GetExtension(fileName);
        }
    }
}
