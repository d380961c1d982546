// Stand-in for the Galvelin.Connect transaction model: the text conversions of its enums (a
// transaction type from a root element name or report text such as "Claim.Submission" and back,
// disposition flags to and from the header text, error types to report text).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvelin.Connect
{
    public static class TransactionTypeExtensions
    {
        private static readonly KeyValuePair<TransactionTypeEnum, string>[] Texts =
        {
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.ClaimSubmission, "Claim.Submission"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.RemittanceAdvice, "Remittance.Advice"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.PersonRegister, "Person.Register"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.PriorRequest, "Prior.Request"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.PriorAuthorization, "Prior.Authorization"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.Prescription, "Prescription.Request"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.MemberRegister, "Member.Register"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.ActualClaimsData, "Actual.Claims.Data"),
            new KeyValuePair<TransactionTypeEnum, string>(TransactionTypeEnum.ExecuteSp, "Execute.SP")
        };

        /// <summary>
        /// The transaction type named by a root element name ("Claim.Submission", also with an XML
        /// namespace in braces) or by an enum name ("ClaimSubmission", "CC"), case-insensitive.
        /// Anything else, null included, gives NULL.
        /// </summary>
        public static TransactionTypeEnum ToTransactionType(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return TransactionTypeEnum.NULL;
            }

            string name = text.Trim();
            int brace = name.LastIndexOf('}');
            if (name.StartsWith("{", StringComparison.Ordinal) && brace > 0)
            {
                name = name.Substring(brace + 1);
            }

            foreach (var pair in Texts)
            {
                if (string.Equals(pair.Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Key;
                }
            }

            string compact = name.Replace(".", string.Empty).Replace(" ", string.Empty);
            foreach (string enumName in Enum.GetNames(typeof(TransactionTypeEnum)))
            {
                if (string.Equals(enumName, compact, StringComparison.OrdinalIgnoreCase))
                {
                    return (TransactionTypeEnum)Enum.Parse(typeof(TransactionTypeEnum), enumName);
                }
            }

            return TransactionTypeEnum.NULL;
        }

        /// <summary>
        /// The text of a transaction type ("Claim.Submission"); NULL gives the empty string, and
        /// several ORed types give their texts joined by ", ".
        /// </summary>
        public static string ToTransactionTypeAsString(this TransactionTypeEnum transactionType)
        {
            if (transactionType == TransactionTypeEnum.NULL)
            {
                return string.Empty;
            }

            foreach (var pair in Texts)
            {
                if (pair.Key == transactionType)
                {
                    return pair.Value;
                }
            }

            var parts = Texts.Where(pair => (transactionType & pair.Key) == pair.Key).Select(pair => pair.Value).ToList();
            return parts.Count > 0 ? string.Join(", ", parts) : transactionType.ToString();
        }
    }

    public static class DispositionFlagExtensions
    {
        /// <summary>
        /// The header text of a disposition flag: NEW, PRODUCTION, TEST, VALIDATE, INTERMEDIATE;
        /// NULL gives the empty string.
        /// </summary>
        public static string ToDispositionFlagAsString(this DispositionFlagEnum dispositionFlag)
        {
            switch (dispositionFlag)
            {
                case DispositionFlagEnum.New:
                    return "NEW";
                case DispositionFlagEnum.PRODUCTION:
                    return "PRODUCTION";
                case DispositionFlagEnum.PRODUCTION_TEST:
                    return "TEST";
                case DispositionFlagEnum.ValidateState:
                    return "VALIDATE";
                case DispositionFlagEnum.IntermediateState:
                    return "INTERMEDIATE";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The disposition flag of a header text (see ToDispositionFlagAsString) or of an enum name,
        /// case-insensitive. Null, empty or unknown text gives NULL.
        /// </summary>
        public static DispositionFlagEnum ToDispositionFlag(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return DispositionFlagEnum.NULL;
            }

            string value = text.Trim().ToUpperInvariant().Replace(" ", "_");
            switch (value)
            {
                case "NEW":
                    return DispositionFlagEnum.New;
                case "PRODUCTION":
                    return DispositionFlagEnum.PRODUCTION;
                case "TEST":
                case "PRODUCTION_TEST":
                    return DispositionFlagEnum.PRODUCTION_TEST;
                case "VALIDATE":
                case "VALIDATESTATE":
                case "VALIDATE_STATE":
                    return DispositionFlagEnum.ValidateState;
                case "INTERMEDIATE":
                case "INTERMEDIATESTATE":
                case "INTERMEDIATE_STATE":
                    return DispositionFlagEnum.IntermediateState;
                default:
                    return DispositionFlagEnum.NULL;
            }
        }
    }

    public static class ErrorTypeExtensions
    {
        /// <summary>
        /// The report text of an error type: "Error" for LATE_ERROR, "Warning" for WARNING, empty
        /// for EMPTY.
        /// </summary>
        public static string ToErrorTypeAsString(this ErrorTypeEnum errorType)
        {
            switch (errorType)
            {
                case ErrorTypeEnum.LATE_ERROR:
                    return "Error";
                case ErrorTypeEnum.WARNING:
                    return "Warning";
                default:
                    return string.Empty;
            }
        }
    }
}
