// Stand-in for the Post Office server's record checks and error reports: each record needs its ID and
// each claim of a claim submission its PayerID and Net; failures are reported as the CSV that VelriTia's
// ValidationReportCsvRepository reads (Transaction,Type,RuleID,Object Name,HAAD Field,Field Value,
// Additional Reference,Error Text), zipped; for a DHA environment the same rows as plain XML (an
// ErrorReport element holding one Error element per row, with an element per column named as the
// column without spaces). "Additional Reference" names the record: "Record 3 (ID C-3)".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Connect;
using Galvelin.Connect.Transactions;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.Services
{
    /// <summary>
    /// One failed check of one record.
    /// </summary>
    public class RecordError
    {
        /// <summary>1-based position of the record in the transaction.</summary>
        public int RecordNumber { get; set; }
        public string RecordId { get; set; }
        public string RuleId { get; set; }
        public string ObjectName { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public string ErrorText { get; set; }
    }

    public static class TransactionChecker
    {
        public const string RULE_RECORD_ID = "PO-0001";
        public const string RULE_CLAIM_PAYER_ID = "PO-0002";
        public const string RULE_CLAIM_NET = "PO-0003";

        /// <summary>The failed checks of every record; empty when the transaction is clean.</summary>
        public static IList<RecordError> Check(PostOfficeTransaction transaction)
        {
            var errors = new List<RecordError>();
            bool isClaimSubmission = transaction.TransactionType.Value == TransactionTypeEnum.ClaimSubmission;
            int number = 0;
            foreach (TransactionRootObject record in transaction.Records)
            {
                number++;
                string id = record.Id.Value;
                if (string.IsNullOrWhiteSpace(id))
                {
                    errors.Add(NewError(number, record, RULE_RECORD_ID, "ID", id, "The " + record.ObjectName + " has no ID."));
                }

                if (!isClaimSubmission)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(record.PayerId.Value))
                {
                    errors.Add(NewError(number, record, RULE_CLAIM_PAYER_ID, "PayerID", record.PayerId.Value, "The claim has no PayerID."));
                }

                if (record.Net.Value == null)
                {
                    errors.Add(NewError(number, record, RULE_CLAIM_NET, "Net", record.Net.Source,
                        string.IsNullOrWhiteSpace(record.Net.Source) ? "The claim has no Net." : "The claim's Net is not a number."));
                }
            }

            return errors;
        }

        private static RecordError NewError(int number, TransactionRootObject record, string ruleId, string fieldName, string fieldValue, string errorText)
        {
            return new RecordError
            {
                RecordNumber = number,
                RecordId = string.IsNullOrWhiteSpace(record.Id.Value) ? null : record.Id.Value.Trim(),
                RuleId = ruleId,
                ObjectName = record.ObjectName,
                FieldName = fieldName,
                FieldValue = fieldValue,
                ErrorText = errorText
            };
        }
    }

    public static class ErrorReport
    {
        public const string ENTRY_NAME = "ErrorReport.csv";

        private static readonly string[] Columns = { "Transaction", "Type", "RuleID", "Object Name", "HAAD Field", "Field Value", "Additional Reference", "Error Text" };

        private const string ADDITIONAL_REFERENCE_COLUMN = "Additional Reference";

        private static readonly Regex RecordReference = new Regex(@"^\s*Record\s+([0-9]+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        /// <summary>The report of the errors (one row each, Type "Error"): zipped CSV, or plain XML when asXml is set.</summary>
        public static byte[] Create(TransactionTypeEnum transactionType, IEnumerable<RecordError> errors, bool asXml)
        {
            List<string[]> rows = errors.Select(error => new[]
            {
                transactionType.ToTransactionTypeAsString(), "Error", error.RuleId, error.ObjectName, error.FieldName, error.FieldValue,
                "Record " + error.RecordNumber.ToString(CultureInfo.InvariantCulture) + (error.RecordId == null ? string.Empty : " (ID " + error.RecordId + ")"),
                error.ErrorText
            }).ToList();
            if (asXml)
            {
                var report = new XElement("ErrorReport", rows.Select(row => new XElement("Error", Columns.Select((column, i) => new XElement(XmlName(column), row[i] ?? string.Empty)))));
                return Encoding.UTF8.GetBytes(report.ToString());
            }

            var csv = new StringBuilder(string.Join(",", Columns));
            csv.AppendLine();
            foreach (string[] row in rows)
            {
                // Field Value and Error Text are always quoted.
                csv.AppendLine(string.Join(",", row.Select((value, i) => Field(value, i == 5 || i == 7))));
            }

            return ZipArchivingManager.ZipContent(Encoding.UTF8.GetBytes(csv.ToString()), ENTRY_NAME);
        }

        /// <summary>
        /// The record numbers (1-based) that a report names in its Additional Reference column.
        /// The report may be zipped CSV, plain CSV or XML.
        /// </summary>
        public static ISet<int> GetFailedRecordNumbers(byte[] report)
        {
            var result = new HashSet<int>();
            if (report == null || report.Length == 0)
            {
                return result;
            }

            string text = Encoding.UTF8.GetString(Galvelin.Connect.Services.ZipContent.IsZip(report) ? ZipArchivingManager.UnzipContent(report) : report).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            IList<IList<string>> rows = text.StartsWith("<", StringComparison.Ordinal) ? ParseXml(text) : ParseCsv(text);
            if (rows.Count == 0)
            {
                return result;
            }

            int column = rows[0].Select(x => x.Trim()).ToList().FindIndex(x => string.Equals(x, ADDITIONAL_REFERENCE_COLUMN, StringComparison.OrdinalIgnoreCase));
            if (column < 0)
            {
                return result;
            }

            foreach (IList<string> row in rows.Skip(1))
            {
                Match match = column < row.Count ? RecordReference.Match(row[column]) : Match.Empty;
                if (match.Success)
                {
                    result.Add(int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
                }
            }

            return result;
        }

        private static string XmlName(string column) => column.Replace(" ", string.Empty);

        /// <summary>The rows of an XML report, after a header row of the column titles.</summary>
        private static IList<IList<string>> ParseXml(string text)
        {
            var rows = new List<IList<string>> { Columns };
            rows.AddRange(XElement.Parse(text).Elements().Select(row => (IList<string>)Columns.Select(column => row.Element(XmlName(column))?.Value ?? string.Empty).ToList()));
            return rows;
        }

        private static string Field(string value, bool alwaysQuoted)
        {
            value = value ?? string.Empty;
            bool quoted = alwaysQuoted || value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0;
            return quoted ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>Rows of CSV text: commas separate fields, quoted fields may hold commas, doubled quotes and line breaks.</summary>
        private static IList<IList<string>> ParseCsv(string text)
        {
            var rows = new List<IList<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        inQuotes = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }

                    row.Add(field.ToString());
                    field.Clear();
                    if (row.Any(x => x.Length > 0))
                    {
                        rows.Add(row);
                    }

                    row = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
            }

            row.Add(field.ToString());
            if (row.Any(x => x.Length > 0))
            {
                rows.Add(row);
            }

            return rows;
        }
    }
}
