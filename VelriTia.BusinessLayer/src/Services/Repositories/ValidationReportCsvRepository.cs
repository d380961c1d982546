/*
 * Turns CSV validation reports into ValidationMessage lists, and turns such lists back into a CSV
 * report. It can read raw bytes or a GMFile, unzipping a ZIP report first. Each data row is read
 * through the injected column mapping, so a report field is found by its header text rather than
 * by a fixed position. When writing, the report is built only if at least one message is a warning
 * or a late error. It is returned as UTF-8 bytes, zipped into a single named entry when zipContent
 * is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galvelin.Common.Extensions;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Common.Templates;
using Galvelin.Connect;
using Galvelin.Connect.Services;
using GemBox.Spreadsheet;
using Galvelin.Common.Services.SpreadsheetService;
using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.Services.Repositories.Contracts;

namespace VelriTia.BusinessLayer.Services.Repositories
{
    public class ValidationReportCsvRepository : IValidationReportCsvRepository
    {
        /// <summary>
        /// Keys are the logical field names passed to GetColumnValueByType ("Transaction", "Type",
        /// "RuleId" and so on); values are the header captions looked up in the CSV. A key missing
        /// from the dictionary makes that field an empty string for every row.
        /// </summary>
        private readonly IDictionary<string, string> _reportMapping;
        
        /// <summary>
        /// Entry name used inside the ZIP when the caller gives none or only whitespace.
        /// </summary>
        private const string DEFAULT_CSV_ENTITY_NAME = "Validation Report";


        public ValidationReportCsvRepository(IDictionary<string, string> reportMapping)
        {
            // GemBox needs SetLicense before any ExcelFile.Load, so it is called here in the
            // constructor and not in the read methods.
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            _reportMapping = reportMapping;
        }

        public IList<ValidationMessage> GetErrorMessages(string fileName, byte[] fileContent)
        {
            var result = new List<ValidationMessage>();

            using (var stream = new MemoryStream(fileContent))
            {
                // Turning off number parsing keeps numeric-looking cells as their original text,
                // so an ID such as "00123" is not turned into 123.
                var loadOptions = LoadOptions.CsvDefault;
                loadOptions.ParseNumbers = false;
                ExcelWorksheet worksheet = ExcelFile.Load(stream, loadOptions).Worksheets[0];
                // The column map is built from this worksheet, and GetColumnValueByType uses it to
                // find a column's index from its header caption.
                WorksheetColumnMap columnMap = new WorksheetColumnMap(worksheet);
            
                // Row 0 holds the headers, so data starts at index 1; a file with only a header
                // row gives an empty list.
                for (var i = 1; i < worksheet.Rows.Count; i++)
                {
                    var transaction = GetColumnValueByType(worksheet.Rows[i], columnMap, "Transaction");
                    var type = GetColumnValueByType(worksheet.Rows[i], columnMap, "Type");
                    var ruleId = GetColumnValueByType(worksheet.Rows[i], columnMap, "RuleId");
                    var objectName = GetColumnValueByType(worksheet.Rows[i], columnMap, "ObjectName");
                    var fieldName = GetColumnValueByType(worksheet.Rows[i], columnMap, "FieldName");
                    var fieldValue = GetColumnValueByType(worksheet.Rows[i], columnMap, "FieldValue");
                    var additionalReference = GetColumnValueByType(worksheet.Rows[i], columnMap, "AdditionalReference");
                    var errorText = GetColumnValueByType(worksheet.Rows[i], columnMap, "ErrorText");

                    // A missing or blank error text becomes "N/A", so every message carries some
                    // description even when the other fields are empty.
                    if (string.IsNullOrWhiteSpace(errorText))
                    {
                        errorText = "N/A";
                    }

                    // Rows are never filtered: a row with an unrecognised Type is still added,
                    // with ErrorTypeEnum.EMPTY.
                    result.Add(new ValidationMessage(ruleId, GetErrorType(type), errorText, objectName, fieldName, fieldValue)
                    {
                        AdditionalReference = additionalReference,
                        TransactionType = transaction.ToTransactionType(),
                        FileName = fileName
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// A null file gives an empty list rather than an exception.
        /// </summary>
        public IList<ValidationMessage> GetErrorMessages(GMFile file)
        {
            var result = new List<ValidationMessage>();

            if (file != null)
            {
                byte[] resultFileContent;

                if (file.ErrorReportFileExtension == FileExtensionType.ZIP)
                {
                    string fileName;
                    // The name of the unzipped entry is discarded; the messages take their
                    // FileName from the GMFile's own path.
                    resultFileContent = ZipArchivingManager.UnzipContent(file.Content, out fileName);
                }
                else
                {
                    resultFileContent = file.Content;
                }

                result.AddRange(GetErrorMessages(Path.GetFileName(file.FullFileName), resultFileContent));
            }

            return result;
        }

        public byte[] GetValidationReportAsCsv(IList<ValidationMessage> validationMessages, bool zipContent = false, string entityNameInZipArchive = null)
        {
            // A missing or empty list is rejected with an ArgumentException, unlike the case
            // below, which returns null.
            if (validationMessages.IsNullOrEmpty())
            {
                throw new ArgumentException("validationMessages");
            }

            // Null is returned when no message is a LATE_ERROR or a WARNING; for example, a list
            // of only EMPTY messages. Once one qualifying message exists, every message is
            // written, EMPTY ones included.
            if (validationMessages.All(x => x.ErrorType != ErrorTypeEnum.LATE_ERROR))
            {
                if (validationMessages.All(x => x.ErrorType != ErrorTypeEnum.WARNING))
                {
                    return null;
                }
            }

            // The eight header captions match, in order, the eight placeholders in the row format
            // below.
            var csvReport = new StringBuilder("Transaction,Type,RuleID,Object Name,HAAD Field,Field Value,Additional Reference,Error Text");
            csvReport.AppendLine();

            foreach (var message in validationMessages)
            {
                // Field Value and Error Text are always quoted, the other text fields when they
                // hold a comma, a quote or a line break; inner quotes are doubled, as CSV requires.
                csvReport.AppendLine(string.Format("{0},{1},{2},{3},{4},\"{5}\",{6},\"{7}\"", 
                    message.TransactionType.ToTransactionTypeAsString(),
                    message.ErrorType.ToErrorTypeAsString(),
                    ToCsvField(message.ValidationRuleId),
                    ToCsvField(message.OwnerObjectName),
                    ToCsvField(message.OwnerObjectPropertyName),
                    message.OwnerObjectPropertyValue?.ToString().Replace("\"", "\"\""),
                    ToCsvField(message.AdditionalReference),
                    message.ErrorDescription?.Replace("\"", "\"\"")));
            }

            // The report is encoded as UTF-8 from the built string.
            var csvReportBytes = Encoding.UTF8.GetBytes(csvReport.ToString());

            if (zipContent)
            {
                if (string.IsNullOrWhiteSpace(entityNameInZipArchive))
                {
                    entityNameInZipArchive = DEFAULT_CSV_ENTITY_NAME;
                }

                // The entry name is passed through GetCsvFileName before zipping, whether it came
                // from the caller or from the default.
                entityNameInZipArchive = FileExtension.GetCsvFileName(entityNameInZipArchive);

                csvReportBytes = ZipArchivingManager.ZipContent(csvReportBytes, entityNameInZipArchive);
            }

            return csvReportBytes;
        }

        /// <summary>
        /// Quoting follows CSV rules. A value holding a comma, quote, CR or LF is wrapped in quotes
        /// and its inner quotes are doubled, so a,b becomes "a,b". Other values are returned as
        /// they are, and null stays null, which string.Format writes as nothing.
        /// </summary>
        private static string ToCsvField(string value)
        {
            return value != null && value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        private ErrorTypeEnum GetErrorType(string type)
        {
            // The match ignores case through ToUpperInvariant, so "Warning" and "WARNING" both map
            // to WARNING. A CSV type of "ERROR" becomes LATE_ERROR, and null or any other text
            // becomes EMPTY.
            switch (type?.ToUpperInvariant())
            {
                case "WARNING":
                    return ErrorTypeEnum.WARNING;
                case "ERROR":
                    return ErrorTypeEnum.LATE_ERROR;
                default: 
                    return ErrorTypeEnum.EMPTY;
            }
        }

        private string GetColumnValueByType(ExcelRow row, WorksheetColumnMap columnMap, string type)
        {
            // An unmapped field gives string.Empty, while a mapped column with an empty cell gives
            // null below. Callers therefore see two different "no value" results.
            if (!_reportMapping.ContainsKey(type))
            {
                return string.Empty;
            }

            var val = row.Cells[columnMap.GetColumnIndex(_reportMapping[type], 1)].Value;
            if (val == null)
            {
                return null;
            }
            // Cell values are turned into text with the invariant culture and then trimmed of
            // surrounding whitespace.
            return val.ToInvariantString().Trim();
        }
    }
}
