namespace VelriTia.BusinessLayer.PostUpload
{
    /// <summary>
    /// This class is the default implementation of the Post Upload Manager.
    /// </summary>
    class GMPostUploadDefaultManager : IPostUploadManager
    {
        /// <summary>
        /// This function reports that a transaction file was successfully created.
        /// </summary>
        /// <param name="batchNumber"></param>
        /// <param name="checkNumber"></param>
        /// <param name="batchPaymentAmount"></param>
        /// <param name="checkPaymentAmount"></param>
        /// <param name="claimCount"></param>
        /// <param name="files"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool ReportTransactionFileCreation(string batchNumber, int checkNumber, double batchPaymentAmount, double checkPaymentAmount, int claimCount, string[] files, out string errorMessage)
        {
            // Every call succeeds without side effects; the batch, check, amount, claim count and
            // file arguments are not read.
            errorMessage = null;
            // Callers that branch on a false result never take that branch with this manager, and
            // errorMessage is always null here.
            return true;  
        }

        /// <summary>
        /// This function reports that the transaction file was submitted.
        /// </summary>
        /// <param name="originalFileName"></param>
        /// <param name="newFileName"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool ReportTransactionFileSubmitted(string originalFileName, string newFileName, out string errorMessage)
        {
            // The file names are ignored; the report always succeeds and leaves errorMessage null.
            errorMessage = null;
            return true;
        }
    }
}
