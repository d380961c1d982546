/*
 * Defines the result codes the business layer reports and a fixed table of validation-report
 * column titles. The codes come as two enums: a general status for an operation and a narrower
 * status for a single file. Both enums give every member an explicit number, so reordering or
 * inserting members does not renumber the existing ones.
 */
using System;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Enum defining the general messenger status codes. 
    /// </summary>
    public enum GMessengerStatus
    {
        /// <summary>
        /// Zero is the only success value; every other member is either the cancellation code or an
        /// ERROR_ code.
        /// </summary>
        SUCCESS = 0,
        CANCELLED_BY_USER = 1,
        ERROR_LICENSE_OBJECT_NOT_FOUND = 2,
        ERROR_LICENSE_INVALID = 3,
        ERROR_FILE_NOT_FOUND = 4,
        ERROR_FAILED_TO_UPLOAD_FILE = 5,
        ERROR_FILE_TOO_BIG = 6,
        ERROR_UNEXPECTED_ERROR = 7,
        ERROR_CANNOT_DOWNLOAD_ERROR_REPORT = 8,
        ERROR_CANNOT_FIND_ERROR_REPORT = 9,
        ERROR_CANNOT_SAVE_ERROR_REPORT = 10,
        ERROR_CANNOT_MOVE_FILE_TO_SENT_FOLDER = 11,
        ERROR_POST_OFFICE_CREDENTIALS_DO_NOT_EXIST = 12,
        ERROR_CANNOT_GET_LIST_OF_NEW_TRANSACTIONS = 13,
        ERROR_DOWNLOAD_FOLDER_DOES_NOT_EXIST = 14,
        ERROR_CANNOT_DOWNLOAD_FILE = 15,
        ERROR_CANNOT_FIND_FILE_DETAILS_TO_DOWNLOAD = 16,
        ERROR_CANNOT_GET_FILE_DOWNLOAD_LINK = 17,
        ERROR_FILE_DOWNLOAD_FAILED = 18,
        ERROR_FILE_ALREADY_EXISTS = 19,
        ERROR_FILE_ID_DUPLICATION = 20,
        ERROR_CANNOT_SET_FILE_AS_DOWNLOADED = 21,
        ERROR_CANNOT_CREATE_FOLDER_MANAGER = 22,
        ERROR_DRG_FILE_NOT_FOUND = 23,
        ERROR_INVALID_INPUT_PARAMETER = 24,
        ERROR_SETTINGS_VALIDATION_FAILED = 25,
        ERROR_POST_OFFICE_LOGIN_UNAVAILABLE = 26,
        /// <summary>
        /// The codes run from 0 to 27 without gaps, so the next new code would take 28.
        /// </summary>
        ERROR_FILE_OR_FOLDER_NAME_TOO_LONG = 27
    }

    /// <summary>
    /// File status codes.
    /// </summary>
    public enum GMFileStatus
    {
        /// <summary>
        /// At 0, fsNone is the value an unassigned GMFileStatus field holds by default.
        /// </summary>
        fsNone = 0,
        fsSuccess = 1,
        fsFailed = 2,
        fsFailedUnlicensed = 3
    }
}

namespace VelriTia.BusinessLayer
{
    using System.Collections.Generic;

    /// <summary>
    /// The mapping field's reference cannot be replaced, but it is a plain Dictionary, so lookups
    /// by logical field name are case-sensitive.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Maps the logical field names that ValidationReportCsvRepository reads to the column
        /// titles of the validation report, the same titles that GetValidationReportAsCsv writes.
        /// </summary>
        public static readonly IDictionary<string, string> FIELD_TYPE_BY_FIELD_VALUE_SHAFAFIYA_MAPPER = new Dictionary<string, string>
        {
            { "Transaction", "Transaction" },
            { "Type", "Type" },
            { "RuleId", "RuleID" },
            { "ObjectName", "Object Name" },
            { "FieldName", "HAAD Field" },
            { "FieldValue", "Field Value" },
            { "AdditionalReference", "Additional Reference" },
            { "ErrorText", "Error Text" }
        };
    }
}
