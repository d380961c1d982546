/*
 * Uploads a batch of post-office transaction files to a web service one at a time. After a real
 * upload, each accepted file moves into a sent subfolder, and any returned error report is saved
 * to an error subfolder or kept in memory. UploadEClaimFiles resets per-run state through
 * Initialize, stores the batch in Files, and hands over to UploadAllFiles, which calls UploadFile
 * per file and reports progress to an optional BackgroundWorker. When
 * GlobalSettings.SplitFailedRecords is on, a rejected transaction is split into valid and failed
 * parts, which ProcessSplitUpload writes as new files and uploads again; the outcome is gathered
 * in FilesAfterSplit, which replaces Files at the end. Files linked by ConnectedFileId exchange
 * root objects through RemoveRootObjectsFromConnectedFile and AddRootObjectsToOrFromConnectedFile,
 * and SaveGmFile writes the changes back. Validate-only runs swap each file's disposition flag for
 * the upload and restore it afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Galvelin.Common.Licensing.Services.Contracts;
using Galvelin.Common.Primitives;
using Galvelin.Common.Services;
using Galvelin.Common.Services.CryptoServices;
using Galvelin.Common.Services.IO;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Common.Templates;
using Galvelin.Connect;
using Galvelin.Connect.Dha;
using Galvelin.Connect.Dha.Transactions;
using Galvelin.Connect.Entities;
using Galvelin.Connect.Messenger;
using Galvelin.Connect.Services;
using Galvelin.Connect.Services.Extensions;
using Galvelin.Connect.Transactions;
using Galvelin.Connect.Transactions.Haad;
using Galvelin.Connectivity.Connectors.PostOffice.Soap;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Builders;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.PostOffices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Services;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Splitters;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;
using Galvelin.Connectivity.Core.Settings.Storage;
using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.PostUpload;
using VelriTia.BusinessLayer.Services;
using VelriTia.BusinessLayer.Services.Contracts;
using VelriTia.BusinessLayer.Services.Repositories;
using VelriTia.BusinessLayer.Services.Repositories.Contracts;
using Galvelin.Connect.Aladdin.Services.Xml.Generators;
using Galvelin.Connect.Aladdin.Transactions;
using Galvelin.Connect.Services.Dha.Repositories.Xml.Generators;
using Galvelin.Connect.Services.Repositories.Xml.Generators;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Run state lives in instance fields and properties that UploadEClaimFiles resets, so the
    /// public properties describe only the latest run on this instance.
    /// </summary>
    public class GMUploadManager : GMManager
    {
        #region Constants

        public const string ERROR_SUBFOLDER = "_Error Reports";
        /// <summary>
        /// UploadFile appends this between backslashes to the source file's directory, plus the
        /// receiver id as a further subfolder when one is set.
        /// </summary>
        public const string SENT_SUBFOLDER = "_Sent Files";
        /// <summary>
        /// Set as LastError when the worker asks to cancel; this is checked only between files.
        /// </summary>
        public const string FILE_UPLOAD_CANCELLED_BY_USER_MESSAGE = "The file uploading is cancelled by user.";

        /// <summary>
        /// Used as the prefix of names in the sent folder. Every pattern letter gives fixed-width
        /// digits, so the formatted text is always 20 characters, the same as this format string.
        /// UploadFile relies on that when it predicts the name length before the move.
        /// </summary>
        private const string SENT_FILE_PREFIX_FORMAT = "yyyy-MM-dd HH_mm_ss ";
        private const string FILE_NAMES_NOT_SPECIFIED = "File names for uploading is not specified.";

        /// <summary>
        /// UploadFile compares both limits with &gt;=, so a sent folder path of exactly 248
        /// characters is already rejected.
        /// </summary>
        private const int SENT_FOLDER_NAME_MAX_LENGTH = 248;
        private const int SENT_FILE_NAME_MAX_LENGTH = 260;

        /// <summary>
        /// Reads validation messages from CSV reports and writes merged reports back to CSV. The
        /// constant passed in maps field values to field types for this repository.
        /// </summary>
        private IValidationReportCsvRepository _validationReportCsvRepository = new ValidationReportCsvRepository(Constants.FIELD_TYPE_BY_FIELD_VALUE_SHAFAFIYA_MAPPER);
        /// <summary>
        /// Gets an access token and sends the electronic medical invoices that are stripped from
        /// HAAD claim files before upload.
        /// </summary>
        private IElectronicMedicalInvoiceApiInvoker _electronicMedicalInvoiceApiInvoker = new ElectronicMedicalInvoiceApiInvoker(new CryptoProcessingService(new DesCryptoService()));

        #endregion

        /// <summary>
        /// Stored by SetBackgroundWorker. When null, UploadAllFiles neither checks for cancellation
        /// nor reports progress.
        /// </summary>
        private BackgroundWorker m_worker;

        /// <summary>
        /// Cleared at the start of each UploadAllFiles run, fetched on the first file that has
        /// invoices, and reused for the remaining files of that run.
        /// </summary>
        private string _lastElectronicMedicalInvoiceApiToken = null;

        /// <summary>
        /// Directory of the batch's first file. SaveErrorReport refuses to save a report while it
        /// is empty.
        /// </summary>
        private string m_strUploadingFolder;


        /// <summary>
        /// One-based count of files handled so far in the current run, used for the progress
        /// percentage. It is raised before the cancellation check, so cancelling before the third
        /// file leaves it at 3.
        /// </summary>
        public int CurrentUploadingFileIndex { get; private set; }
        /// <summary>
        /// Becomes true the first time a file returns anything other than SUCCESS, and stays true
        /// until the next Initialize. It is the run-wide failure flag, because the returned status
        /// covers only the last file.
        /// </summary>
        public bool IsAnyUploadFailed { get; private set; }
        public string LastError { get; private set; }
        /// <summary>
        /// When true, SaveErrorReport keeps the report bytes in GMFile.Content instead of writing
        /// them to disk.
        /// </summary>
        public bool IsGmLogicEnabled { get; set; }
        /// <summary>
        /// Keyed by int. UploadEClaimFiles reads Files[0], and connected-file removal converts a
        /// file's Id to int to find its key, so the keys are expected to be the numeric Ids
        /// starting at 0.
        /// </summary>
        public Dictionary<int, GMFile> Files { get; set; }
        /// <summary>
        /// Result list built during a split run. Each entry's key is the dictionary's Count at
        /// insertion, so keys run 0, 1, 2 and so on in insertion order.
        /// </summary>
        public Dictionary<int, GMFile> FilesAfterSplit { get; set; }

        public GMUploadManager(ILicenseManager licenseManager) : base(licenseManager)
        {
        }

        /// <summary>
        /// One should execute this method before call UploadEClaimFiles in async
        /// mode. The worker is used for cancelation currently.
        /// </summary>
        /// <param name="worker">The worker</param>
        /// <param name="e"></param>
        public void SetBackgroundWorker(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // The DoWorkEventArgs argument is not used; only the worker is kept.
            try
            {
                m_worker = worker;
            }
            catch (Exception ex)
            {
                // Logs before rethrowing, so the caller still sees the original exception.
                LoggingService.Log.Error(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns ERROR_FILE_NOT_FOUND for a null or empty batch, ERROR_UNEXPECTED_ERROR for any
        /// exception that escapes (with LastError set), and otherwise the status of the last file
        /// UploadAllFiles processed. Use IsAnyUploadFailed for the batch-wide outcome.
        /// </summary>
        public GMessengerStatus UploadEClaimFiles(Dictionary<int, GMFile> listFiles,
            PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string postOfficeLogin, bool isValidateOnly = false)
        {
            try
            {
                if ((listFiles == null) || (listFiles.Count <= 0))
                {
                    LastError = FILE_NAMES_NOT_SPECIFIED;
                    return GMessengerStatus.ERROR_FILE_NOT_FOUND;
                }

                // Initialize empties the uploading folder, so the check below always takes the
                // folder from the first file of this run.
                Initialize();

                // Clearing the status matters because UploadFile returns SUCCESS at once for a
                // file already marked fsSuccess. Without the reset, a file that succeeded in an
                // earlier run would be skipped silently. Old error text and report names are
                // cleared for the same reason.
                foreach (var gmFile in listFiles.Values)
                {
                    gmFile.Status = GMFileStatus.fsNone;
                    gmFile.ErrorDescription = null;
                    gmFile.ErrorReportFileName = null;
                }

                // Files now refers to the caller's own dictionary, so connected files removed
                // during splitting also disappear from the caller's collection.
                Files = listFiles;

                if (string.IsNullOrEmpty(m_strUploadingFolder))
                {
                    // Throws KeyNotFoundException when the batch has no key 0. The catch below
                    // turns that into ERROR_UNEXPECTED_ERROR.
                    m_strUploadingFolder = Path.GetDirectoryName(Files[0].FullFileName);
                }

                return UploadAllFiles(postOfficeEnvironmentType, postOfficeLogin, isValidateOnly);
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e.ToString());
                // LastError gets the message plus the exception source, for display to the caller.
                LastError = e.Message + " Source: " + e.Source;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }
        }

        private void Initialize()
        {
            try
            {
                // Resets the per-run counters before the new batch is assigned.
                CurrentUploadingFileIndex = 0;
                IsAnyUploadFailed = false;
                LastError = string.Empty;

                // A null or non-empty Files is replaced by a new empty dictionary, while an
                // already empty one is kept. UploadEClaimFiles then overwrites Files with the new
                // batch in either case.
                if ((Files == null) || (Files.Count > 0))
                {
                    Files = new Dictionary<int, GMFile>();
                }

                m_strUploadingFolder = string.Empty;
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e.ToString());
                throw;
            }
        }

        private GMessengerStatus UploadAllFiles(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string postOfficeLogin, bool isValidateOnly = false)
        {
            try
            {
                // Clearing the token forces one fresh token request per run, on the first file
                // that has electronic medical invoices.
                _lastElectronicMedicalInvoiceApiToken = null;

                // Guards direct calls. Through UploadEClaimFiles the batch has already been
                // checked to be non-empty.
                if ((Files == null) || (Files.Count <= 0))
                {
                    LastError = "Cannot find any file to upload.";
                    return GMessengerStatus.ERROR_FILE_NOT_FOUND;
                }

                // A fresh result set per run. UploadFile and ProcessSplitUpload fill it only when
                // splitting is on.
                FilesAfterSplit = new Dictionary<int, GMFile>();
                // Overwritten by each file's status, so the value returned at the end belongs to
                // the last file processed.
                var status = GMessengerStatus.SUCCESS;
                LastError = string.Empty;
                int i = 0;
                // Preparation pass for splitting. Standalone originals are backed up, and each
                // file's root objects are removed from any file that points to it, so the same
                // record is not uploaded twice.
                if (GlobalSettings.SplitFailedRecords)
                {
                    foreach (var id in Files.Keys.ToList())
                    {
                        // RemoveRootObjectsFromConnectedFile can delete an emptied connected file
                        // from Files earlier in this same loop.
                        if (!Files.ContainsKey(id)) { continue; }

                        var file = Files[id];
                        // A backup is made only for a file that has no ConnectedFileId and that no
                        // other file names as its connected file. Files already paired by an
                        // earlier split are not backed up again.
                        if (file.ConnectedFileId == null && Files.All(x => x.Value.ConnectedFileId != file.Id))
                        {
                            var originalDir = Path.Combine(Path.GetDirectoryName(file.FullFileName), "_Original");
                            Directory.CreateDirectory(originalDir);
                            var destinationFileName = Path.Combine(originalDir, Path.GetFileName(file.FullFileName));
                            // The backup goes into an "_Original" folder beside the file, with the
                            // destination name passed through FileManager.GetUniqueFileName.
                            File.Copy(file.FullFileName, FileManager.GetUniqueFileName(destinationFileName));
                        }

                        // Runs for every file, including the ones that were not backed up.
                        RemoveRootObjectsFromConnectedFile(postOfficeEnvironmentType, file);
                    }
                }
                // A snapshot of the keys, because a split can delete a connected file from
                // Files; the ContainsKey check skips it.
                foreach (int key in Files.Keys.ToList())
                {
                    if (!Files.ContainsKey(key)) { continue; }

                    // Only keys still present are counted, so skipped removed files do not advance
                    // the progress.
                    CurrentUploadingFileIndex = ++i;
                    // Cancelling returns at once and skips the FilesAfterSplit swap at the end, so
                    // Files keeps the batch as it stood.
                    if ((m_worker != null) && (m_worker.CancellationPending))
                    {
                        LastError = FILE_UPLOAD_CANCELLED_BY_USER_MESSAGE;
                        return GMessengerStatus.CANCELLED_BY_USER;
                    }

                    var file = Files[key];

                    // The flag is saved before the validate-only swap so it can be restored after
                    // the upload. UploadFile also uses it to write files with the real flag.
                    var previousDispositionFlag = file.PostOfficeTransaction.DispositionFlag;
                    if (isValidateOnly)
                    {
                        // In validate-only mode the uploaded transaction carries a test or
                        // intermediate flag instead of the file's own flag.
                        SetDispositionFlagToTestEnvironment(postOfficeEnvironmentType, file);
                    }

                    status = UploadFile(file, postOfficeEnvironmentType, postOfficeLogin, previousDispositionFlag, isValidateOnly);

                    // Only the first failure changes the flag. Later successes never clear it.
                    if (!IsAnyUploadFailed && (status != GMessengerStatus.SUCCESS))
                    {
                        IsAnyUploadFailed = true;
                    }

                    if (isValidateOnly)
                    {
                        // Restores the real flag on both the transaction and the file, so the
                        // caller's objects leave the run with their original disposition.
                        file.PostOfficeTransaction.DispositionFlag = previousDispositionFlag;
                        file.DispositionFlag = (DispositionFlagEnum)previousDispositionFlag;
                    }

                    if (m_worker != null)
                    {
                        // Fire delegate
                        int progress = (int)(((double)CurrentUploadingFileIndex / Files.Count) * 100);
                        // The percentage is current index over the current Files.Count, so 3 of 4
                        // gives 75. Files can shrink when a split removes a connected file, which
                        // can push the ratio above 1, so it is capped at 100.
                        if (progress > 100)
                        {
                            progress = 100;
                        }

                        m_worker.ReportProgress(progress);
                    }
                }

                if (GlobalSettings.SplitFailedRecords)
                {
                    // The caller then sees the split outcome, with valid and failed parts as
                    // separate entries, through the Files property.
                    Files = FilesAfterSplit;
                }

                return status;
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e.ToString());
                throw;
            }
        }

        private static void SetDispositionFlagToTestEnvironment(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, GMFile file)
        {
            // Test, SsdmTesting and SsdmStaging map to ValidateState, and every other environment
            // maps to IntermediateState.
            file.DispositionFlag = postOfficeEnvironmentType switch
            {
                PostOfficeEnvironmentTypeEnum.Test or PostOfficeEnvironmentTypeEnum.SsdmTesting or PostOfficeEnvironmentTypeEnum.SsdmStaging
                    => DispositionFlagEnum.ValidateState,
                _ => DispositionFlagEnum.IntermediateState
            };
            // Keeps the transaction's flag in step with the file's flag, because the generated XML
            // is built from the transaction.
            file.PostOfficeTransaction.DispositionFlag = file.DispositionFlag.ToSourceableEnum<DispositionFlagEnum>();
        }

        /// <summary>
        /// Finds the first file whose ConnectedFileId equals this file's Id and removes from its
        /// transaction every root object this file also holds. Objects are matched by Member.Id for
        /// person-register transactions and by root object Id otherwise. Only matching transaction
        /// families (Doh, Dha or Ksa) are compared.
        /// </summary>
        private void RemoveRootObjectsFromConnectedFile(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, GMFile file)
        {
            var connectedFile = Files.Values.FirstOrDefault(x => x.ConnectedFileId == file.Id);
            if (connectedFile != null)
            {
                bool isRootObjectRemoved = false;
                int rootObjectCount = 0;

                if (file.PostOfficeTransaction is DohPostOfficeTransaction originalDohTransaction &&
                    connectedFile.PostOfficeTransaction is DohPostOfficeTransaction connectedDohTransaction)
                {
                    foreach (var dohTransactionRootObject in originalDohTransaction.RootObjects)
                    {
                        var connectedRootObject =
                            originalDohTransaction is Galvelin.Connect.Transactions.Haad.PersonRegisterTransaction ?
                                connectedDohTransaction.RootObjects.FirstOrDefault(x => x.Member.Id == dohTransactionRootObject.Member.Id) :
                                connectedDohTransaction.RootObjects.FirstOrDefault(x => x.Id == dohTransactionRootObject.Id);

                        if (connectedRootObject != null)
                        {
                            connectedDohTransaction.RootObjects.Remove(connectedRootObject);
                            isRootObjectRemoved = true;
                            // After the loop this holds the connected transaction's count
                            // following the last removal, which is its final size.
                            rootObjectCount = connectedDohTransaction.RootObjects.Count;
                        }
                    }
                }

                if (file.PostOfficeTransaction is DhaPostOfficeTransaction originalDhaTransaction &&
                    connectedFile.PostOfficeTransaction is DhaPostOfficeTransaction connectedDhaTransaction)
                {
                    foreach (var dhaTransactionRootObject in originalDhaTransaction.RootObjects)
                    {
                        var connectedRootObject =
                            originalDhaTransaction is Galvelin.Connect.Dha.Transactions.PersonRegisterTransaction || originalDhaTransaction is MemberRegisterTransaction ?
                                connectedDhaTransaction.RootObjects.FirstOrDefault(x => x.Member.Id == dhaTransactionRootObject.Member.Id) :
                                connectedDhaTransaction.RootObjects.FirstOrDefault(x => x.Id == dhaTransactionRootObject.Id);

                        if (connectedRootObject != null)
                        {
                            connectedDhaTransaction.RootObjects.Remove(connectedRootObject);
                            isRootObjectRemoved = true;
                            rootObjectCount = connectedDhaTransaction.RootObjects.Count;
                        }
                    }
                }

                if (file.PostOfficeTransaction is KsaPostOfficeTransaction originalKsaTransaction &&
                    connectedFile.PostOfficeTransaction is KsaPostOfficeTransaction connectedKsaTransaction)
                {
                    foreach (var ksaTransactionRootObject in originalKsaTransaction.RootObjects)
                    {
                        var connectedRootObject =
                            connectedKsaTransaction.RootObjects.FirstOrDefault(x => x.Id == ksaTransactionRootObject.Id);

                        if (connectedRootObject != null)
                        {
                            connectedKsaTransaction.RootObjects.Remove(connectedRootObject);
                            isRootObjectRemoved = true;
                            rootObjectCount = connectedKsaTransaction.RootObjects.Count;
                        }
                    }
                }

                // Nothing is written when no objects matched, so a connected file with no overlap
                // is left untouched on disk.
                if (isRootObjectRemoved)
                {
                    // An emptied connected file is deleted from disk and from Files.
                    // UploadAllFiles' ContainsKey checks then skip it.
                    if (rootObjectCount == 0)
                    {
                        File.Delete(connectedFile.FullFileName);
                        // The key removed is the file's Id converted to int, which relies on the
                        // Files key equalling the numeric value of the Id.
                        Files.Remove(Convert.ToInt32(connectedFile.Id));
                    }
                    else
                    {
                        // Otherwise the header count and record count are set to what remains, and
                        // the file is rewritten. For example, removing 2 of 5 objects leaves a
                        // header count of 3.
                        connectedFile.PostOfficeTransaction.HeaderRecordCount = rootObjectCount.ToSourceableNullableInt();
                        connectedFile.RecordCount = rootObjectCount;
                        SaveGmFile(postOfficeEnvironmentType, connectedFile);
                    }
                }
            }
        }

        /// <summary>
        /// Moves root objects across a file link. With isAddedFromValidState, the target is the
        /// file this one names in ConnectedFileId; otherwise it is the file that names this one.
        /// With isAddedToOriginalFile, objects missing from the given transaction are copied in
        /// from the connected file; otherwise the given transaction's missing objects are copied to
        /// the connected file. Objects are matched by root object Id only.
        /// </summary>
        private void AddRootObjectsToOrFromConnectedFile(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, GMFile file, PostOfficeTransaction transaction, bool isValidateOnly, Sourceable<string, DispositionFlagEnum> previousDispositionFlag, bool isAddedFromValidState = false, bool isAddedToOriginalFile = false)
        {
            var connectedFile = !isAddedFromValidState ? Files.Values.FirstOrDefault(x => x.ConnectedFileId == file.Id) : Files.Values.FirstOrDefault(x => x.Id == file.ConnectedFileId);
            // Does nothing when the connected file is no longer on disk, for example after an
            // earlier step deleted it.
            if (connectedFile != null && File.Exists(connectedFile.FullFileName))
            {
                bool isRootObjectAdded = false;
                int rootObjectCount = 0;

                if (transaction is DohPostOfficeTransaction originalDohTransaction &&
                    connectedFile.PostOfficeTransaction is DohPostOfficeTransaction connectedDohTransaction)
                {
                    if (isAddedToOriginalFile)
                    {
                        foreach (var connectedDohTransactionRootObject in connectedDohTransaction.RootObjects)
                        {
                            // For example, if the connected file holds A, B and C and this
                            // transaction holds A, then B and C are added and the count becomes 3.
                            if (originalDohTransaction.RootObjects.FirstOrDefault(x => x.Id == connectedDohTransactionRootObject.Id) == null)
                            {
                                originalDohTransaction.AddRootObject(connectedDohTransactionRootObject);
                                isRootObjectAdded = true;
                                rootObjectCount = originalDohTransaction.RootObjects.Count;
                            }
                        }
                    }
                    else
                    {
                        foreach (var dohTransactionRootObject in originalDohTransaction.RootObjects)
                        {
                            if (connectedDohTransaction.RootObjects.FirstOrDefault(x => x.Id == dohTransactionRootObject.Id) == null)
                            {
                                connectedDohTransaction.AddRootObject(dohTransactionRootObject);
                                isRootObjectAdded = true;
                                rootObjectCount = connectedDohTransaction.RootObjects.Count;
                            }
                        }
                    }
                }

                if (transaction is DhaPostOfficeTransaction originalDhaTransaction &&
                    connectedFile.PostOfficeTransaction is DhaPostOfficeTransaction connectedDhaTransaction)
                {
                    if (isAddedToOriginalFile)
                    {
                        foreach (var connectedDhaTransactionRootObject in connectedDhaTransaction.RootObjects)
                        {
                            if (originalDhaTransaction.RootObjects.FirstOrDefault(x => x.Id == connectedDhaTransactionRootObject.Id) == null)
                            {
                                originalDhaTransaction.AddRootObject(connectedDhaTransactionRootObject);
                                isRootObjectAdded = true;
                                rootObjectCount = originalDhaTransaction.RootObjects.Count;
                            }
                        }
                    }
                    else
                    {
                        foreach (var dhaTransactionRootObject in originalDhaTransaction.RootObjects)
                        {
                            if (connectedDhaTransaction.RootObjects.FirstOrDefault(x => x.Id == dhaTransactionRootObject.Id) == null)
                            {
                                connectedDhaTransaction.AddRootObject(dhaTransactionRootObject);
                                isRootObjectAdded = true;
                                rootObjectCount = connectedDhaTransaction.RootObjects.Count;
                            }
                        }
                    }
                }

                if (transaction is KsaPostOfficeTransaction originalKsaTransaction &&
                    connectedFile.PostOfficeTransaction is KsaPostOfficeTransaction connectedKsaTransaction)
                {
                    if (isAddedToOriginalFile)
                    {
                        foreach (var connectedKsaTransactionRootObject in connectedKsaTransaction.RootObjects)
                        {
                            if (originalKsaTransaction.RootObjects.FirstOrDefault(x => x.Id == connectedKsaTransactionRootObject.Id) == null)
                            {
                                originalKsaTransaction.AddRootObject(connectedKsaTransactionRootObject);
                                isRootObjectAdded = true;
                                rootObjectCount = originalKsaTransaction.RootObjects.Count;
                            }
                        }
                    }
                    else
                    {
                        foreach (var ksaTransactionRootObject in originalKsaTransaction.RootObjects)
                        {
                            if (connectedKsaTransaction.RootObjects.FirstOrDefault(x => x.Id == ksaTransactionRootObject.Id) == null)
                            {
                                connectedKsaTransaction.AddRootObject(ksaTransactionRootObject);
                                isRootObjectAdded = true;
                                rootObjectCount = connectedKsaTransaction.RootObjects.Count;
                            }
                        }
                    }
                }

                // Merging from a valid part deletes that part's own file from disk, whether or not
                // any object was new, because its records now live in the connected file.
                if (isAddedFromValidState)
                {
                    File.Delete(file.FullFileName);
                }

                if (isRootObjectAdded)
                {
                    // In validate-only mode the file is saved with the flag it had before the run,
                    // and the validation flag is put back afterwards for the rest of the upload.
                    // The swap acts on the given file's transaction.
                    Sourceable<string, DispositionFlagEnum> validDispositionFlag = default;
                    if (isValidateOnly)
                    {
                        validDispositionFlag = file.PostOfficeTransaction.DispositionFlag;
                        file.DispositionFlag = previousDispositionFlag.Value;
                        file.PostOfficeTransaction.DispositionFlag = previousDispositionFlag;
                    }
                    // Counts and saving go to whichever side received the objects: the given file,
                    // or the connected file.
                    if (isAddedToOriginalFile)
                    {
                        file.PostOfficeTransaction.HeaderRecordCount = rootObjectCount.ToSourceableNullableInt();
                        file.RecordCount = rootObjectCount;
                        SaveGmFile(postOfficeEnvironmentType, file);
                    }
                    else
                    {
                        connectedFile.PostOfficeTransaction.HeaderRecordCount = rootObjectCount.ToSourceableNullableInt();
                        connectedFile.RecordCount = rootObjectCount;
                        SaveGmFile(postOfficeEnvironmentType, connectedFile);
                    }
                    if (isValidateOnly)
                    {
                        file.DispositionFlag = validDispositionFlag.Value;
                        file.PostOfficeTransaction.DispositionFlag = validDispositionFlag;
                    }
                }
            }
        }

        /// <summary>
        /// Regenerates the transaction's XML and overwrites the file on disk with it, zipping it
        /// first when the file has a ZIP extension. The zip entry is named after
        /// TransactionOriginalFileName, and the bytes are also stored on the transaction.
        /// </summary>
        private void SaveGmFile(PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, GMFile file)
        {
            var fileExtensionType = FileExtension.GetFileExtensionType(Path.GetExtension(file.FullFileName));

            // A KSA build uses the KSA generator, a HAAD environment uses the base generator, and
            // every other environment uses the DHA generator. UploadFile chooses the same way.
            XmlGeneratorFactory xmlGeneratorFactory = Galvelin.Connect.Messenger.GlobalSettings.IsKsaVersion
                ? new KsaXmlGeneratorFactory()
                : PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType)
                    ? new XmlGeneratorFactory()
                    : new DhaXmlGeneratorFactory();

            var content = xmlGeneratorFactory.GetPostOfficeFile(file.PostOfficeTransaction, "VelriTia", null).Content;

            if (fileExtensionType == FileExtensionType.ZIP)
            {
                content = ZipArchivingManager.ZipContent(content, file.PostOfficeTransaction.TransactionOriginalFileName);
            }

            file.PostOfficeTransaction.TransactionFileContent = content;
            File.WriteAllBytes(file.FullFileName, content);
        }

        /// <summary>
        /// Uploads one file and returns its status. Before sending, it validates the file, checks
        /// size and path limits, and builds the content. isRecursiveCall is true only for split
        /// parts sent by ProcessSplitUpload. Those calls skip the XML replacing rules, further
        /// splitting and report merging, and they do not add themselves to FilesAfterSplit, because
        /// the caller adds the part. Any exception marks the file failed rather than propagating.
        /// </summary>
        private GMessengerStatus UploadFile(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string postOfficeLogin, Sourceable<string, DispositionFlagEnum> previousDispositionFlag, bool isValidateOnly = false, bool isRecursiveCall = false)
        {
            try
            {
                // Split parts and linked files can reach this method after they have already
                // succeeded. They are not sent again.
                if (file.Status == GMFileStatus.fsSuccess)
                {
                    return GMessengerStatus.SUCCESS;
                }
                var validationManager = new ValidationManager(LicenseManager);
                var validationStatus = validationManager.ValidateUpload(file, postOfficeEnvironmentType);
                if (validationStatus != GMessengerStatus.SUCCESS)
                {
                    // A file that fails validation is still recorded in the split result, so the
                    // caller sees it with its failure.
                    if (GlobalSettings.SplitFailedRecords && !isRecursiveCall)
                    {
                        FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                    }

                    return validationStatus;
                }

                var fileInfo = new FileInfo(file.FullFileName);

                // Whole megabytes are counted with integer division by 1,000,000. A file of
                // 5,999,999 bytes counts as 5 and passes, while 6,000,000 bytes counts as 6 and is
                // rejected. Member-register environments are exempt.
                if (fileInfo.Length / 1000000 >= 6 && postOfficeEnvironmentType != PostOfficeEnvironmentTypeEnum.TestMembers && postOfficeEnvironmentType != PostOfficeEnvironmentTypeEnum.LiveMembers)
                {
                    file.Status = GMFileStatus.fsFailed;
                    file.ErrorDescription = "The file exceeds the 6MB size limit for uploading.";
                    if (GlobalSettings.SplitFailedRecords && !isRecursiveCall)
                    {
                        FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                    }

                    return GMessengerStatus.ERROR_FILE_TOO_BIG;
                }

                if (PostOfficeEnvironment.IsDhaEnvironment(postOfficeEnvironmentType) && (TransactionTypeEnum)file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.ExecuteSp)
                {
                    // This is caught by the method's own handler, which marks the file fsFailed
                    // with this message.
                    throw new Exception($"Transaction {file.PostOfficeTransaction.TransactionType.Value.ToTransactionTypeAsString()} is not supported.");
                }

                var builder = new PersonalProfileConnectorBuilder();
                IPersonalProfileConnector connector = builder.BuildWithCustomConnectivitySettings(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings);
                var gmFileContentManager = new GMFileContentManager(connector, _validationReportCsvRepository);
                var splitFailedRecordsPreValidationService = new SplitFailedRecordsPreValidationService();
                // The result decides whether the failed-upload branch may split the transaction
                // later.
                var isSplitFailedPreValidationEnabled = splitFailedRecordsPreValidationService.Validate(file.PostOfficeTransaction);
                // Only top-level calls apply the replacing rules. The result can carry a
                // pre-validated valid transaction and a failed one, and both feed the split below.
                var originalFilePreValidationResult = !isRecursiveCall ?  gmFileContentManager.ExecuteXmlReplacingRules(file, postOfficeEnvironmentType, postOfficeLogin, previousDispositionFlag) : null;

                // For C:\Claims\file.xml with receiver R1, this gives C:\Claims\_Sent Files\R1\,
                // which is 25 characters.
                file.SentFolder = Path.GetDirectoryName(file.FullFileName) +("\\" + SENT_SUBFOLDER + "\\");
                if (!string.IsNullOrEmpty(file.PostOfficeTransaction.ReceiverId.Value))
                {
                    file.SentFolder += file.PostOfficeTransaction.ReceiverId.Value + "\\";
                }

                LoggingService.Log.Info($"The expected sent folder name length is {SENT_FOLDER_NAME_MAX_LENGTH} symbols after uploading to {PostOfficeEnvironment.ServerName}. The expected full folder name is {file.SentFolder}.");
                if (file.SentFolder.Length >= SENT_FOLDER_NAME_MAX_LENGTH)
                {
                    file.Status = GMFileStatus.fsFailed;
                    file.ErrorDescription = $"The folder name length will exceed {SENT_FOLDER_NAME_MAX_LENGTH} symbols after uploading to {PostOfficeEnvironment.ServerName}. The expected full folder name is {file.SentFolder}.";
                    if (GlobalSettings.SplitFailedRecords && !isRecursiveCall)
                    {
                        FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                    }

                    return GMessengerStatus.ERROR_FILE_OR_FOLDER_NAME_TOO_LONG;
                }

                // The predicted length is folder length, plus the 20-character timestamp prefix,
                // plus the file name. In the example above that is 25 + 20 + 8 = 53, below the 260
                // limit.
                var sentFileNameLength = file.SentFolder.Length + SENT_FILE_PREFIX_FORMAT.Length + Path.GetFileName(file.FullFileName).Length;
                LoggingService.Log.Info($"The expected length of file name in sent folder is {sentFileNameLength} symbols.");
                if (sentFileNameLength >= SENT_FILE_NAME_MAX_LENGTH)
                {
                    file.Status = GMFileStatus.fsFailed;
                    file.ErrorDescription = $"The file name length will exceed {SENT_FILE_NAME_MAX_LENGTH} symbols after uploading to {PostOfficeEnvironment.ServerName}. The expected full file name is {Path.Combine(file.SentFolder, DateTime.Now.ToString(SENT_FILE_PREFIX_FORMAT) + Path.GetFileName(file.FullFileName))}.";
                    if (GlobalSettings.SplitFailedRecords && !isRecursiveCall)
                    {
                        FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                    }

                    return GMessengerStatus.ERROR_FILE_OR_FOLDER_NAME_TOO_LONG;
                }

                IList<ElectronicMedicalInvoice> electronicMedicalInvoices = null;
                // Invoice details are taken out of HAAD claim files so they are not uploaded with
                // the claim. They are sent separately through the invoice API after a successful
                // upload, and they are put back into split parts before those parts are written.
                if (PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType) &&
                    (TransactionTypeEnum)file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.Claim)
                {
                    if (file.PostOfficeTransaction is DohPostOfficeTransaction dohPostOfficeTransaction)
                    {
                        electronicMedicalInvoices = dohPostOfficeTransaction.GetAllElectronicMedicalInvoices();

                        if (!electronicMedicalInvoices.IsNullOrEmpty())
                        {
                            dohPostOfficeTransaction.DeleteAllElectronicMedicalInvoices();
                        }
                    }
                }

                XmlGeneratorFactory xmlGeneratorFactory = GlobalSettings.IsKsaVersion
                    ? new KsaXmlGeneratorFactory()
                    : PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType)
                        ? new XmlGeneratorFactory()
                        : new DhaXmlGeneratorFactory();

                byte[] fileContent;
                if (file.PostOfficeTransaction != null)
                {
                    // Content is regenerated when the in-memory transaction differs from the disk
                    // file: in validate-only mode the flag was swapped, and when invoices were
                    // stripped the details were removed. Otherwise the disk bytes are sent
                    // unchanged.
                    if (isValidateOnly || !electronicMedicalInvoices.IsNullOrEmpty())
                    {
                        fileContent = xmlGeneratorFactory.GetPostOfficeFile(file.PostOfficeTransaction, "VelriTia", null).Content;
                        if (Path.GetExtension(file.FullFileName).ToLower() == ".zip")
                        {
                            // Zipped files are re-zipped around a single entry named after the
                            // file with an .xml extension.
                            fileContent = ZipArchivingManager.ZipContent(fileContent, Path.GetFileName(Path.ChangeExtension(file.FullFileName, ".xml")));
                        }
                    }
                    else
                    {
                        fileContent = File.ReadAllBytes(file.FullFileName);
                    }
                }
                else
                {
                    fileContent = File.ReadAllBytes(file.FullFileName);
                }

                string webServiceReplyError = null;
                byte[] webServicesWrongDatasetByteContent = null;
                // Each configured login is tried in turn until one is accepted.
                var logins = GlobalSettings.GetLogins(postOfficeEnvironmentType, postOfficeLogin).ToList();

                // Unlicensed files are never sent, so they fall through to the failure branch.
                if (file.Status != GMFileStatus.fsFailedUnlicensed)
                {
                    foreach (var login in logins)
                    {
                        // The service is created once, with whichever login is current when it is
                        // first needed, and then reused.
                        if (PostOfficeService == null)
                        {
                            InitializePostOfficeService(login);
                        }

                        var isMemberRegister = false;
                        // Member-register content is detected only for TestMembers, LiveMembers
                        // and DhaTest. It goes through the dedicated members service, which also
                        // returns the post-office file id.
                        switch (postOfficeEnvironmentType)
                        {
                            case PostOfficeEnvironmentTypeEnum.TestMembers:
                            case PostOfficeEnvironmentTypeEnum.LiveMembers:
                            case PostOfficeEnvironmentTypeEnum.DhaTest:
                                isMemberRegister = GMFile.IsMemberRegisterTransaction(fileContent);
                                break;
                        }

                        if (isMemberRegister)
                        {
                            DhaMembersUploadResponse dhaMembersResponse = DhaMembersPostOfficeService.UploadTransaction(login, fileContent);
                            file.WebServiceReplyCode = (int)dhaMembersResponse.ResponseCode;
                            file.PostOfficeFileId = dhaMembersResponse.FileId;
                            webServiceReplyError = dhaMembersResponse.ErrorMessage;
                            webServicesWrongDatasetByteContent = dhaMembersResponse.ErrorReport;
                        }
                        else
                        {
                            var uploadingSettings = new UploadingSettings(Path.GetFileName(file.FullFileName), fileContent);
                            var response = PostOfficeService.UploadTransaction(login, uploadingSettings);
                            webServiceReplyError = response.ErrorMessage;
                            webServicesWrongDatasetByteContent = response.ErrorReport;
                            file.WebServiceReplyCode = (int)response.ResponseCode;
                        }

                        LogWebServiceReturnStatus("UploadTransaction", file.WebServiceReplyCode, webServiceReplyError);

                        // The loop stops at the first login whose reply is OK or cancelled by
                        // user. Otherwise the next login is tried, and the last login's reply
                        // decides the outcome.
                        if (file.WebServiceReplyCode == (int)ResponseCodeEnum.OK ||
                            file.WebServiceReplyCode == (int)ResponseCodeEnum.OperationCanceledByUser)
                        {
                            break;
                        }
                    }
                }

                // An empty report is treated as no report, so no empty error file is saved later.
                if (webServicesWrongDatasetByteContent != null && webServicesWrongDatasetByteContent.Length == 0)
                {
                    webServicesWrongDatasetByteContent = null;
                }

                GMessengerStatus returnStatus;
                // Success needs an OK or cancelled-by-user reply, no failure status set by earlier
                // checks, and no error report name on the file.
                if (((file.WebServiceReplyCode == (int)ResponseCodeEnum.OK) ||
                     (file.WebServiceReplyCode == (int)ResponseCodeEnum.OperationCanceledByUser)) &&
                    (file.Status != GMFileStatus.fsFailed) && (file.Status != GMFileStatus.fsFailedUnlicensed) &&
                    string.IsNullOrWhiteSpace(file.ErrorReportFileName))
                {
                    file.Status = GMFileStatus.fsSuccess;
                    returnStatus = GMessengerStatus.SUCCESS;

                    // A cancelled-by-user reply still counts as success, but its message is kept
                    // as the file's description.
                    if (!string.IsNullOrEmpty(webServiceReplyError) && (file.WebServiceReplyCode == (int)ResponseCodeEnum.OperationCanceledByUser))
                    {
                        file.ErrorDescription = webServiceReplyError.Trim();
                    }
                    
                    // A successful valid part that names a connected file still on disk is merged
                    // into that file, and its own file is deleted. If the connected file is gone
                    // from disk, the part is recorded as a result instead. If it is not in Files
                    // at all, nothing is recorded.
                    if (GlobalSettings.SplitFailedRecords && !isRecursiveCall)
                    {
                        if (!string.IsNullOrWhiteSpace(file.ConnectedFileId))
                        {
                            var connectedFile = Files.Values.FirstOrDefault(x => x.Id == file.ConnectedFileId);
                            if (connectedFile != null)
                            {
                                if (File.Exists(connectedFile.FullFileName))
                                {
                                    AddRootObjectsToOrFromConnectedFile(postOfficeEnvironmentType, file, file.PostOfficeTransaction, isValidateOnly, previousDispositionFlag, true, false);
                                }
                                else
                                {
                                    FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                                }
                            }
                        }
                        else
                        {
                            FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                        }
                    }

                    // Invoice sending, moving to the sent folder and submission reporting happen
                    // only on real uploads.
                    if (!isValidateOnly)
                    {
                        if (!electronicMedicalInvoices.IsNullOrEmpty())
                        {
                            try
                            {
                                if (_lastElectronicMedicalInvoiceApiToken == null)
                                {
                                    _lastElectronicMedicalInvoiceApiToken = _electronicMedicalInvoiceApiInvoker.GetToken();
                                }
                                // With no usable token the invoices are not sent and the file on
                                // disk keeps its invoice details. The upload itself stays
                                // successful, with a warning as its description.
                                if (string.IsNullOrWhiteSpace(_lastElectronicMedicalInvoiceApiToken))
                                {
                                    LoggingService.Log.Error("DW Api token was necessary to send request, but it was empty or equal to null.");
                                    file.ErrorDescription = "WARNING: electronic medical invoices are not sent, as no access token was received.";
                                }
                                else
                                {
                                    _electronicMedicalInvoiceApiInvoker.SendElectronicMedicalInvoices(_lastElectronicMedicalInvoiceApiToken, electronicMedicalInvoices);

                                    // Once the invoices are sent, the file on disk is replaced by
                                    // the uploaded content, without invoice details, before it is
                                    // moved to the sent folder.
                                    File.WriteAllBytes(file.FullFileName, fileContent);
                                }
                            }
                            catch (Exception ex)
                            {
                                LoggingService.Log.Error(ex.ToString());
                                // An invoice failure never fails the upload. The file stays
                                // successful and carries a warning.
                                file.ErrorDescription = "WARNING: error while sending electronic medical invoices. " + ex.Message;
                            }
                        }

                        // A failed move marks the file fsFailed, but the returned status stays
                        // SUCCESS, so only file.Status reflects it.
                        if (MoveFileToSentFolder(file, out string newFileName) != GMessengerStatus.SUCCESS)
                        {
                            file.Status = GMFileStatus.fsFailed;
                        }
                        else if (!GMPostUploadFactory.GetPostUploadManager().ReportTransactionFileSubmitted(Path.GetFileName(file.FullFileName), newFileName, out string responseErrorMessage) && !string.IsNullOrEmpty(responseErrorMessage))
                        {
                            file.ErrorDescription = "WARNING: " + responseErrorMessage;
                        }
                    }
                }
                else
                {
                    // Splitting needs an error report from the service or a pre-validation report
                    // in file.Content, splitting turned on, a top-level call, and pre-validation
                    // allowing it.
                    if ((webServicesWrongDatasetByteContent != null || file.Content != null) && GlobalSettings.SplitFailedRecords && !isRecursiveCall && isSplitFailedPreValidationEnabled )
                    {
                        // The splitter always uses the default environment with a five-minute
                        // timeout, whatever environment is being uploaded.
                        var officeConnector = new CommonPostOfficeConnectorBuilder()
                            .ForPostOfficeEnvironmentType(GlobalSettings.DefaultPostOfficeEnvironment)
                            .SetTimeout(TimeSpan.FromMinutes(5))
                            .BuildWithCustomConnectivitySettings(GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings);
                        // The first login whose split returns any part ends this method. If no
                        // login yields a part, the file falls through to the plain failure
                        // handling below.
                        foreach (var login in logins)
                        {
                            var splitter = new TransactionSplitter(officeConnector, new XmlEnvironmentFactory());
                            // The valid part from pre-validation gets the file's transaction name,
                            // so parts written from it keep the original name.
                            if (originalFilePreValidationResult?.ValidPostOfficeTransaction != null)
                            {
                                originalFilePreValidationResult.ValidPostOfficeTransaction.TransactionFileName = file.PostOfficeTransaction.TransactionFileName;
                            }

                            // The pre-validated valid transaction is split when there is one.
                            // Otherwise the whole transaction is split.
                            var splitTransactionResponse = splitter.SplitTransaction(login, originalFilePreValidationResult?.ValidPostOfficeTransaction ?? file.PostOfficeTransaction);
                            if (splitTransactionResponse.FailedTransaction != null || splitTransactionResponse.ValidTransaction != null)
                            {
                                // When nothing is valid, any connected file's records are folded
                                // back into this transaction. The connected file is deleted from
                                // disk and from Files, and the whole set is re-sent as one file.
                                if (splitTransactionResponse.ValidTransaction == null)
                                {
                                    var connectedFile = Files.Values.FirstOrDefault(x => x.ConnectedFileId == file.Id);
                                    if (connectedFile != null)
                                    {
                                        AddRootObjectsToOrFromConnectedFile(postOfficeEnvironmentType, file, file.PostOfficeTransaction, isValidateOnly, previousDispositionFlag, false, true);
                                        File.Delete(connectedFile.FullFileName);
                                        Files.Remove(Files.First(x => x.Value == connectedFile).Key);
                                        AddElectronicMedicalInvoicesToTransaction(file.PostOfficeTransaction, electronicMedicalInvoices);
                                        ProcessSplitUpload(file, postOfficeEnvironmentType, postOfficeLogin, previousDispositionFlag, isValidateOnly, file.PostOfficeTransaction, xmlGeneratorFactory);
                                    }
                                    else
                                    {
                                        FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                                    }

                                    break;
                                }

                                // The failed part combines the records that pre-validation
                                // rejected with those the split rejected.
                                PostOfficeTransaction failedTransaction = null;

                                if (originalFilePreValidationResult?.FailedPostOfficeTransaction != null)
                                {
                                    failedTransaction = originalFilePreValidationResult.FailedPostOfficeTransaction;
                                }

                                if (splitTransactionResponse.FailedTransaction != null)
                                {
                                    if (originalFilePreValidationResult?.FailedPostOfficeTransaction == null)
                                    {
                                        failedTransaction = splitTransactionResponse.FailedTransaction;
                                    }
                                    else
                                    {
                                        // Both failed transactions must be
                                        // DohPostOfficeTransaction here. Any other type throws
                                        // InvalidCastException, which the outer catch turns into a
                                        // failed file.
                                        foreach (var rootObject in ((DohPostOfficeTransaction)splitTransactionResponse.FailedTransaction).RootObjects)
                                        {
                                            ((DohPostOfficeTransaction)failedTransaction).AddRootObject(rootObject);
                                        }
                                    }
                                }
                                
                                // A validate-only run of a file that names a connected file merges
                                // its valid records into that file instead of uploading them
                                // again. The failed part takes over this file's names.
                                if (!string.IsNullOrWhiteSpace(file.ConnectedFileId) && isValidateOnly)
                                {
                                    var connectedFile = Files.Values.FirstOrDefault(x => x.Id == file.ConnectedFileId);
                                    if (connectedFile != null && File.Exists(connectedFile.FullFileName))
                                    {
                                        AddRootObjectsToOrFromConnectedFile(postOfficeEnvironmentType, file, splitTransactionResponse.ValidTransaction, 
                                            isValidateOnly, previousDispositionFlag, true);
                                    }

                                    if (failedTransaction != null)
                                    {
                                        failedTransaction.TransactionFileName = file.PostOfficeTransaction.TransactionFileName;
                                        failedTransaction.TransactionOriginalFileName = file.PostOfficeTransaction.TransactionOriginalFileName;
                                    }
                                }
                                else
                                {
                                    // Otherwise the valid part replaces this file's transaction
                                    // under the same names. It is saved over the original file
                                    // with the invoices restored, then uploaded as a new result
                                    // entry.
                                    splitTransactionResponse.ValidTransaction.TransactionFileName = file.PostOfficeTransaction.TransactionFileName;
                                    splitTransactionResponse.ValidTransaction.TransactionOriginalFileName = file.PostOfficeTransaction.TransactionOriginalFileName;
                                    file.PostOfficeTransaction = splitTransactionResponse.ValidTransaction;

                                    AddElectronicMedicalInvoicesToTransaction(file.PostOfficeTransaction, electronicMedicalInvoices);

                                    SaveGmFile(postOfficeEnvironmentType, file);
                                    ProcessSplitUpload(file, postOfficeEnvironmentType, postOfficeLogin, previousDispositionFlag, isValidateOnly, splitTransactionResponse.ValidTransaction, xmlGeneratorFactory);
                                }

                                // A failed part goes to the file that already points to this one,
                                // if any. Otherwise it becomes a new file linked to the valid
                                // part, with the pre-validation report merged in only when
                                // pre-validation found failures.
                                if (failedTransaction != null)
                                {
                                    var connectedFile = Files.Values.FirstOrDefault(x => x.ConnectedFileId == file.Id);
                                    if (connectedFile != null)
                                    {
                                        AddRootObjectsToOrFromConnectedFile(postOfficeEnvironmentType, file, failedTransaction, isValidateOnly, previousDispositionFlag);
                                    }
                                    else
                                    {
                                        AddElectronicMedicalInvoicesToTransaction(failedTransaction, electronicMedicalInvoices);
                                        ProcessSplitUpload(file, postOfficeEnvironmentType, postOfficeLogin, previousDispositionFlag, isValidateOnly, failedTransaction, xmlGeneratorFactory,
                                            true,
                                            originalFilePreValidationResult?.FailedPostOfficeTransaction == null ? null : file.Content);
                                    }
                                }

                                // The original file reports failure even when its valid part was
                                // uploaded. Each part's own outcome is in FilesAfterSplit.
                                return GMessengerStatus.ERROR_FAILED_TO_UPLOAD_FILE;
                            }
                        }
                    }

                    // Split-related branches may already have recorded the file, so it is added
                    // only once.
                    if (GlobalSettings.SplitFailedRecords && !isRecursiveCall && !FilesAfterSplit.ContainsValue(file))
                    {
                        FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                    }

                    file.Status = GMFileStatus.fsFailed;
                    // The description comes from the service reply, or is empty when the reply
                    // gave none.
                    file.ErrorDescription = string.IsNullOrEmpty(webServiceReplyError) ? string.Empty : webServiceReplyError.Trim();
                    returnStatus = GMessengerStatus.ERROR_FAILED_TO_UPLOAD_FILE;
                }

                // With person-register updates on, a pre-validation report kept in file.Content is
                // merged with or replaces the service report.
                if ((webServicesWrongDatasetByteContent != null || file.Content != null) && !isRecursiveCall &&
                    GlobalSettings.UpdatePersonRegisterDetails)
                {
                    if (file.Content != null && webServicesWrongDatasetByteContent != null)
                    {
                        var tempContent = file.Content;
                        // file.Content is set to the service report before the merge, and the
                        // earlier content goes in as the second report. The merged CSV ends up
                        // both in file.Content and as the report to save.
                        file.Content = webServicesWrongDatasetByteContent;
                        webServicesWrongDatasetByteContent = MergeErrorReports(file, tempContent,
                            file.ErrorReportFileExtension == FileExtensionType.ZIP);
                    }
                    else if (webServicesWrongDatasetByteContent == null)
                    {
                        webServicesWrongDatasetByteContent = file.Content;
                    }
                }

                if (webServicesWrongDatasetByteContent == null) return returnStatus;
                   
                // DHA environments save the report as XML and all others as ZIP. This extension
                // also decides the zipping of later merges for the file.
                file.ErrorReportFileExtension = PostOfficeEnvironment.IsDhaEnvironment(postOfficeEnvironmentType)
                    ? FileExtensionType.XML : FileExtensionType.ZIP;
                // The SaveErrorReport status is not used. Its failures show only in the file's
                // ErrorDescription.
                SaveErrorReport(file, webServicesWrongDatasetByteContent);

                return returnStatus;
            }
            catch (Exception e)
            {
                if (GlobalSettings.SplitFailedRecords && !isRecursiveCall && !FilesAfterSplit.ContainsValue(file))
                {
                    FilesAfterSplit.Add(FilesAfterSplit.Count, file);
                }

                LoggingService.Log.Error(e.ToString());
                file.Status = GMFileStatus.fsFailed;
                file.ErrorDescription = e.Message + " Source: " + e.Source;
                return GMessengerStatus.ERROR_FAILED_TO_UPLOAD_FILE;
            }
        }

        /// <summary>
        /// Puts invoice details back onto claim root objects whose Id and ProviderId match an
        /// invoice's ClaimId and Provider. Transactions that are not ClaimSubmissionTransaction,
        /// and claims without a match, are left alone. For example, an invoice for claim C1 from
        /// provider P1 is attached only to root object C1 with provider P1.
        /// </summary>
        private void AddElectronicMedicalInvoicesToTransaction(PostOfficeTransaction transaction, IList<ElectronicMedicalInvoice> electronicMedicalInvoices)
        {
            if (!electronicMedicalInvoices.IsNullOrEmpty())
            {
                var claimSubmissionTransaction = transaction as ClaimSubmissionTransaction;
                if (claimSubmissionTransaction != null)
                {
                    foreach (var rootObject in claimSubmissionTransaction.RootObjects)
                    {
                        var electronicMedicalInvoice = electronicMedicalInvoices.FirstOrDefault(x =>
                            x.ClaimId == (string)rootObject.Id &&
                            x.Provider == (string)rootObject.ProviderId);

                        if (electronicMedicalInvoice != null)
                        {
                            rootObject.AddElectronicMedicalInvoice(electronicMedicalInvoice.PatientName, electronicMedicalInvoice.Email, electronicMedicalInvoice.Mobile, electronicMedicalInvoice.VatTrn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the messages already readable from the file with those parsed from the second
        /// report, and writes them out as one CSV. The second report is always unzipped first, so
        /// it must be zip content. The result is stored on file.Content as well as returned.
        /// </summary>
        private byte[] MergeErrorReports(GMFile file, byte[] personalProfileReport, bool isZipped = false)
        {
            IList<ValidationMessage> validationMessages = _validationReportCsvRepository.GetErrorMessages(file);
            var unzippedWebServicesReport = ZipArchivingManager.UnzipContent(personalProfileReport);
            var personalProfileValidationMessage =
                _validationReportCsvRepository.GetErrorMessages(
                     Path.GetFileName(file.FullFileName), unzippedWebServicesReport) ;
            foreach (var valMessage in personalProfileValidationMessage)
            {
                validationMessages.Add(valMessage);
            }

            byte[] csvContent = _validationReportCsvRepository.GetValidationReportAsCsv(validationMessages);
            if (isZipped)
            {
                // When zipped, the CSV is the only entry, named ErrorReport.csv.
                csvContent = ZipArchivingManager.ZipContent(csvContent, "ErrorReport.csv");
            }

            file.Content = csvContent;

            return csvContent;
        }

        /// <summary>
        /// Writes a split part to disk in the original file's folder, under the part's transaction
        /// file name, then uploads it as a recursive call and records it in FilesAfterSplit. When
        /// the part keeps the original's name, the original file is overwritten.
        /// </summary>
        private void ProcessSplitUpload(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string postOfficeLogin, Sourceable<string, DispositionFlagEnum> previousDispositionFlag, bool isValidateOnly, PostOfficeTransaction transaction, XmlGeneratorFactory xmlGenerator, bool addConnection = false, byte[] personalProfileErrorReport = null)
        {
            // The count before insertion is both the new file's Id and its key. With two entries
            // already present, the part becomes Id "2" under key 2.
            var i = FilesAfterSplit.Count;
            var transactionFile = Path.Combine(Path.GetDirectoryName(file.FullFileName), transaction.TransactionFileName);

            // The part is written with the pre-run flag, uploaded with the validation flag, and
            // left carrying the pre-run flag, the same swap UploadAllFiles does for top-level
            // files.
            Sourceable<string, DispositionFlagEnum> validDispositionFlag = default;
            if (isValidateOnly)
            {
                validDispositionFlag = transaction.DispositionFlag;
                transaction.DispositionFlag = previousDispositionFlag;
            }

            var content = xmlGenerator.GetPostOfficeFile(transaction, "VelriTia", null).Content;
            if (Path.GetExtension(transactionFile).ToLower() == ".zip")
            {
                content = ZipArchivingManager.ZipContent(content, Path.GetFileName(Path.ChangeExtension(transactionFile, ".xml")));
            }
            File.WriteAllBytes(transactionFile, content);

            // The part is loaded back from the file just written, so its GMFile reflects the
            // generated content.
            var newGmFile = GMFile.GetPostOfficeFile(i.ToString(CultureInfo.InvariantCulture), transactionFile, postOfficeEnvironmentType);
            if (isValidateOnly)
            {
                newGmFile.DispositionFlag = (DispositionFlagEnum)validDispositionFlag;
                newGmFile.PostOfficeTransaction.DispositionFlag = validDispositionFlag;
            }
            UploadFile(newGmFile, postOfficeEnvironmentType, postOfficeLogin, previousDispositionFlag, isValidateOnly, true);
            if (isValidateOnly)
            {
                newGmFile.DispositionFlag = (DispositionFlagEnum)previousDispositionFlag;
                newGmFile.PostOfficeTransaction.DispositionFlag = previousDispositionFlag;
            }

            // The part's report is merged with the pre-validation report, zipped if the original's
            // report extension is ZIP.
            if (personalProfileErrorReport != null)
            {
                MergeErrorReports(newGmFile, personalProfileErrorReport, file.ErrorReportFileExtension == FileExtensionType.ZIP);
            }

            // The failed part is linked to the valid part that took over this file's name, by its
            // Id in the result.
            if (addConnection)
            {
                // The valid part added earlier, when present, is the last result entry with the
                // original's path. When no such entry exists, the original file's Id is used.
                newGmFile.ConnectedFileId = FilesAfterSplit.Values.LastOrDefault(x => x.FullFileName == file.FullFileName)?.Id ?? file.Id;
            }

            FilesAfterSplit.Add(i, newGmFile);
        }

        /// <summary>
        /// Saves an upload report and returns a status. Every problem is appended to
        /// ErrorDescription, with a space or line break when text is already there, and
        /// ErrorReportFileName is cleared on failure.
        /// </summary>
        private GMessengerStatus SaveErrorReport(GMFile file, byte[] errorFileContent)
        {
            try
            {
                if (file.ErrorDescription == null)
                {
                    file.ErrorDescription = string.Empty;
                }

                // A null report cannot be saved, so the file gets ERROR_CANNOT_FIND_ERROR_REPORT
                // and an explanatory note.
                if (errorFileContent == null)
                {
                    if (!string.IsNullOrEmpty(file.ErrorDescription))
                    {
                        file.ErrorDescription += " ";
                    }

                    file.ErrorDescription += "The file does not have error report name.";
                    file.ErrorReportFileName = string.Empty;
                    return GMessengerStatus.ERROR_CANNOT_FIND_ERROR_REPORT;
                }

                // An existing report name is kept. A new one includes a GUID so repeated uploads
                // of the same file do not share a name.
                if (string.IsNullOrEmpty(file.ErrorReportFileName))
                {
                    file.ErrorReportFileName = Path.GetDirectoryName(file.FullFileName) + "\\" + ERROR_SUBFOLDER + "\\Upload Report for " + Path.GetFileName(file.FullFileName) + " " + Guid.NewGuid() + FileExtension.GetFileExtension(file.ErrorReportFileExtension);
                }

                // Empty only when the run folder was never set, as on calls that did not come
                // through UploadEClaimFiles.
                if (string.IsNullOrEmpty(m_strUploadingFolder))
                {
                    if (!string.IsNullOrEmpty(file.ErrorDescription))
                    {
                        file.ErrorDescription += " ";
                    }

                    file.ErrorDescription += "Folder where to store the error report is not specified.";
                    file.ErrorReportFileName = string.Empty;
                    return GMessengerStatus.ERROR_CANNOT_DOWNLOAD_ERROR_REPORT;
                }

                if (!IsGmLogicEnabled)
                {
                    string strDirectoryName = Path.GetDirectoryName(file.ErrorReportFileName);
                    if (!Directory.Exists(strDirectoryName))
                    {
                        Directory.CreateDirectory(strDirectoryName);
                    }

                    // The name returned by SaveFileFromByteArray replaces the planned one, so the
                    // file keeps the path actually written.
                    file.ErrorReportFileName = SaveFileFromByteArray(file.ErrorReportFileName, errorFileContent);
                }
                else
                {
                    // The report stays in memory for the caller, and no folder is created.
                    file.Content = errorFileContent;
                }

                return GMessengerStatus.SUCCESS;
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e.ToString());
                if (!string.IsNullOrEmpty(file.ErrorDescription))
                {
                    file.ErrorDescription += Environment.NewLine;
                }

                file.ErrorDescription += "Unexpected error occurred during error report downloading: " + e.Message + Environment.NewLine + " Source: " + e.Source;
                file.ErrorReportFileName = string.Empty;
                return GMessengerStatus.ERROR_CANNOT_SAVE_ERROR_REPORT;
            }
        }

        /// <summary>
        /// Moves an uploaded file into its sent folder under a timestamped name, and returns the
        /// bare new name through newFileName. On failure the name is null and the description
        /// explains that the upload itself probably went through.
        /// </summary>
        private GMessengerStatus MoveFileToSentFolder(GMFile file, out string newFileName)
        {
            try
            {
                if (!Directory.Exists(file.SentFolder))
                {
                    Directory.CreateDirectory(file.SentFolder);
                }

                // The prefix has second resolution. A file with the same name moved within the
                // same second targets an existing path, which makes File.Move throw and lands in
                // the catch below.
                newFileName = DateTime.Now.ToString(SENT_FILE_PREFIX_FORMAT) + Path.GetFileName(file.FullFileName);
                var newFilePath = file.SentFolder + newFileName;
                LoggingService.Log.Info($"Length of file name in sent folder is {newFilePath.Length} symbols. The full file name is {newFilePath}.");
                File.Move(file.FullFileName, newFilePath);
            }
            catch (Exception e)
            {
                LoggingService.Log.Error(e.ToString());
                newFileName = null;
                // The message makes clear that only the move failed, so the user does not upload
                // the file a second time.
                file.ErrorDescription = e.Message + " Source: " + e.Source + " NOTE: most likely the file is successfully uploaded to " + PostOfficeEnvironment.ServerName + ", but error occured when file is moved to different sub-folder.";
                file.ErrorReportFileName = string.Empty;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }

            return GMessengerStatus.SUCCESS;
        }
    }
}
