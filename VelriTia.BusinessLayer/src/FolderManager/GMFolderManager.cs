using Galvelin.Common.Services;
using System;
using System.IO;

namespace VelriTia.BusinessLayer.FolderManager
{
    /// <summary>
    /// This class is responsible for building the input folder
    /// and providing output folders.
    /// </summary>
    internal class GMFolderManager
    {
        /// <summary>
        /// Constant defining the maximum length for file name permitted by PostOffice.
        /// </summary>
        public const int MAX_FILE_NAME_LENGTH = 260;

        /// <summary>
        /// Constant defining the minimum length for file name permitted by PostOffice.
        /// </summary>
        public const int MIN_FILE_NAME_LENGTH = 13;
        /// <summary>
        /// Zero-padded ISO order, so folder names sort by date as text, e.g. 2024-03-07 before
        /// 2024-11-02.
        /// </summary>
        protected const string FOLDER_DATE_FORMAT = "yyyy-MM-dd";

        /// <summary>
        /// The constructor of the class.
        /// </summary>
        internal GMFolderManager()
        {
            // Logged once per instance, and the factory creates a new instance on every call.
            LoggingService.Log.Info("Default folder manager is created.");
        }

        /// <summary>
        /// Builds the input folder returns the resulting folder.
        /// </summary>
        /// <param name="strInputFolder"> The base input folder.</param>
        /// <param name="dtDownloadDate"> Download Date.</param>
        /// <param name="dtTransactionDate">Transaction Date</param>
        /// <param name="strParameter1"> Any data the manager can use to resolve the folder. </param>
        /// <param name="strParameter2">Any data the manager can use to resolve the folder.</param>
        ///<returns></returns>
        public virtual string BuildInputFolder(string strInputFolder, DateTime dtDownloadDate, DateTime dtTransactionDate, string strParameter1, string strParameter2)
        {
            // A null or empty base yields null rather than a relative path, so callers must check
            // for null before creating the folder.
            if (!ValidateFolder(strInputFolder))
            {
                return null;
            }

            // Only the date part is used; two downloads on the same day share one folder.
            string strDownloadDate = dtDownloadDate.ToString(FOLDER_DATE_FORMAT);
            string strTransactionDate = dtTransactionDate.ToString(FOLDER_DATE_FORMAT);
            // Example: base C:\In, download 2024-03-07, transaction 2024-03-01, parameter X gives
            // C:\In\Download Date 2024-03-07\Transaction Date 2024-03-01\X. The folder is not
            // created or length-checked here.
            strInputFolder = strInputFolder
                             + Path.DirectorySeparatorChar
                             + "Download Date " + strDownloadDate
                             + Path.DirectorySeparatorChar
                             + "Transaction Date " + strTransactionDate
                             + Path.DirectorySeparatorChar
                             + strParameter1;

            return strInputFolder;
        }

        /// <summary>
        /// Validate the folder name is not empty.
        /// </summary>
        /// <param name="strInputFolder"> Folder to be validated.</param>
        /// <returns></returns>
        protected bool ValidateFolder(string strInputFolder)
        {
            // Whitespace-only names pass this check.
            if (String.IsNullOrEmpty(strInputFolder)) return false;

            return true;
        }

    }
}
