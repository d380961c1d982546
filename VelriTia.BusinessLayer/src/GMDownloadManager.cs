/*
 * Finds new transaction files on the Post Office web service for one or more logins and builds a
 * collection of them, keyed by file id. It then downloads each file into a temporary folder,
 * parses and validates it, moves it into its final folder and reports it as downloaded back to the
 * service. GetFileNamesToDownload must fill the shared file collection before DownloadEClaims or
 * DownloadFile can do any work. SetBackgroundWorker, called beforehand, enables cancellation
 * checks and progress reports. LastError and the per-file Status and ErrorDescription carry
 * failure details. If reporting a file as downloaded fails, the local copies are deleted so that
 * the file is offered again by a later search.
 */
using Galvelin.Common.Extensions;
using Galvelin.Common.Licensing.Services.Contracts;
using Galvelin.Common.Services;
using Galvelin.Common.Services.IO;
using Galvelin.Common.Templates;
using Galvelin.Connect;
using Galvelin.Connect.Aladdin.Services.Xml.Repositories;
using Galvelin.Connect.Messenger;
using Galvelin.Connect.Services;
using Galvelin.Connect.Services.Common;
using Galvelin.Connect.Services.Common.Contracts;
using Galvelin.Connect.Services.Dha.Repositories;
using Galvelin.Connect.Services.Repositories.Xml;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Entities;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;
using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.FolderManager;
using VelriTia.BusinessLayer.Services;
using VelriTia.BusinessLayer.Services.Contracts;
using Humanizer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Download framework class.
    /// </summary>
    public class GMDownloadManager : GMManager
    {
        /// <summary>
        /// Search pattern used by CleanTempFiles. It applies only to the top level of the system
        /// temp folder, not to its subfolders.
        /// </summary>
        private const string TEMP_FILE_EXTENSION_WITH_STAR = "*.tmp";

        /// <summary>
        /// Assigned to LastError whenever a cancellation request is noticed, in both the search
        /// loop and the download loop. Callers can compare against it to tell a cancellation apart
        /// from an error.
        /// </summary>
        public const string FILE_DOWNLOAD_CANCELLED_BY_USER_MESSAGE = "The file downloading is cancelled by user.";

        /// <summary>
        /// Lower date bound sent for a login whose Post Office type passes IsDhaEnvironment when
        /// the filters set neither a from date nor a to date.
        /// </summary>
        private readonly DateTime _dhpoMinDateTime = new DateTime(2000, 1, 1);

        /// <summary>
        /// Stays null until SetBackgroundWorker is called. While it is null, no cancellation checks
        /// and no progress reports take place.
        /// </summary>
        private BackgroundWorker m_worker;

        /// <summary>
        /// Adjusts FullFileName in DownloadFileOnly before the temp file name is derived from it.
        /// </summary>
        private readonly GMFileNameManager m_fileNameManager = new GMFileNameManager();

        /// <summary>
        /// State shared by the search phase, which fills the collection, and the download phase,
        /// which reads it. Every search replaces it with a new instance, including a search that
        /// finds nothing or is cancelled.
        /// </summary>
        private FileCollection _fileCollection;

        public int CurrentDownloadingFileIndex { get; private set; }

        /// <summary>
        /// Becomes true once any DownloadFileOnly call in the batch returns a status other than
        /// SUCCESS. Failures during the later marking step in PostProcessing do not set it.
        /// </summary>
        public bool IsAnyDownloadFailed { get; private set; }

        /// <summary>
        /// Some paths assign this text and others append to it with +=. Initialize and
        /// DownloadAllFiles reset it to empty, but GetFileNamesToDownload does not, so after a
        /// search it can hold text from earlier calls.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Returns the live dictionary of whichever collection is current. Because each search
        /// swaps the collection, a reference taken before a search will not show that search's
        /// results.
        /// </summary>
        public IDictionary<string, GMFile> Files
        {
            get
            {
                return _fileCollection.Files;
            }
        }

        /// <summary>
        /// Reset to 0 at the start of every search. It then grows by each login's count after
        /// removing ids already claimed by earlier logins. It is counted before AddFile's duplicate
        /// check.
        /// </summary>
        public int TotalFoundFiles { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GMDownloadManager(ILicenseManager licenseManager)
            : base(licenseManager)
        {
            // The collection is created here so that Files and DownloadEClaims work before any
            // search has run. A failure is logged and rethrown.
            try
            {
                _fileCollection = new FileCollection();
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Only the worker is kept. Both long-running loops poll its CancellationPending, and the
        /// download loop calls its ReportProgress, so it must be set before those loops start.
        /// </summary>
        public void SetBackgroundWorker(BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                m_worker = worker;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Downloads files from Post Office, and saves into directory.
        /// </summary>
        public GMessengerStatus DownloadEClaims(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            // Entry point for a batch download. With an empty collection it returns
            // ERROR_FILE_NOT_FOUND before touching any state. An exception rethrown by
            // DownloadAllFiles is turned here into ERROR_UNEXPECTED_ERROR, with the message placed
            // in LastError.
            try
            {
                if (!_fileCollection.HasFiles())
                {
                    LastError = "The list of files to download is empty.";
                    return GMessengerStatus.ERROR_FILE_NOT_FOUND;
                }

                // Resets the index, the failure flag and LastError, so that results from a
                // previous batch do not leak into this one.
                Initialize();
                return DownloadAllFiles(postOfficeEnvironmentType);
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = ex.Message + " Source: " + ex.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Initializes member variables.
        /// </summary>
        private void Initialize()
        {
            try
            {
                CurrentDownloadingFileIndex = 0;
                IsAnyDownloadFailed = false;
                LastError = string.Empty;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Obtains file names from Post Office, which are not downloaded yet and filter criteria are applied.
        /// </summary>
        public GMessengerStatus GetFileNamesToDownload(string strInboxFolder, GMDownloadFilters filters, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string postOfficeLogin, CancellationTokenSource cancellationTokenSource = null)
        {
            try
            {
                // Reset before validation, so an early return reports zero found files.
                TotalFoundFiles = 0;

                // A null, empty or missing inbox folder stops the search before any web call is
                // made.
                if (string.IsNullOrEmpty(strInboxFolder) || !Directory.Exists(strInboxFolder))
                {
                    LastError = "Folder where to save downloaded files does not exist.";
                    return GMessengerStatus.ERROR_DOWNLOAD_FOLDER_DOES_NOT_EXIST;
                }

                //  Validation of transaction date input parameters
                if (filters != null && filters.TransactionFromDate != DateTime.MinValue && filters.TransactionToDate != DateTime.MinValue)
                {
                    // Dates equal to DateTime.MinValue count as unset, so this check runs only
                    // when both bounds are given.
                    if (filters.TransactionFromDate > filters.TransactionToDate)
                    {
                        LastError = "Transaction date from '" + filters.TransactionFromDate.ToFormattedString("dd/MM/yyyy") + "' may not be greater than date to '" + filters.TransactionToDate.ToFormattedString("dd/MM/yyyy") + "'.";
                        return GMessengerStatus.ERROR_INVALID_INPUT_PARAMETER;
                    }

                    // ts.Days counts whole days only. For example, a range of 100 days and 23
                    // hours gives 100 and passes, while 101 days is rejected. The limit applies
                    // only to environments that pass IsHaadEnvironment; other environments accept
                    // any ordered range.
                    TimeSpan ts = filters.TransactionToDate.Subtract(filters.TransactionFromDate);
                    if (ts.Days > 100 && PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType))
                    {
                        LastError = "Difference between transaction date from '" + filters.TransactionFromDate.ToFormattedString("dd/MM/yyyy") + "' and date to '" + filters.TransactionToDate.ToFormattedString("dd/MM/yyyy") + "' may not be longer than 100 days. " + string.Format("Difference between selected days is {0}.", ts.Days);
                        return GMessengerStatus.ERROR_INVALID_INPUT_PARAMETER;
                    }
                }

                // Stays null until the first login that returns files, and stays null if no login
                // finds any. The IsNullOrEmpty check further down handles that case.
                IList<SearchFileMetaData> allFoundFiles = null;

                //  From all find transaction identities have to be excluded which are already present in previously determined file names
                Dictionary<string, PostOfficeLogin> fileNamesTransactionIdTrackingDictionary = new();

                // Logins are searched in the order returned here. When several logins see the same
                // file id, the earliest one keeps it, and that login is later used to download the
                // file.
                IList<PostOfficeLogin> logins = GlobalSettings.GetLogins(postOfficeEnvironmentType, postOfficeLogin);
                LoggingService.Log.Info("Getting list of files started...");

                foreach (var login in logins)
                {
                    LoggingService.Log.InfoFormat("Getting list of files for login {0}.", login.Name);

                    // The service is created from the first login only if none exists yet. The
                    // same instance is then passed for every login, and each search call receives
                    // its own login.
                    if (PostOfficeService == null)
                    {
                        InitializePostOfficeService(login);
                    }

                    IList<SearchFileMetaData> loginFoundFiles;
                    // A failure for any login ends the whole search. Files found by earlier logins
                    // are discarded, and the file collection is not replaced.
                    GMessengerStatus reply = GetFileNamesToDownloadForLogin(PostOfficeService, login, filters, out loginFoundFiles, cancellationTokenSource);
                    if (reply != GMessengerStatus.SUCCESS)
                    {
                        return reply;
                    }

                    // A null list from a skipped login and an empty list are both treated as no
                    // files.
                    if (loginFoundFiles.IsNullOrEmpty())
                    {
                        LoggingService.Log.InfoFormat("No files are found for login {0}.", login.Name);

                        continue;
                    }

                    LoggingService.Log.InfoFormat("{0} files are found for login {1}.", loginFoundFiles.Count, login.Name);

                    // Each id already assigned to an earlier login is removed from this login's
                    // list. One removal per id is enough because the list was grouped by id. For
                    // example, if login A finds ids 1 and 2 and login B finds 2 and 3, B keeps
                    // only 3 and id 2 stays with A.
                    List<string> fileNamesTransactionId = fileNamesTransactionIdTrackingDictionary.Keys.ToList();
                    foreach (string transactionFileId in fileNamesTransactionId)
                    {
                        SearchFileMetaData fileMetaData = loginFoundFiles.FirstOrDefault(x => x.Id == transactionFileId);
                        if (fileMetaData != null)
                        {
                            loginFoundFiles.Remove(fileMetaData);
                        }
                    }

                    foreach (SearchFileMetaData fileMetaData in loginFoundFiles)
                    {
                        // Add throws on a duplicate key, so this relies on loginFoundFiles holding
                        // unique Ids (grouped in GetFileNamesToDownloadForLogin) and on the
                        // removal just above having taken out every Id claimed by an earlier
                        // login.
                        fileNamesTransactionIdTrackingDictionary.Add(fileMetaData.Id, login);
                    }

                    // Counts only the ids newly claimed by this login.
                    TotalFoundFiles += loginFoundFiles.Count;

                    // ToList makes a new List. The first login's list becomes allFoundFiles, and
                    // the items of later logins are appended to that separate, growable instance.
                    loginFoundFiles = loginFoundFiles.ToList();

                    if (allFoundFiles == null)
                    {
                        allFoundFiles = loginFoundFiles;
                    }
                    else
                    {
                        foreach (var item in loginFoundFiles)
                        {
                            allFoundFiles.Add(item);
                        }
                    }
                }

                LoggingService.Log.Info("Getting list of files ended.");

                // Replacing the collection before the empty check means a search that finds
                // nothing leaves no stale files for DownloadEClaims to process.
                _fileCollection = new FileCollection();

                if (allFoundFiles.IsNullOrEmpty())
                {
                    return GMessengerStatus.SUCCESS;
                }

                // Folder creation is left to the custom folder manager. If the factory returns
                // nothing, the search fails with the collection already emptied.
                GMFolderManager folderManager = GMFolderManagerFactory.GetCustomFolderManager();

                if (folderManager == null)
                {
                    LastError = "Folder manager cannot be created.";
                    return GMessengerStatus.ERROR_CANNOT_CREATE_FOLDER_MANAGER;
                }

                _fileCollection = new FileCollection();

                foreach (SearchFileMetaData foundFileMetaData in allFoundFiles)
                {
                    //  Check if 'Cancel' button has been pressed and
                    //  clean up objects if any defined.
                    if (m_worker != null && m_worker.CancellationPending)
                    {
                        // The partly built collection is dropped, so a cancelled search leaves
                        // nothing to download.
                        _fileCollection = new FileCollection();
                        LastError = FILE_DOWNLOAD_CANCELLED_BY_USER_MESSAGE;
                        return GMessengerStatus.CANCELLED_BY_USER;
                    }

                    string fileShortName = foundFileMetaData.Name;
                    //  Take the file name part only
                    if (!string.IsNullOrWhiteSpace(fileShortName)) fileShortName = Path.GetFileName(fileShortName);

                    // The layout of the target folder is decided by the folder manager. It
                    // receives the inbox root, the current time, the file's transaction date, the
                    // sender id and the name without its extension.
                    string strDownloadFolder = folderManager.BuildInputFolder(strInboxFolder,
                        DateTime.Now,
                        foundFileMetaData.TransactionDate,
                        foundFileMetaData.SenderId,
                        Path.GetFileNameWithoutExtension(fileShortName));

                    // An empty folder name stops the whole search at this file. Files added before
                    // it remain in the collection.
                    if (string.IsNullOrEmpty(strDownloadFolder))
                    {
                        LastError = "Folder where to save downloaded files is empty.";
                        if (!string.IsNullOrEmpty(strDownloadFolder))
                        {
                            LastError += " Folder name: " + strDownloadFolder;
                        }
                        return GMessengerStatus.ERROR_DOWNLOAD_FOLDER_DOES_NOT_EXIST;
                    }

                    // Check file name length. If it exceeds 260 symbols add '~' short file name suffix
                    string fileFullName = Path.Combine(strDownloadFolder, fileShortName);
                    // Worked example: for "ClaimSubmission.xml", the first six characters of the
                    // stem plus "~" plus the extension give "ClaimS~.xml". A stem shorter than six
                    // characters is kept whole and only gains the "~".
                    if (fileFullName.Length > GMFile.MAX_FILE_NAME_LENGTH)
                    {
                        int lengthOfName = Math.Min(Path.GetFileNameWithoutExtension(fileShortName).Length, 6);

                        fileShortName = Path.GetFileNameWithoutExtension(fileShortName).Substring(0, lengthOfName) + "~" + Path.GetExtension(fileShortName);
                        fileFullName = Path.Combine(strDownloadFolder, fileShortName);
                    }

                    // Each file starts with the New disposition flag and an empty string argument.
                    // The tracking dictionary supplies the login that claimed the id; the lookup
                    // always finds an entry because every id in allFoundFiles was added there.
                    // IsDownloaded is copied from the search metadata.
                    GMFile file = new GMFile(foundFileMetaData.Id,
                        foundFileMetaData.SenderId,
                        foundFileMetaData.ReceiverId,
                        foundFileMetaData.TransactionDate,
                        foundFileMetaData.RecordCount,
                        DispositionFlagEnum.New.ToDispositionFlagAsString(),
                        fileFullName,
                        string.Empty,
                        fileNamesTransactionIdTrackingDictionary[foundFileMetaData.Id])
                    {
                        IsDownloaded = foundFileMetaData.IsDownloaded
                    };

                    ValidationManager validationManager = new(LicenseManager);
                    validationManager.ValidateSearch(file, postOfficeEnvironmentType);

                    // A failure from AddFile stops the search at this file, leaving the files
                    // added so far in the collection, unsorted.
                    GMessengerStatus status = AddFile(file);
                    if (status != GMessengerStatus.SUCCESS)
                    {
                        return status;
                    }
                }

                // Sorting is done once, after every file has been added.
                _fileCollection.SortFilesAsc();

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                // Any exception during the search becomes ERROR_UNEXPECTED_ERROR, with the server
                // name included in LastError.
                LastError = "Unexpected error occurred while calling " + PostOfficeEnvironment.ServerName + " web services: " + ex.Message + " Source: " + ex.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Runs one search for one login and blocks until the asynchronous call finishes. It
        /// returns the matches through result, with at most one entry per file id. result stays
        /// null when the login is skipped by the license check or when the call fails; the caller
        /// treats a null result as no files.
        /// </summary>
        private GMessengerStatus GetFileNamesToDownloadForLogin(IPostOfficeConnectorWrapper postOfficeConnector, PostOfficeLogin login, GMDownloadFilters filters, out IList<SearchFileMetaData> result, CancellationTokenSource cancellationTokenSource = null)
        {
            result = null;

            try
            {
                Task<SearchResponse> task;

                // Without filters, the default search asks for Outbox transactions that are
                // NotDownloaded, with no date, license, name or record-count conditions.
                if (filters == null)
                {
                    task = postOfficeConnector.SearchTransactionsAsync(
                        login,
                        new SearchingSettings(
                            SendingDirectionEnum.Outbox,
                            DownloadStatusEnum.NotDownloaded
                            ),
                        cancellationTokenSource
                    );
                }
                else
                {
                    // A login is skipped, with SUCCESS and a null result, only when a caller
                    // license is given and the login has a non-empty license list that does not
                    // contain it. A login with no licenses listed is always searched.
                    if (!string.IsNullOrEmpty(filters.CallerLicense) && !login.Licenses.IsNullOrEmpty() && !login.Licenses.Contains(filters.CallerLicense))
                    {
                        return GMessengerStatus.SUCCESS;
                    }

                    DateTime dateFrom = filters.TransactionFromDate;
                    // Only logins whose type passes IsDhaEnvironment get a default from date. For
                    // example, a to date with no from date gives a from date 100 days earlier;
                    // with neither date set, _dhpoMinDateTime is used and the to date stays open.
                    if (PostOfficeEnvironment.IsDhaEnvironment(login.PostOfficeType) && filters.TransactionFromDate == DateTime.MinValue)
                    {
                        if (filters.TransactionToDate == DateTime.MinValue)
                        {
                            dateFrom = _dhpoMinDateTime;
                        }
                        else
                        {
                            //  100 is a maximum day range accepted by DHPO web service
                            dateFrom = filters.TransactionToDate.AddDays(-100);
                        }
                    }

                    // Dates still equal to DateTime.MinValue are sent as null, meaning no bound on
                    // that side. The caller license and the e-partner are each wrapped in a
                    // one-item list.
                    task = postOfficeConnector.SearchTransactionsAsync(
                        login,
                        new SearchingSettings(
                            filters.Direction,
                            filters.TransactionStatus
                            )
                            .WithLicenses(new List<string> { filters.CallerLicense }, new List<string> { filters.EPartner })
                            .WithTransactionId(filters.TransactionType)
                            .SetFileNameFilter(filters.TransactionFileName)
                            .AddDateCondition(dateFrom == DateTime.MinValue? null: dateFrom, filters.TransactionToDate == DateTime.MinValue ? null : filters.TransactionToDate)
                            .AddRecordCountCondition(filters.MinRecordCount, filters.MaxRecordCount),
                        cancellationTokenSource
                    );
                }

                // Waiting on the task blocks this thread. An exception inside the task surfaces as
                // an AggregateException, which the catch below turns into ERROR_UNEXPECTED_ERROR.
                task.Wait();
                SearchResponse searchResponse = task.Result;

                // The response code and message are logged before the result is judged, so failed
                // searches also leave a log entry.
                LogWebServiceReturnStatus(
                    "SearchTransaction",
                    (int)searchResponse.ResponseCode,
                    searchResponse.ErrorMessage
                );

                // The service's message is appended even when the call succeeds, so LastError can
                // be non-empty after a successful search.
                if (!string.IsNullOrEmpty(searchResponse.ErrorMessage))
                {
                    LastError += searchResponse.ErrorMessage;
                }

                // On failure a generic text is appended when the service gave none. The login name
                // is added only for ExceptionInProcessingRequest.
                if (!searchResponse.IsSuccess)
                {
                    if (string.IsNullOrEmpty(searchResponse.ErrorMessage))
                    {
                        LastError += "Web service to get a list of new transactions has returned error without description.";
                    }

                    if (searchResponse.ResponseCode == ResponseCodeEnum.ExceptionInProcessingRequest)
                    {
                        LastError += " Provided login to " + PostOfficeEnvironment.ServerName + ": " + login.Name;
                    }

                    LoggingService.Log.Error(LastError);
                    return GMessengerStatus.ERROR_CANNOT_GET_LIST_OF_NEW_TRANSACTIONS;
                }

                IList<SearchFileMetaData> filteredFoundFiles = searchResponse.FoundedFiles;
                // GroupBy keeps the first entry for each Id, in the order returned by the service,
                // so duplicates inside one response collapse to one. A null FoundedFiles gives a
                // null result.
                IList<SearchFileMetaData> returnFoundFiles = filteredFoundFiles?.GroupBy(x => x.Id).Select(x => x.First()).ToList();
                result = returnFoundFiles;

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred while calling " + PostOfficeEnvironment.ServerName + " web services: " + ex.Message + " Source: " + ex.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Downloads all files which marked as 'To Download'.
        /// </summary>
        private GMessengerStatus DownloadAllFiles(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            try
            {
                if (!_fileCollection.HasFiles())
                {
                    LastError = "Cannot find any file to download.";
                    return GMessengerStatus.ERROR_FILE_NOT_FOUND;
                }

                LastError = string.Empty;

                GMessengerStatus status = GMessengerStatus.SUCCESS;

                //  Clean temp files to release disk space
                //  delete temp files created more than 60 days ago
                CleanTempFiles();
                // This stopwatch times only the download loop. Marking is timed separately in
                // PostProcessing.
                Stopwatch stopWatchDownload = new Stopwatch();
                stopWatchDownload.Start();
                int counter = 0;

                foreach (string strId in _fileCollection.Files.Keys)
                {
                    // The counter increases for every key, including files that are not
                    // downloaded. For example, the third of four files gives index 3 and progress
                    // (3 / 4) * 100 = 75.
                    CurrentDownloadingFileIndex = ++counter;

                    //  Check if 'Cancel' button has been pressed.
                    if (m_worker != null && m_worker.CancellationPending)
                    {
                        // A cancellation returns at once without PostProcessing. Files already
                        // downloaded to temp are then neither moved nor reported as downloaded.
                        LastError = FILE_DOWNLOAD_CANCELLED_BY_USER_MESSAGE;
                        return GMessengerStatus.CANCELLED_BY_USER;
                    }

                    GMFile file = _fileCollection.Files[strId];
                    if (file.ToDownload)
                    {
                        // status is overwritten for each file, so the method returns the result of
                        // the last file attempted. IsAnyDownloadFailed is what records an earlier
                        // failure.
                        status = DownloadFileOnly(file, postOfficeEnvironmentType);
                        if (!IsAnyDownloadFailed && status != GMessengerStatus.SUCCESS)
                        {
                            IsAnyDownloadFailed = true;
                        }

                        if (m_worker != null)
                        {
                            // Progress is reported only for files actually attempted. The cast to
                            // double keeps the division from truncating to zero before it is
                            // multiplied by 100.
                            int progress = (int)(((double)counter / _fileCollection.FilesCount) * 100.0);
                            if (progress > 100)
                            {
                                progress = 100;
                            }

                            m_worker.ReportProgress(progress);
                        }
                    }
                }

                stopWatchDownload.Stop();
                TimeSpan ts = stopWatchDownload.Elapsed;
                LoggingService.Log.DebugFormat(
                    "DIAGNOSTICS. Total download time: {0:00}:{1:00}:{2:00}.{3:000}",
                    ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);

                // Runs after the loop, outside the download stopwatch. Failures while marking are
                // recorded on each file and do not change the returned status.
                PostProcessing();
                return status;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Downloads one file.
        /// </summary>
        public GMessengerStatus DownloadFile(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            try
            {
                if (!file.ToDownload)
                {
                    return GMessengerStatus.SUCCESS;
                }

                GMessengerStatus status = DownloadFileOnly(file, postOfficeEnvironmentType);
                if (status != GMessengerStatus.SUCCESS)
                {
                    return status;
                }
                status = MarkFileAsDownloaded(file);
                if (status != GMessengerStatus.SUCCESS)
                {
                    return status;
                }

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Downloads file from Post Office and doesn't mark it as downloaded.
        /// </summary>
        public GMessengerStatus DownloadFileOnly(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            // Fetches the file's content and writes it to a temp file, sets Status, tries to parse
            // the content into PostOfficeTransaction and then validates the file. Moving the file
            // and reporting it as downloaded are left to MarkFileAsDownloaded.
            try
            {
                if (file == null || !file.ToDownload)
                {
                    return GMessengerStatus.SUCCESS;
                }

                // Each file must carry the login it was found with, because both the download call
                // and the later SetTransactionDownloaded call are made with that login.
                if (!file.HasPostOfficeCredential())
                {
                    LastError = "File is not assocaited to any login to " + PostOfficeEnvironment.ServerName + ". File download is cancelled.";
                    return GMessengerStatus.ERROR_POST_OFFICE_LOGIN_UNAVAILABLE;
                }

                // The corrected name must be set before the temp file name is built from it below.
                file.FullFileName = m_fileNameManager.GetCorrectFileName(file.FullFileName);

                // The service is initialized again with this file's own login, since files in one
                // batch can belong to different logins.
                InitializePostOfficeService(file.Login);
                LoggingService.Log.InfoFormat("Calling DownloadTransactionFile() file id {0}.", file.Id);

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The reply code is stored on the file so that callers can inspect it after a
                // failure.
                DownloadResponse rsp = PostOfficeService.DownloadTransaction(file.Login, file.Id);
                file.WebServiceReplyCode = (int)rsp.ResponseCode;
                sw.Stop();

                TimeSpan ts = sw.Elapsed;
                LoggingService.Log.DebugFormat(
                    "DIAGNOSTICS. Download time for file id {0}: {1:00}:{2:00}:{3:00}.{4:000}",
                    file.Id, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);

                // A zero code with a message is logged and stored on the file. On its own it does
                // not count as a failure.
                if (file.WebServiceReplyCode == 0 && !string.IsNullOrEmpty(rsp.ErrorMessage))
                {
                    LastError = PostOfficeEnvironment.ServerName + " web service DownloadTransactionFile() returned this message: " + rsp.ErrorMessage;
                    LoggingService.Log.Info(LastError);
                    file.ErrorDescription = LastError;
                }

                // A non-zero code or empty content marks the file fsFailed and stops here, before
                // anything is written to disk.
                if (file.WebServiceReplyCode != 0 || rsp.File.Content == null || rsp.File.Content.Length == 0)
                {
                    LastError = string.Format("{0} web service DownloadTransactionFile() returned error. {1} file id: {2}. {3} error code {4}. {5} error description: {6}",
                        PostOfficeEnvironment.ServerName,
                        PostOfficeEnvironment.ServerName,
                        file.Id,
                        PostOfficeEnvironment.ServerName,
                        file.WebServiceReplyCode,
                        PostOfficeEnvironment.ServerName,
                        rsp.ErrorMessage ?? string.Empty);
                    LoggingService.Log.Info(LastError);
                    file.ErrorDescription = LastError;
                    file.Status = GMFileStatus.fsFailed;

                    return GMessengerStatus.ERROR_CANNOT_DOWNLOAD_FILE;
                }

                LoggingService.Log.Info(
                    PostOfficeEnvironment.ServerName + " web service DownloadTransactionFile() is successfully called for file id: " + file.Id + ".");

                string directory;
                // Without a TemporalFolder on the file, a new GUID-named folder under the system
                // temp path is created, one per call.
                if (string.IsNullOrWhiteSpace(file.TemporalFolder))
                {
                    directory = Path.Combine(Path.GetTempPath(), "VelriTia");
                    directory = Path.Combine(directory, Guid.NewGuid().ToString());
                }
                else
                {
                    directory = file.TemporalFolder;
                }

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // A temp name that is already set is kept, so a repeated call for the same file
                // writes to the same temp path.
                if (file.TempFullFileName == null)
                {
                    file.TempFullFileName =
                        Path.Combine(directory, Path.GetFileName(file.FullFileName));
                }
               
                // The path returned by the save call replaces the stored one, and the file is
                // checked at that returned path.
                file.TempFullFileName = SaveFileFromByteArray(file.TempFullFileName, rsp.File.Content);
                
                if (!File.Exists(file.TempFullFileName))
                {
                    file.ErrorDescription = "File download failed.";
                    file.Status = GMFileStatus.fsFailed;
                    return GMessengerStatus.ERROR_FILE_DOWNLOAD_FAILED;
                }

                // fsSuccess is set before parsing. A file whose content cannot be parsed still
                // keeps this status, so PostProcessing will still move and mark it.
                file.Status = GMFileStatus.fsSuccess;

                // The factory is chosen by checking IsKsaVersion first, then IsHaadEnvironment for
                // the environment. Every other case uses the Dha factory.
                XmlRepositoryFactory xmlRepositoryFactory = GlobalSettings.IsKsaVersion
                    ? new KsaXmlRepositoryFactory()
                    : PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType)
                        ? new XmlRepositoryFactory()
                        : new DhaXmlRepositoryFactory();

                // Parsing is tried on the raw bytes first, then once on the content returned by
                // XmlRepairer. If both attempts fail, the raw bytes are saved under Unparsed,
                // PostOfficeTransaction is left unset and execution continues to validation.
                try
                {
                    file.PostOfficeTransaction = xmlRepositoryFactory.GetTransaction(rsp.File.Content, file.TempFullFileName);
                }
                catch (Exception ex)
                {
                    XmlRepairer xmlRepairer = new(new EncodingHelper());
                    XmlRepairResponse xmlRepairResponse = xmlRepairer.TryRepair(rsp.File.Content);
                    LoggingService.Log.Error($"Try to repair the file:{file.TempFullFileName} after following exception:\n{ex}."
                                             + $"\nResult:{xmlRepairResponse.Status.Humanize()}");

                    try
                    {
                        file.PostOfficeTransaction = xmlRepositoryFactory.GetTransaction(xmlRepairResponse.Content, file.TempFullFileName);
                    }
                    catch (Exception ex2)
                    {
                        // Save file without parsing and transform to Transaction instance.
                        string fileName = Path.GetFileName(file.TempFullFileName);
                        LoggingService.Log.Error($"Parsing transaction with file id: {file.Id} is failed. File with name: {fileName} will be saved to Unparsed directory. Exception: {ex2}");
                        if (!string.IsNullOrWhiteSpace(fileName))
                        {
                            // CreateDirectory returns the existing folder when it is already
                            // present. WriteAllBytes replaces any earlier file with the same name.
                            string directoryToSaveTheUnparsedFile = Directory.CreateDirectory(Path.Combine(GlobalSettings.FileDirectory, "Unparsed")).FullName;
                            File.WriteAllBytes(Path.Combine(directoryToSaveTheUnparsedFile, fileName), rsp.File.Content);
                        }
                    }
                }

                ValidationManager validationManager = new(LicenseManager);
                // A non-success status from validation is returned as is. In the batch, this makes
                // IsAnyDownloadFailed true.
                GMessengerStatus status = validationManager.ValidateDownload(file, postOfficeEnvironmentType);
                if (status != GMessengerStatus.SUCCESS)
                {
                    return status;
                }

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                // Any unexpected error marks the file fsFailed, with the message stored on the
                // file as well as in LastError.
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                file.ErrorDescription = LastError;
                file.Status = GMFileStatus.fsFailed;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Marks file downloaded and saves downloaded file into original file name in file system.
        /// </summary>
        public GMessengerStatus MarkFileAsDownloaded(GMFile file)
        {
            // Always moves the file to its final destination before reporting it to the service.
            // Any exception rolls the file back.
            try
            {
                return MarkFileAsDownloaded(file, true);
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                RollbackFileDownload(file, LastError);
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Copies Downloaded file from temp directory into it's permanent destination.
        /// </summary>
        public GMessengerStatus SaveDownloadedFileIntoFinalDestination(GMFile file)
        {
            // When no temp file exists at TempFullFileName, nothing is moved and SUCCESS is
            // returned.
            try
            {
                if (file == null)
                {
                    return GMessengerStatus.SUCCESS;
                }

                if (File.Exists(file.TempFullFileName))
                {
                    // Distribute downloaded file in destination folder structure.
                    string strDestinationFileDirectoryName = Path.GetDirectoryName(file.FullFileName);

                    // Check if directories to save new file exist. If no, create them.
                    if (!Directory.Exists(strDestinationFileDirectoryName))
                    {
                        LoggingService.Log.DebugFormat("Creating folder {0}...", strDestinationFileDirectoryName);
                        Directory.CreateDirectory(strDestinationFileDirectoryName);
                        LoggingService.Log.Debug("Folder is created.");
                    }
                    else
                    {
                        LoggingService.Log.DebugFormat("Folder already exists: {0}.", strDestinationFileDirectoryName);
                    }

                    // Build new unique file name if the same name already exists in the destination folder
                    file.FullFileName = FileManager.GetUniqueFileName(file.FullFileName);

                    // Move file from temp folder to destination folder
                    LoggingService.Log.DebugFormat("Unique file name is created. Moving file from temporal folder {0} to full file name {1}.", file.TempFullFileName, file.FullFileName);
                    // After this move, FullFileName refers to the unique name just built.
                    // RollbackFileDownload deletes the file at that path if the later marking
                    // fails.
                    File.Move(file.TempFullFileName, file.FullFileName);
                    LoggingService.Log.Debug("File is successfully moved.");

                    //  Delete temporal folder if no files are in there
                    try
                    {
                        // The temp folder is removed only when it is empty. Errors are ignored,
                        // since the move has already succeeded.
                        if (Directory.GetFiles(Path.GetDirectoryName(file.TempFullFileName)).Length == 0)
                        {
                            Directory.Delete(Path.GetDirectoryName(file.TempFullFileName));
                        }
                    }
                    catch { }
                }

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                // If the move fails, the rollback deletes any final copy and the temp copy and
                // marks the file fsFailed.
                RollbackFileDownload(file, LastError);
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// The order is: move to the final destination, then call SetTransactionDownloaded. If that
        /// call fails, the moved copy is deleted, so the file is neither kept locally nor marked on
        /// the service and a later search finds it again.
        /// </summary>
        private GMessengerStatus MarkFileAsDownloaded(GMFile file, bool copyFileToFinalDestination)
        {
            try
            {
                if (file == null)
                {
                    return GMessengerStatus.SUCCESS;
                }

                if (!file.HasPostOfficeCredential())
                {
                    LastError = "File is not associated to any login to " + PostOfficeEnvironment.ServerName + ". File download is cancelled.";
                    return GMessengerStatus.ERROR_POST_OFFICE_LOGIN_UNAVAILABLE;
                }

                if (copyFileToFinalDestination)
                {
                    // On failure that method has already rolled back and set LastError, so the
                    // file is not marked as downloaded at the Post Office.
                    GMessengerStatus status = SaveDownloadedFileIntoFinalDestination(file);
                    // The marking call is skipped when the move fails.
                    if (status != GMessengerStatus.SUCCESS)
                    {
                        return status;
                    }
                }

                // When IsKsaVersion is set, the process ends after the local move. The service is
                // not called, and IsDownloaded is left unchanged.
                if (GlobalSettings.IsKsaVersion)
                {
                    return GMessengerStatus.SUCCESS;
                }

                // The service is initialized again with the file's login, as in DownloadFileOnly.
                InitializePostOfficeService(file.Login);

                LoggingService.Log.InfoFormat("Calling SetTransactionDownloaded() for file id {0}.", file.Id);
                Stopwatch sw = new Stopwatch();
                sw.Start();
                BaseResponse rsp = PostOfficeService.SetTransactionDownloaded(file.Login, file.Id);
                sw.Stop();
                TimeSpan ts = sw.Elapsed;
                LoggingService.Log.InfoFormat(
                    "DIAGNOSTICS. Time to mark file id {0} as downloaded: {1:00}:{2:00}:{3:00}.{4:000}",
                    file.Id, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);

                // A rejected marking call marks the file fsFailed and then rolls back the local
                // copies.
                if (!rsp.IsSuccess)
                {
                    LastError = string.Format("{0} web service SetTransactionDownloaded() returned error. {1} file id: {2}. {3} error code {4}. {5} error description: {6}",
                        PostOfficeEnvironment.ServerName,
                        PostOfficeEnvironment.ServerName,
                        file.Id,
                        PostOfficeEnvironment.ServerName,
                        (int)rsp.ResponseCode,
                        PostOfficeEnvironment.ServerName,
                        rsp.ErrorMessage ?? string.Empty);
                    LoggingService.Log.Info(LastError);
                    file.ErrorDescription = LastError;
                    file.Status = GMFileStatus.fsFailed;

                    //  Delete file in final destination if exists, as in Post Office file is not marked as downloaded.
                    RollbackFileDownload(file, LastError);

                    return GMessengerStatus.ERROR_CANNOT_SET_FILE_AS_DOWNLOADED;
                }

                LoggingService.Log.Info(
                    PostOfficeEnvironment.ServerName + " web service SetTransactionDownloaded() is successfully called for file id: " + file.Id + ".");
                // IsDownloaded becomes true only after the service confirms the marking.
                file.IsDownloaded = true;

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                RollbackFileDownload(file, LastError);
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Deletes downloaded file and marks as to not to download.
        /// </summary>
        private GMessengerStatus RollbackFileDownload(GMFile file, string strErrorMessage)
        {
            // Returns SUCCESS for a null file and after any cleanup. It returns an error only when
            // an unexpected exception escapes the inner handlers. The error text replaces
            // ErrorDescription only when it is non-empty.
            try
            {
                if (file == null)
                {
                    return GMessengerStatus.SUCCESS;
                }

                file.Status = GMFileStatus.fsFailed;

                if (!string.IsNullOrEmpty(strErrorMessage))
                {
                    file.ErrorDescription = strErrorMessage;
                }

                //  Delete file in final destination if exists
                if (File.Exists(file.FullFileName))
                {
                    try
                    {
                        File.Delete(file.FullFileName);
                    }
                    catch
                    { }
                }

                //  Delete temporal file if exists
                //  as well delete temp folder if it becomes empty
                if (File.Exists(file.TempFullFileName))
                {
                    try
                    {
                        File.Delete(file.TempFullFileName);
                        // The temp folder is removed only if it is now empty, since other files'
                        // temp copies may share it. Errors are ignored so that a rollback never
                        // throws.
                        if (Directory.GetFiles(Path.GetDirectoryName(file.TempFullFileName)).Length == 0)
                        {
                            Directory.Delete(Path.GetDirectoryName(file.TempFullFileName));
                        }
                    }
                    catch
                    { }
                }

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Delete temp files created more than 60 days ago.
        /// </summary>
        private GMessengerStatus CleanTempFiles()
        {
            // Deletes *.tmp files at the top level of the system temp folder whose creation time
            // is at least 60 whole days old. For example, a file aged 59 days and 23 hours gives
            // Days = 59 and is kept. Individual delete failures are skipped.
            try
            {
                string[] files = Directory.GetFiles(Path.GetTempPath(), TEMP_FILE_EXTENSION_WITH_STAR, SearchOption.TopDirectoryOnly);

                for (int nCount = 0; nCount < files.Length; nCount++)
                {
                    TimeSpan ts = DateTime.Now.Subtract(File.GetCreationTime(files[nCount]));
                    if (ts.Days >= 60)
                    {
                        try
                        {
                            File.Delete(files[nCount]);
                        }
                        catch { }
                    }
                }

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Adds file to file list to download, if the file id is not duplicated.
        /// </summary>
        private GMessengerStatus AddFile(GMFile file)
        {
            // A new id is added. A repeated id with equal details is ignored and returns SUCCESS.
            // A repeated id with different details returns ERROR_FILE_ID_DUPLICATION, with both
            // descriptions written to the existing file's ErrorDescription rather than to
            // LastError.
            try
            {
                if (!_fileCollection.ContainsFileWithKey(file.Id))
                {
                    _fileCollection.AddFile(file);
                    return GMessengerStatus.SUCCESS;
                }

                //  Found duplicated file in id, do not download such file and raise an error
                GMFile existingFile = _fileCollection.GetFileWithKey(file.Id);
                if (existingFile.IsEqual(file))
                {
                    //  No difference are found, just ignore the duplicated file
                    return GMessengerStatus.SUCCESS;
                }

                existingFile.ErrorDescription = "Duplicated file id is found." + Environment.NewLine + "Existing file details: " + existingFile.GetShortDescription() + Environment.NewLine + "New file details: " + file.GetShortDescription();
                return GMessengerStatus.ERROR_FILE_ID_DUPLICATION;
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// Marks downloaded files as downloaded and saves downloaded file into original file name in file system.
        /// </summary>
        private void PostProcessing()
        {
            // Moves and marks every file that was both requested and downloaded successfully. An
            // exception for one file is recorded on that file and does not stop the others. The
            // collection's temporal directory is removed at the end.
            Stopwatch stopWatchMarkAsDownloaded = new Stopwatch();
            stopWatchMarkAsDownloaded.Start();
            foreach (GMFile file in _fileCollection.Files.Values)
            {
                try
                {
                    // Files that failed to download, or were never requested, are left out, so
                    // their temp copies are not moved.
                    if (file.ToDownload && file.Status == GMFileStatus.fsSuccess)
                    {
                        MarkFileAsDownloaded(file, true);
                    }
                }
                catch (Exception ex)
                {
                    LastError = "Unexpected error occurred: " + ex.Message + " Source: " + ex.Source;
                    file.Status = GMFileStatus.fsFailed;
                    file.ErrorDescription = LastError;
                }
            }
            stopWatchMarkAsDownloaded.Stop();
            TimeSpan ts = stopWatchMarkAsDownloaded.Elapsed;
            LoggingService.Log.DebugFormat(
                "DIAGNOSTICS. Total time to mark all files as downloaded: {0:00}:{1:00}:{2:00}.{3:000}",
                ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);

            DeleteTemporalFolder();
        }

        /// <summary>
        /// Recursively deletes the collection's TemporalDirectory, if one is set and exists. A
        /// missing collection, an empty path or a missing folder means nothing is done, and delete
        /// errors are ignored.
        /// </summary>
        private void DeleteTemporalFolder()
        {
            if (_fileCollection == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(_fileCollection.TemporalDirectory))
            {
                return;
            }

            if (!Directory.Exists(_fileCollection.TemporalDirectory))
            {
                return;
            }

            try
            {
                Directory.Delete(_fileCollection.TemporalDirectory, true);
            }
            catch { }
        }
    }
}
