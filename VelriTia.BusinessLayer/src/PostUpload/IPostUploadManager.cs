/*
 * Declares two reporting hooks for a transaction file: one after it is created and one after it is
 * submitted.
 */
namespace VelriTia.BusinessLayer.PostUpload
{
    /// <summary>
    /// Contract of the Post Upload Manager.
    /// </summary>
    interface IPostUploadManager
    {
        /// <summary>
        /// The method returns success as a bool, and every implementation must assign errorMessage
        /// because it is an out parameter.
        /// </summary>
        bool ReportTransactionFileCreation(string batchNumber, int checkNumber, double batchPaymentAmount, double checkPaymentAmount, int claimCount, string[] files, out string errorMessage);
        bool ReportTransactionFileSubmitted(string originalFileName, string newFileName, out string errorMessage);
    }
}
