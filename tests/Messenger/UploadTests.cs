/*
 * Runs the upload manager end to end against the post office, one scenario per test. Each test
 * stores a login and writes a claim or member file into the work folder. It then passes the file
 * through Upload and checks three things: the returned status, the file's own status and where it
 * now lies, and what the post office holds for the receiver. Waiting reads that last part back
 * through PostOfficeConnectorWrapper. Each test stores its login before it uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Connect;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using VelriTia.BusinessLayer;
using VelriTia.BusinessLayer.Services;
using Xunit;

namespace VelriTia.Tests.Messenger
{
    public class UploadTests : MessengerTest
    {
        /// <summary>
        /// Wraps a single file as entry 0 of the dictionary the manager takes, passing null as the
        /// last argument. After the call the out parameter is set again from manager.Files[0]. That
        /// way the caller's assertions read the entry as the manager holds it once the upload is
        /// done, with its status, error text and report name.
        /// </summary>
        private GMessengerStatus Upload(PostOfficeEnvironmentTypeEnum environment, string path, out GMFile file)
        {
            file = GMFile.GetPostOfficeFile("0", path, environment);
            var manager = UploadManager();
            var status = manager.UploadEClaimFiles(new Dictionary<int, GMFile> { { 0, file } }, environment, null);
            file = manager.Files[0];
            return status;
        }

        /// <summary>
        /// Lists what waits on the post office for a receiver. It stores a login with the receiver
        /// as both of its last two arguments, then searches the Outbox for files not yet
        /// downloaded. The tests use it to prove that a file arrived exactly once, or that a
        /// refused one never did.
        /// </summary>
        private static IList<SearchFileMetaData> Waiting(PostOfficeEnvironmentTypeEnum environment, string receiver)
        {
            var login = StoreLogin(environment, receiver, receiver);
            return new PostOfficeConnectorWrapper()
                .SearchTransactions(login, new SearchingSettings(SendingDirectionEnum.Outbox, DownloadStatusEnum.NotDownloaded))
                .FoundedFiles;
        }

        [Fact]
        public void FactoryGivesTheManagersOnlyOnceALoginIsStored()
        {
            var licenseManager = LicenseManager();

            // Without a stored login, all three factory methods return null and report
            // ERROR_POST_OFFICE_CREDENTIALS_DO_NOT_EXIST.
            Assert.Null(GMessengerFactory.CreateUploadMessengerObject(licenseManager, out var upload));
            Assert.Null(GMessengerFactory.CreateDownloadMessengerObject(licenseManager, out var download));
            Assert.Null(GMessengerFactory.CreateDRGConversionMessengerObject(licenseManager, out var drg));
            Assert.All(new[] { upload, download, drg }, status => Assert.Equal(GMessengerStatus.ERROR_POST_OFFICE_CREDENTIALS_DO_NOT_EXIST, status));

            StoreLogin(PostOfficeEnvironmentTypeEnum.DhaTest, "clinic", "D100");

            Assert.NotNull(GMessengerFactory.CreateUploadMessengerObject(licenseManager, out upload));
            Assert.NotNull(GMessengerFactory.CreateDownloadMessengerObject(licenseManager, out download));
            Assert.NotNull(GMessengerFactory.CreateDRGConversionMessengerObject(licenseManager, out drg));
            Assert.All(new[] { upload, download, drg }, status => Assert.Equal(GMessengerStatus.SUCCESS, status));
            // The licence check has still failed at this point, so creating the managers does not
            // depend on a valid licence.
            Assert.False(licenseManager.LastValidationResult.IsValid);
        }

        [Fact]
        public void CleanClaimIsSentAndMovedToTheSentFolder()
        {
            StoreLogin(PostOfficeEnvironmentTypeEnum.DhaTest, "clinic", "D100");
            var path = WriteFile("claims.xml", Claims("D100", "INS001", Claim("C1", "INS001")));

            Assert.Equal(GMessengerStatus.SUCCESS, Upload(PostOfficeEnvironmentTypeEnum.DhaTest, path, out var file));

            Assert.Equal(GMFileStatus.fsSuccess, file.Status);
            // A successful upload moves the source out of the work folder. The copy lands in _Sent
            // Files under the receiver id, named with a prefix of digits for the date joined by
            // dashes, a space, and the time joined by underscores.
            Assert.False(File.Exists(path));
            var sent = Directory.GetFiles(Path.Combine(WorkFolder, "_Sent Files", "INS001")).Single();
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}_\d{2}_\d{2} claims\.xml$", Path.GetFileName(sent));
            // Single also proves that the claim was delivered exactly once, by sender D100 with
            // one record.
            var stored = Waiting(PostOfficeEnvironmentTypeEnum.DhaTest, "INS001").Single();
            Assert.Equal("D100", stored.SenderId);
            Assert.Equal(1, stored.RecordCount);
        }

        [Fact]
        public void RefusedFileFailsWithItsErrorReport()
        {
            StoreLogin(PostOfficeEnvironmentTypeEnum.Test, "clinic", "MF100");
            // The second claim carries an empty payer, which the Test environment refuses with a
            // LATE_ERROR report.
            var path = WriteFile("claims.xml", Claims("MF100", "A001", Claim("C1"), Claim("C2", payer: "")));

            Assert.Equal(GMessengerStatus.ERROR_FAILED_TO_UPLOAD_FILE, Upload(PostOfficeEnvironmentTypeEnum.Test, path, out var file));

            Assert.Equal(GMFileStatus.fsFailed, file.Status);
            // A refused file stays where it was.
            Assert.True(File.Exists(path));
            // Backslashes are turned into forward slashes first, so that GetDirectoryName splits
            // the report path where '/' is the separator.
            Assert.Equal(Path.Combine(WorkFolder, "_Error Reports"), Path.GetDirectoryName(file.ErrorReportFileName.Replace('\\', '/')));
            // The report is stored zipped, so it is unzipped before the CSV repository parses it.
            var report = ZipArchivingManager.UnzipContent(File.ReadAllBytes(file.ErrorReportFileName));
            var messages = new VelriTia.BusinessLayer.Services.Repositories.ValidationReportCsvRepository(Constants.FIELD_TYPE_BY_FIELD_VALUE_SHAFAFIYA_MAPPER).GetErrorMessages("claims.xml", report);
            Assert.Contains(messages, m => m.ErrorType == ErrorTypeEnum.LATE_ERROR && m.OwnerObjectPropertyName == "PayerID" && m.AdditionalReference.Contains("C2"));
            Assert.Empty(Waiting(PostOfficeEnvironmentTypeEnum.Test, "A001"));
        }

        [Fact]
        public void UnlicensedCopyRefusesShafafiyaFilesBeforeSending()
        {
            StoreLogin(PostOfficeEnvironmentTypeEnum.Haad, "clinic", "MF100");
            var path = WriteFile("claims.xml", Claims("MF100", "A001", Claim("C1")));

            // MF100 is not licensed for this copy, so the Haad upload is stopped before anything
            // is sent. The file keeps its place and the receiver's Outbox stays empty.
            Assert.Equal(GMessengerStatus.ERROR_LICENSE_INVALID, Upload(PostOfficeEnvironmentTypeEnum.Haad, path, out var file));

            Assert.Equal(GMFileStatus.fsFailedUnlicensed, file.Status);
            Assert.Equal("Your transaction has Header.SenderID = 'MF100' that is not licensed for this copy of VelriTia.", file.ErrorDescription);
            Assert.True(File.Exists(path));
            Assert.Empty(Waiting(PostOfficeEnvironmentTypeEnum.Haad, "A001"));
        }

        [Fact]
        public void FileOverTheSizeLimitIsRefused()
        {
            StoreLogin(PostOfficeEnvironmentTypeEnum.DhaTest, "clinic", "D100");
            // Six million spaces inside an XML comment keep the claim well formed while pushing
            // the file past the size limit.
            var padding = "<!--" + new string(' ', 6000000) + "-->";
            var path = WriteFile("big.xml", Claims("D100", "INS001", Claim("C1", "INS001") + padding));

            Assert.Equal(GMessengerStatus.ERROR_FILE_TOO_BIG, Upload(PostOfficeEnvironmentTypeEnum.DhaTest, path, out var file));

            Assert.Equal(GMFileStatus.fsFailed, file.Status);
            Assert.Empty(Waiting(PostOfficeEnvironmentTypeEnum.DhaTest, "INS001"));
        }

        [Fact]
        public void MemberRegisterGoesThroughTheMembersConnector()
        {
            StoreLogin(PostOfficeEnvironmentTypeEnum.TestMembers, "insurer", "INS001");
            var member = "<Person><ID>P1</ID><Member><ID>M1</ID></Member></Person>";
            var content = Encoding.UTF8.GetBytes(Transaction("Member.Register", "INS001", "DHA", member));
            var path = Path.Combine(WorkFolder, "members.zip");
            // The member transaction goes up zipped, with members.xml as its single entry.
            File.WriteAllBytes(path, ZipArchivingManager.ZipContent(content, "members.xml"));

            Assert.Equal(GMessengerStatus.SUCCESS, Upload(PostOfficeEnvironmentTypeEnum.TestMembers, path, out var file));

            Assert.Equal(GMFileStatus.fsSuccess, file.Status);
            // The stored upload is looked for under POST_OFFICE_DIR/TestMembers, in all
            // subfolders. metadata.json entries are skipped, and Single requires exactly one other
            // file, whose name must start with MemberRegister_.
            var stored = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("POST_OFFICE_DIR"), "TestMembers"), "*", SearchOption.AllDirectories);
            Assert.StartsWith("MemberRegister_", Path.GetFileName(stored.Single(x => Path.GetFileName(x) != "metadata.json")));
        }
    }
}
