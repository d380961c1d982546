// Stand-in for the Galvelin.Connect transaction model: the enums of transaction types, disposition
// flags, error types, search directions, download statuses and file extensions. Names that stand
// for one thing are aliases of one value.
using System;

namespace Galvelin.Connect
{
    /// <summary>
    /// Transaction types. A flags enum, so that a search filter can OR several types; NULL (0) is
    /// "no type".
    /// </summary>
    [Flags]
    public enum TransactionTypeEnum
    {
        NULL = 0,
        ClaimSubmission = 1,
        RemittanceAdvice = 2,
        PersonRegister = 4,
        PriorRequest = 8,
        PriorAuthorization = 16,
        Prescription = 32,
        MemberRegister = 64,
        ActualClaimsData = 128,
        ExecuteSp = 256,

        Claim = ClaimSubmission,
        CC = ClaimSubmission,
        DoH_ClaimSubmission = ClaimSubmission,
        RCCI = RemittanceAdvice,
        RI = PersonRegister,
        DoH_PersonRegister = PersonRegister,
        CRCI = PriorRequest,
        PRCC = PriorAuthorization
    }

    /// <summary>
    /// Disposition flag of a transaction header. NULL is "not given".
    /// </summary>
    public enum DispositionFlagEnum
    {
        NULL = 0,
        New = 1,
        PRODUCTION = 2,
        PRODUCTION_TEST = 3,
        ValidateState = 4,
        IntermediateState = 5
    }

    /// <summary>
    /// Type of a validation message. etError is an alias of LATE_ERROR.
    /// </summary>
    public enum ErrorTypeEnum
    {
        EMPTY = 0,
        LATE_ERROR = 1,
        WARNING = 2,

        etError = LATE_ERROR
    }

    /// <summary>
    /// Direction of a post office search: Outbox holds the files waiting for the login, Inbox the
    /// files it sent.
    /// </summary>
    public enum SendingDirectionEnum
    {
        Inbox = 1,
        Outbox = 2
    }

    /// <summary>
    /// Download status filter of a post office search.
    /// </summary>
    public enum DownloadStatusEnum
    {
        All = 0,
        NotDownloaded = 1,
        Downloaded = 2
    }

    /// <summary>
    /// File extension kinds. Zip is an alias of ZIP.
    /// </summary>
    public enum FileExtensionType
    {
        Unknown = 0,
        XML = 1,
        ZIP = 2,
        CSV = 3,

        Zip = ZIP
    }
}
