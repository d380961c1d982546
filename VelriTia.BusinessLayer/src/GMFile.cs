using System;
using System.IO;
using System.Text;
using System.Xml.Linq;

using Galvelin.Common.Services;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;
using Galvelin.Connect.Services;
using Galvelin.Connect.Services.Dha.Repositories;
using Galvelin.Connect.Services.Repositories.Xml;
using Galvelin.Connect.Transactions;
using VelriTia.BusinessLayer.Entities;
using Galvelin.Connect.Aladdin.Services.Xml.Repositories;
using Galvelin.Connectivity.Core.Settings.Logins;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// A file locally stored.
    /// </summary>
    public class GMFile : PostOfficeFile
    {
        #region Variables

        /// <summary>
        /// Maximal length of the file path.
        /// </summary>
        public const Int32 MAX_FILE_NAME_LENGTH = 260;

        /// <summary>
        /// Maximal length of the folder name where the file is stored.
        /// </summary>
        public const Int32 MAX_FOLDER_NAME_LENGTH = 248;

        /// <summary>
        /// Reference to the parent file collection.
        /// </summary>
        private FileCollection _parentFileCollection;

        /// <summary>
        /// Represents credentials to connect to post office website.
        /// </summary>
        private PostOfficeLogin _login;

        private string _fullFileName;
        private string _tempFullFileName;
        private string _fileURI;
        private bool _isDownloaded;
        private GMFileStatus _status;
        /// <summary>
        /// The reply code stays at -100 until a web service reply is stored.
        /// </summary>
        private int _webServiceReplyCode = -100;
        private string _errorReportFileName;
        private string _errorDescription;
        private string m_strDRGFileName;
        private string _drgAuditFileName;
        private string _drgReportFileName;
        private bool _toDownload;
        #endregion

        #region Properties

        public string ConnectedFileId { get; set; }

        /// <summary>
        /// Parent file collection.
        /// </summary>
        internal FileCollection ParentFileCollection
        {
            get { return _parentFileCollection; }
            set { _parentFileCollection = value; }
        }

        /// <summary>
        /// A file ID on post office website.
        /// </summary>
        public string PostOfficeFileId { get; set; }

        /// <summary>
        /// Represents credentials to connect to post office website.
        /// </summary>
        public PostOfficeLogin Login
        {
            get { return _login; }
        }

        /// <summary>
        /// Is this file selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Full file name.
        /// </summary>
        public string FullFileName
        {
            get
            {
                return _fullFileName;
            }
            set
            {
                // A null or empty value is ignored and the previous name is kept.
                if (string.IsNullOrEmpty(value))
                    return;

                // Paths shorter than 260 characters are stored unchanged.
                if (value.Length < MAX_FILE_NAME_LENGTH)
                {
                    _fullFileName = value;
                    return;
                }

                string strFileName = Path.GetFileName(value);
                // The folder part keeps its trailing separator, because only the file name length
                // is removed.
                string strFolderName = value.Substring(0, (value.Length - strFileName.Length));

                // Folder name is too long
                if (strFolderName.Length >= MAX_FOLDER_NAME_LENGTH)
                {
                    throw new Exception(string.Format("Folder name must be less than 248 symbols. " + 
                                                      "Your folder name is '{0}'. " +
                                                      "Folder name length is '{1}' symbols.",
                                                      strFolderName, strFolderName.Length));
                }

                // This is how many characters must go to bring the path to 259. For example, a
                // 270-character path gives 11.
                int nNewFileNameLength = value.Length - (MAX_FILE_NAME_LENGTH - 1);
                string strFileNameWithoutExtension = Path.GetFileNameWithoutExtension(strFileName);
                string strExtension = Path.GetExtension(strFileName);

                // If the name without its extension cannot absorb the cut and the "~", the setter
                // throws.
                if (strFileNameWithoutExtension.Length <= nNewFileNameLength)
                {
                    // File name is too long
                    throw new Exception(string.Format("File name is too long. " +
                                                      "File name: '{0}'. " +
                                                      "File name length: '{1}' symbols. " +
                                                      "Folder name: '{2}'. " +
                                                      "Folder name length: '{3}' symbols.",
                                                      strFileName, strFileName.Length,
                                                      strFolderName, strFolderName.Length));
                }

                // The stem loses one more character than needed to make room for "~". For 270
                // characters, 12 are cut and 1 is added, which leaves 259.
                strFileName = strFileNameWithoutExtension.Substring(0,
                                                                    (strFileNameWithoutExtension.Length -
                                                                     (nNewFileNameLength)) - 1) + "~" + strExtension;

                _fullFileName = Path.Combine(strFolderName, strFileName);
            }
        }

        /// <summary>
        /// Sent to post office folder name.
        /// </summary>
        public string SentFolder { get; set; }

        /// <summary>
        /// Full temporary file name.
        /// </summary>
        public string TempFullFileName
        {
            get
            {
                return _tempFullFileName;
            }
            set
            {
                _tempFullFileName = value;
            }
        }

        /// <summary>
        /// Temporary folder of the file collection.
        /// </summary>
        public string TemporalFolder
        {
            get
            {
                // There is no temporary folder when the file has no parent collection or the
                // collection's directory is blank.
                if (_parentFileCollection == null)
                {
                    return null;
                }

                if (string.IsNullOrWhiteSpace(_parentFileCollection.TemporalDirectory))
                {
                    return null;
                }

                return _parentFileCollection.TemporalDirectory;
            }
        }

        /// <summary>
        /// File URI on the post office.
        /// </summary>
        public string FileURI
        {
            get
            {
                return _fileURI;
            }
            set
            {
                _fileURI = value;
            }
        }

        /// <summary>
        /// Flag which indicates whether file is downloaded.
        /// Will be true when file is downloaded.
        /// Will be false when file is searched but not yet downloaded.
        /// </summary>
        public bool IsDownloaded
        {
            get
            {
                return _isDownloaded;
            }
            set
            {
                _isDownloaded = value;
            }
        }

        /// <summary>
        /// File status.
        /// </summary>
        public GMFileStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Web service reply code.
        /// </summary>
        public Int32 WebServiceReplyCode
        {
            get
            {
                return _webServiceReplyCode;
            }
            set
            {
                _webServiceReplyCode = value;
            }
        }

        /// <summary>
        /// Error description for the file.
        /// </summary>
        public string ErrorDescription
        {
            get
            {
                return _errorDescription;
            }
            set
            {
                _errorDescription = value;
            }
        }

        /// <summary>
        /// Error report file name after a file is validated.
        /// </summary>
        public string ErrorReportFileName
        {
            get { return _errorReportFileName; }
            set { _errorReportFileName = value; }
        }

        /// <summary>
        /// DRG file name generated after a file is uploaded and validated.
        /// </summary>
        public string DRGFileName
        {
            get { return m_strDRGFileName; }
            set { m_strDRGFileName = value; }
        }

        /// <summary>
        /// DRG Audit Data file name generated after a file is uploaded and validated.
        /// </summary>
        public string DRGAuditFileName
        {
            get { return _drgAuditFileName; }
            set { _drgAuditFileName = value; }
        }

        /// <summary>
        /// DRG Report file name generated after a file is uploaded and validated.
        /// </summary>
        public string DRGReportFileName
        {
            get { return _drgReportFileName; }
            set { _drgReportFileName = value; }
        }

        /// <summary>
        /// To download
        /// </summary>
        public bool ToDownload
        {
            get { return _toDownload; }
            set { _toDownload = value; }
        }

        /// <summary>
        /// A flag which indicates whether file wasn't valid at the moment of the search
        /// </summary>
        public bool IsValidationFailed { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of the file.
        /// </summary>
        /// <param name="fileId">File identifyer.</param>
        /// <param name="senderId">Sender identifyer.</param>
        /// <param name="receiverId">Receiver identifyer.</param>
        /// <param name="transactionDate">Date of the transaction.</param>
        /// <param name="recordCount">Number of file records.</param>
        /// <param name="dispositionFlag">File disposition flag (Production / Test).</param>
        /// <param name="fullFileName">Full file name.</param>
        /// <param name="fileUri">File URI.</param>
        /// <param name="login">Login credentials.</param>
        public GMFile(string fileId, string senderId, string receiverId, DateTime transactionDate, Int32 recordCount,
                      string dispositionFlag, string fullFileName, string fileUri, PostOfficeLogin login)
        {
            base.Id = fileId;
            base.SenderId = senderId;
            base.ReceiverId = receiverId;
            base.TransactionDate = transactionDate;
            base.RecordCount = recordCount;
            // The disposition text is converted to the base class flag here, so a null argument is
            // handled by that conversion.
            base.DispositionFlag = dispositionFlag.ToDispositionFlag();
            // Initialize also sets the status to fsNone, so every new file starts without a
            // status.
            Initialize(fullFileName);
            _fileURI = fileUri;
            _login = login;
        }

        /// <summary>
        /// Initializes an instance of the file.
        /// </summary>
        /// <param name="fileId">File identifyer.</param>
        /// <param name="senderId">Sender identifyer.</param>
        /// <param name="receiverId">Receiver identifyer.</param>
        /// <param name="transactionDate">Date of the transaction.</param>
        /// <param name="recordCount">Number of file records.</param>
        /// <param name="dispositionFlag">File disposition flag (Production / Test).</param>
        /// <param name="fullFileName">Full file name.</param>
        public GMFile(string fileId, string senderId, string receiverId, DateTime transactionDate, Int32 recordCount,
                      string dispositionFlag, string fullFileName)
        {
            base.Id = fileId;
            base.SenderId = senderId;
            base.ReceiverId = receiverId;
            base.TransactionDate = transactionDate;
            base.RecordCount = recordCount;
            base.DispositionFlag = dispositionFlag.ToDispositionFlag();
            Initialize(fullFileName);
        }

        /// <summary>
        /// Sets the full file name and resets the file status.
        /// </summary>
        /// <param name="strFullFileName">Full file name.</param>
        private void Initialize(string strFullFileName)
        {
            _fullFileName = strFullFileName;
            _status = GMFileStatus.fsNone;
        }

        #endregion

        #region Methods

        public static GMFile GetPostOfficeFile(string fileId, string fullFileName,
                                               PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            // A missing or empty path and a file that does not exist both give null instead of an
            // exception.
            if (string.IsNullOrEmpty(fullFileName))
            {
                return null;
            }

            if (!File.Exists(fullFileName))
            {
                return null;
            }

            byte[] fileContent = File.ReadAllBytes(fullFileName);

            TransactionFactoryManager transactionFactoryManager;
            // The KSA setting takes precedence over the environment type. The environment decides
            // between the two other factories only when it is off.
            if (GlobalSettings.IsKsaVersion)
            {
                transactionFactoryManager = new KsaXmlRepositoryFactory();
            }
            else
            {
                if (PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType))
                {
                    transactionFactoryManager = new XmlRepositoryFactory();
                }
                else
                {
                    transactionFactoryManager = new DhaXmlRepositoryFactory();
                }
            }

            PostOfficeTransaction postOfficeTransaction = transactionFactoryManager.GetTransaction(fileContent, fullFileName);
            // Content that the chosen factory cannot read as a transaction gives null.
            if (postOfficeTransaction == null)
            {
                return null;
            }

            // A missing header date becomes DateTime.MinValue, and a missing record count becomes
            // 0.
            return new GMFile(fileId,
                              (string)postOfficeTransaction.SenderId,
                              (string)postOfficeTransaction.ReceiverId,
                              postOfficeTransaction.TransactionDate.Value ?? DateTime.MinValue,
                              postOfficeTransaction.HeaderRecordCount.Value.GetValueOrDefault(),
                              postOfficeTransaction.DispositionFlag.Value.ToDispositionFlagAsString(),
                              fullFileName)
            {
                PostOfficeTransaction = postOfficeTransaction
            };
        }

        public static bool IsMemberRegisterTransaction(byte[] fileContent)
        {
            // Null content is not a member register. A zip's single entry is read; other content
            // that is not valid XML makes Load throw.
            if (fileContent == null)
            {
                return false;
            }

            if (fileContent.Length > 3 && fileContent[0] == 'P' && fileContent[1] == 'K' && fileContent[2] == 3 && fileContent[3] == 4)
            {
                fileContent = ZipArchivingManager.UnzipContent(fileContent);
            }

            XDocument xmlDocument;
            using (var streamReader = new MemoryStream(fileContent))
            {
                xmlDocument = XDocument.Load(streamReader);
            }

            // Only the root element name decides the type. A document without a root gives null
            // and so returns false.
            TransactionTypeEnum? transactionType = xmlDocument.Root?.Name.ToString().ToTransactionType();
            return transactionType is TransactionTypeEnum.MemberRegister;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~GMFile()
        {
            // The temporary copy is deleted when the object is finalized. Errors are swallowed
            // because an exception must not escape a finalizer.
            if (!string.IsNullOrEmpty(_tempFullFileName))
            {
                if (File.Exists(_tempFullFileName))
                {
                    try
                    {
                        File.Delete(_tempFullFileName);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Compares this file with the file parameter.
        /// Returns true if files are the same.
        /// </summary>
        /// <param name="fileToCompareWith">File to compare with.</param>
        public bool IsEqual(GMFile fileToCompareWith)
        {
            // For each field, null and empty count as equal. Otherwise the values must match
            // exactly, with case mattering.
            if (string.IsNullOrEmpty(base.Id))
            {
                if (!string.IsNullOrEmpty(fileToCompareWith.Id))
                    return false;
            }
            else
            {
                if (string.IsNullOrEmpty(fileToCompareWith.Id))
                    return false;

                if (base.Id != fileToCompareWith.Id)
                    return false;
            }

            // Files are equal only when Id, FullFileName, SenderId and ReceiverId all match.
            // Status and other fields are ignored.
            if (string.IsNullOrEmpty(this.FullFileName))
            {
                if (!string.IsNullOrEmpty(fileToCompareWith.FullFileName))
                    return false;
            }
            else
            {
                if (string.IsNullOrEmpty(fileToCompareWith.FullFileName))
                    return false;

                if (this.FullFileName != fileToCompareWith.FullFileName)
                    return false;
            }

            if (string.IsNullOrEmpty(base.SenderId))
            {
                if (!string.IsNullOrEmpty(fileToCompareWith.SenderId))
                    return false;
            }
            else
            {
                if (string.IsNullOrEmpty(fileToCompareWith.SenderId))
                    return false;

                if (base.SenderId != fileToCompareWith.SenderId)
                    return false;
            }

            if (string.IsNullOrEmpty(base.ReceiverId))
            {
                if (!string.IsNullOrEmpty(fileToCompareWith.ReceiverId))
                    return false;
            }
            else
            {
                if (string.IsNullOrEmpty(fileToCompareWith.ReceiverId))
                    return false;

                if (base.ReceiverId != fileToCompareWith.ReceiverId)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gets short description of the file.
        /// </summary>
        /// <returns>Short description of the file.</returns>
        public string GetShortDescription()
        {
            var shortDescription = new StringBuilder();

            shortDescription.Append("File ID: '");
            // Only null shows as "N/A". An empty value is printed empty between the quotes.
            shortDescription.Append(Id == null ? "N/A" : Id);

            shortDescription.Append("'; File Name: '");
            shortDescription.Append(_fullFileName == null ? "N/A" : _fullFileName);

            shortDescription.Append("'; Sender ID: '");
            shortDescription.Append(SenderId == null ? "N/A" : SenderId);

            shortDescription.Append("'; Receiver ID: '");
            shortDescription.Append(ReceiverId == null ? "N/A" : ReceiverId);

            shortDescription.Append("'");

            return shortDescription.ToString();
        }

        /// <summary>
        /// Check to see if a file has a credential.
        /// </summary>
        /// <returns>Flag which indicates file has a credential.</returns>
        public bool HasPostOfficeCredential()
        {
            // A file created without a login, or with a null one, has no credential.
            if (_login != null)
            {
                return true;
            }

            return false;
        }

        public FileExtensionType ErrorReportFileExtension { get; set; }

        #endregion
    }
}
