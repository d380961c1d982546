/*
 * Checks the CSV validation report that ValidationReportCsvRepository writes and reads, and the
 * licence checks ValidationManager makes for each post office environment. The report tests
 * round-trip a fixed pair of messages through both plain and zipped CSV. The licence test uses one
 * stored Haad login for MF100 and fresh files that have no content.
 */
using System;
using System.Collections.Generic;
using Galvelin.Connect;
using VelriTia.BusinessLayer;
using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.Services;
using VelriTia.BusinessLayer.Services.Repositories;
using Xunit;

namespace VelriTia.Tests.Messenger
{
    public class ValidationTests : MessengerTest
    {
        /// <summary>
        /// One repository, built with the Shafafiya field mapper, serves every test here.
        /// </summary>
        private static readonly ValidationReportCsvRepository Repository = new ValidationReportCsvRepository(Constants.FIELD_TYPE_BY_FIELD_VALUE_SHAFAFIYA_MAPPER);

        /// <summary>
        /// The first message puts double quotes into both its description and its value, to
        /// exercise CSV quoting. The second has an empty description and a value with leading
        /// zeros, and sets neither a reference nor a transaction type.
        /// </summary>
        private static List<ValidationMessage> Messages()
        {
            return new List<ValidationMessage>
            {
                new ValidationMessage("R1", ErrorTypeEnum.LATE_ERROR, "Payer \"A9\" is unknown", "Claim", "PayerID", "A\"9")
                {
                    AdditionalReference = "Claim C1, record 1",
                    TransactionType = TransactionTypeEnum.ClaimSubmission
                },
                new ValidationMessage("R2", ErrorTypeEnum.WARNING, "", "Activity", "Net", "0010")
            };
        }

        [Fact]
        public void ReportIsReadBackAsWritten()
        {
            var plain = Repository.GetErrorMessages("claims.xml", Repository.GetValidationReportAsCsv(Messages()));
            // The zipped read goes through the GMFile overload, with the report flagged as ZIP.
            // The file name there comes from the path /in/claims.xml, so both reads are expected
            // to give claims.xml.
            var zipped = Repository.GetErrorMessages(new GMFile("0", "D100", "INS001", DateTime.Now, 1, "PRODUCTION", "/in/claims.xml")
            {
                Content = Repository.GetValidationReportAsCsv(Messages(), true),
                ErrorReportFileExtension = FileExtensionType.ZIP
            });

            foreach (var read in new[] { plain, zipped })
            {
                Assert.Equal(2, read.Count);
                Assert.Equal("R1", read[0].ValidationRuleId);
                Assert.Equal(ErrorTypeEnum.LATE_ERROR, read[0].ErrorType);
                Assert.Equal("Payer \"A9\" is unknown", read[0].ErrorDescription);
                Assert.Equal("PayerID", read[0].OwnerObjectPropertyName);
                Assert.Equal("A\"9", read[0].OwnerObjectPropertyValue);
                Assert.Equal("Claim C1, record 1", read[0].AdditionalReference);
                Assert.Equal(TransactionTypeEnum.ClaimSubmission, read[0].TransactionType);
                Assert.Equal("claims.xml", read[0].FileName);
                // Order is kept, the leading zeros of 0010 survive, and the empty description
                // comes back as N/A.
                Assert.Equal(ErrorTypeEnum.WARNING, read[1].ErrorType);
                Assert.Equal("0010", read[1].OwnerObjectPropertyValue);
                Assert.Equal("N/A", read[1].ErrorDescription);
            }
        }

        [Fact]
        public void ReportNeedsAnErrorOrAWarning()
        {
            // An empty list throws, while a list holding only an EMPTY message gives null rather
            // than a report.
            Assert.Throws<ArgumentException>(() => Repository.GetValidationReportAsCsv(new List<ValidationMessage>()));
            Assert.Null(Repository.GetValidationReportAsCsv(new List<ValidationMessage>
            {
                new ValidationMessage(ErrorTypeEnum.EMPTY, "note", "Claim", "ID", "C1")
            }));
        }

        [Fact]
        public void UnlicensedCopyChecksOnlyShafafiyaEnvironments()
        {
            StoreLogin(PostOfficeEnvironmentTypeEnum.Haad, "clinic", "MF100");
            var validation = new ValidationManager(UploadManager().LicenseManager);
            // Each call makes a new file, so a status set by one check cannot carry into the next.
            GMFile File() => new GMFile("0", "MF100", "A001", DateTime.Now, 1, "PRODUCTION", "/in/claims.xml");

            var upload = File();
            // The file has no content, so the Haad upload check and the Moh download check both
            // fail on the transaction type.
            Assert.Equal(GMessengerStatus.ERROR_UNEXPECTED_ERROR, validation.ValidateUpload(upload, PostOfficeEnvironmentTypeEnum.Haad));
            Assert.Equal("Transaction type cannot be identified.", upload.ErrorDescription);
            Assert.Equal(GMFileStatus.fsFailed, upload.Status);

            var download = File();
            Assert.Equal(GMessengerStatus.ERROR_UNEXPECTED_ERROR, validation.ValidateDownload(download, PostOfficeEnvironmentTypeEnum.Moh));
            Assert.True(download.IsValidationFailed);

            var search = File();
            // The Jafza search check fails on the licence instead, naming both sender and receiver
            // because neither is licensed.
            Assert.Equal(GMessengerStatus.ERROR_LICENSE_INVALID, validation.ValidateSearch(search, PostOfficeEnvironmentTypeEnum.Jafza));
            Assert.Equal(GMFileStatus.fsFailedUnlicensed, search.Status);
            Assert.Equal("This transaction has Header.SenderID = 'MF100' and Header.ReceiverID = 'A001'. Both of them are not licensed for this copy of VelriTia.", search.ErrorDescription);

            var elsewhere = File();
            // In Test and DhaTest both checks pass and leave the status at fsNone.
            Assert.Equal(GMessengerStatus.SUCCESS, validation.ValidateUpload(elsewhere, PostOfficeEnvironmentTypeEnum.Test));
            Assert.Equal(GMessengerStatus.SUCCESS, validation.ValidateSearch(elsewhere, PostOfficeEnvironmentTypeEnum.DhaTest));
            Assert.Equal(GMFileStatus.fsNone, elsewhere.Status);
        }
    }
}
