/*
 * Runs GMUploadManager's upload options end to end. Covered are validate-only, splitting refused
 * records into _Failed files and folding them back, rewriting claim amounts, VAT and the
 * transaction date, keeping unchanged files byte for byte, and stripping invoice details. Each
 * test switches GlobalSettings flags, stores a login for provider MF100, writes XML built by the
 * MessengerTest helpers and uploads it. It then checks the GMFile list, the file left in the work
 * folder and what the post office folder holds. The private helpers at the end read claim IDs,
 * first element values and invariant-culture numbers out of the parsed XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Galvelin.Common.Services;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using VelriTia.BusinessLayer;
using Xunit;

namespace VelriTia.Tests.Messenger
{
    /// <summary>
    /// The upload options of GMUploadManager, end to end through the folder post office.
    /// </summary>
    public class UploadOptionsTests : MessengerTest
    {
        /// <summary>
        /// Used as the sender and the login license; it equals Claim's default provider and
        /// facility IDs, so every claim matches the login.
        /// </summary>
        private const string Provider = "MF100";

        [Theory]
        [InlineData(PostOfficeEnvironmentTypeEnum.Test)] // validate state
        [InlineData(PostOfficeEnvironmentTypeEnum.Prod)] // intermediate state
        public void ValidateOnly_ChecksTheFileWithoutStoringMovingOrChangingIt(PostOfficeEnvironmentTypeEnum environment)
        {
            GlobalSettings.ReplaceTransactionDate = true; // the file is rewritten on disk
            StoreLogin(environment, "user", Provider);
            string path = WriteFile("claims.xml", Claims(Provider, "A001", Claim("C1")));

            // The true argument is isValidateOnly.
            var manager = Upload(environment, true, path);

            Assert.Equal(GMFileStatus.fsSuccess, manager.Files[0].Status);
            Assert.Equal(DispositionFlagEnum.PRODUCTION, manager.Files[0].DispositionFlag);
            XElement onDisk = Xml(File.ReadAllBytes(path));
            Assert.Equal("PRODUCTION", Value(onDisk, "DispositionFlag"));
            Assert.NotEqual("01/03/2024 10:00", Value(onDisk, "TransactionDate"));
            // An empty post office folder shows that validation did not send the file.
            Assert.Empty(StoredFiles());
        }

        [Fact]
        public void SplitFailedRecords_SendsEachValidPartAndLinksItsRefusedRecordsToIt()
        {
            GlobalSettings.SplitFailedRecords = true;
            StoreLogin(PostOfficeEnvironmentTypeEnum.Prod, "user", Provider);
            // C2 has no PayerID and D2 has no Net, so each file has one refused record and at
            // least one valid one.
            string content = Claims(Provider, "A001", Claim("C1"), Claim("C2", payer: ""), Claim("C3"));
            string path = WriteFile("claims.xml", content);
            string second = WriteFile("more.xml", Claims(Provider, "A002", Claim("D1", payer: "A002"), Claim("D2", payer: "A002", net: "")));

            var manager = Upload(PostOfficeEnvironmentTypeEnum.Prod, false, path, second);

            // The untouched input is kept under _Original in the work folder before the file is
            // split.
            Assert.Equal(content, File.ReadAllText(Path.Combine(WorkFolder, "_Original", "claims.xml")));
            Assert.Equal(new[] { "C1", "C3" }, ClaimIds(Stored("claims.xml", null)));
            Assert.Equal(new[] { "D1" }, ClaimIds(Stored("more.xml", null)));
            // Each failed part is inserted right after its valid part with a _Failed suffix, so
            // two input files become four entries.
            Assert.Equal(new[] { "claims.xml", "claims_Failed.xml", "more.xml", "more_Failed.xml" }, manager.Files.Values.Select(x => Path.GetFileName(x.FullFileName)));
            Assert.Equal(new[] { GMFileStatus.fsSuccess, GMFileStatus.fsFailed, GMFileStatus.fsSuccess, GMFileStatus.fsFailed }, manager.Files.Values.Select(x => x.Status).ToArray());
            // A failed part points at the key of the valid part it came from: 0 for claims.xml,
            // and 2 for more.xml, which moves to position 2 once the first split adds an entry.
            Assert.Equal(new[] { null, "0", null, "2" }, manager.Files.Values.Select(x => x.ConnectedFileId));
            GMFile failed = manager.Files[3];
            Assert.Equal(new[] { "D2" }, ClaimIds(File.ReadAllBytes(failed.FullFileName)));
            Assert.True(File.Exists(failed.ErrorReportFileName));
        }

        [Fact]
        public void SplitFailedRecords_FoldsALinkedFailedFileBackWhenNothingIsValid()
        {
            GlobalSettings.SplitFailedRecords = true;
            StoreLogin(PostOfficeEnvironmentTypeEnum.Prod, "user", Provider);
            string path = WriteFile("claims.xml", Claims(Provider, "A001", Claim("C1", payer: "")));
            // Both files hold only claims without a PayerID, so the first has nothing valid left
            // to send.
            string failedPath = WriteFile("claims_Failed.xml", Claims(Provider, "A001", Claim("C2", payer: "")));
            var files = new Dictionary<int, GMFile>
            {
                [0] = GMFile.GetPostOfficeFile("0", path, PostOfficeEnvironmentTypeEnum.Prod),
                [1] = GMFile.GetPostOfficeFile("1", failedPath, PostOfficeEnvironmentTypeEnum.Prod)
            };
            // The link is set by hand the way a split sets it, so the failed file belongs to file
            // 0.
            files[1].ConnectedFileId = "0";
            var manager = UploadManager();

            manager.UploadEClaimFiles(files, PostOfficeEnvironmentTypeEnum.Prod, null);

            // The test expects the failed file's claim to be appended back into the original, the
            // failed file to be deleted and its entry to be dropped from the list.
            Assert.Equal(new[] { "C1", "C2" }, ClaimIds(File.ReadAllBytes(path)));
            Assert.False(File.Exists(failedPath));
            Assert.DoesNotContain(manager.Files.Values, x => x.FullFileName == failedPath);
        }

        [Fact]
        public void SplitFailedRecords_DoesNotSplitATransactionWithDuplicateClaimKeys()
        {
            GlobalSettings.SplitFailedRecords = true;
            StoreLogin(PostOfficeEnvironmentTypeEnum.Prod, "user", Provider);
            // C1 appears twice; the test expects the whole file to fail unchanged, with no split,
            // no _Failed file and nothing stored, even though only C2 lacks a payer.
            string path = WriteFile("claims.xml", Claims(Provider, "A001", Claim("C1"), Claim("C1"), Claim("C2", payer: "")));

            var manager = Upload(PostOfficeEnvironmentTypeEnum.Prod, false, path);

            GMFile file = Assert.Single(manager.Files.Values);
            Assert.Equal(GMFileStatus.fsFailed, file.Status);
            Assert.Equal(new[] { "C1", "C1", "C2" }, ClaimIds(File.ReadAllBytes(path)));
            Assert.Empty(StoredFiles());
            Assert.False(File.Exists(Path.Combine(WorkFolder, "claims_Failed.xml")));
        }

        [Fact]
        public void ContentRules_RewriteTheValuesOfClaimsAndPersonRegisters()
        {
            GlobalSettings.CalculateClaimedAmounts = true;
            GlobalSettings.DefaultVatForClaimSubmission = 0.05m;
            GlobalSettings.ReplaceTransactionDate = true;
            StoreLogin(PostOfficeEnvironmentTypeEnum.Test, "user", Provider);
            // C1 declares a net of 100 over activities of 60 and 50; C2 gets an earlier encounter
            // start, which the test expects to receive no VAT.
            string claims = Claims(Provider, "A001", Claim("C1", net: "100", activityNets: new[] { "60", "50" }),
                Claim("C2", net: "10").Replace("01/03/2024 09:00", "31/12/2017 09:00"));
            string zip = Path.Combine(WorkFolder, "claims.zip");
            // The claims go in as a zip with the entry claims.xml, and the stored zip is read back
            // through that entry.
            File.WriteAllBytes(zip, ZipArchivingManager.ZipContent(System.Text.Encoding.UTF8.GetBytes(claims), "claims.xml"));

            Assert.Equal(GMFileStatus.fsSuccess, Upload(PostOfficeEnvironmentTypeEnum.Test, false, zip).Files[0].Status);
            // Each upload reads the VAT defaults when it runs, so the claims get the claim rate
            // and the person register gets the register rate.
            GlobalSettings.DefaultVatForClaimSubmission = null;
            GlobalSettings.DefaultVatForPersonRegister = 0.05m;
            // The contract has a gross premium of 1200 and no premium fields, so each of them has
            // to be added.
            string person = WriteFile("person.xml", Transaction("Person.Register", Provider, "A001", Person("P1", "1200", "")));
            Assert.Equal(GMFileStatus.fsSuccess, Upload(PostOfficeEnvironmentTypeEnum.Test, false, person).Files[0].Status);

            XElement c = Xml(Stored("claims.zip", "claims.xml"));
            // The new transaction date must fall on the current date four hours ahead of UTC; the
            // time of day is not checked.
            Assert.Equal(DateTime.UtcNow.AddHours(4).Date, DateTime.ParseExact(Value(c, "TransactionDate"), "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture).Date);
            XElement c1 = c.Elements("Claim").First(), c2 = c.Elements("Claim").Last();
            // With calculation on, Net and Gross become the activity sum 60 + 50 = 110, and VAT is
            // 110 × 0.05 = 5.5.
            Assert.Equal(new[] { 110m, 110m, 5.5m }, new[] { "Net", "Gross", "VAT" }.Select(x => Number(c1, x)));
            // Activity VAT is each activity's net times 0.05: 60 gives 3 and 50 gives 2.5, each
            // with VATPercent 5.
            Assert.Equal(new[] { 3m, 2.5m }, c1.Elements("Activity").Select(x => Number(x, "VAT")));
            Assert.All(c1.Elements("Activity"), x => Assert.Equal(5m, Number(x, "VATPercent")));
            Assert.Empty(c2.Descendants("VAT"));
            XElement contract = Xml(Stored("person.xml", null)).Descendants("Contract").Single();
            // VAT on the collected premium is 596.72 × 0.05 = 29.836, rounded to 29.84.
            Assert.Equal(new[] { 596.72m, 29.84m, 5m }, new[] { "CollectedPremium", "VAT", "VATPercent" }.Select(x => Number(contract, x)));
        }

        [Fact]
        public void ContentRules_KeepTheBytesOfAFileWhoseValuesDoNotChange()
        {
            GlobalSettings.CalculateClaimedAmounts = true;
            GlobalSettings.DefaultVatForClaimSubmission = 0.05m;
            GlobalSettings.DefaultVatForPersonRegister = 0.05m;
            GlobalSettings.UpdatePersonRegisterDetails = true;
            var login = StoreLogin(PostOfficeEnvironmentTypeEnum.MohCustomTest, "user", Provider);
            login.PersonalProfile.Login = "profile";
            login.PersonalProfile.Password = "pw";
            // The profile exists for P1 but carries no fields, so the register update has nothing
            // to change.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("POST_OFFICE_DIR"), "PersonalProfiles.xml"), "<Profiles><Person><ID>P1</ID></Person></Profiles>");
            // The values already match what the rules produce: VAT 5 on a net of 100 at 5 percent,
            // and the premium figures of the previous test, so nothing should change.
            string claims = Claims(Provider, "A001", Claim("C1", net: "100").Replace("<Net>100</Net></Activity>", "<Net>100</Net><VAT>5</VAT><VATPercent>5</VATPercent></Activity>")
                .Replace("<PatientShare>0</PatientShare>", "<PatientShare>0</PatientShare><VAT>5</VAT>"));
            string person = Transaction("Person.Register", Provider, "A001", Person("P1", "1200", "<CollectedPremium>596.72</CollectedPremium><VAT>29.84</VAT><VATPercent>5</VATPercent>"));
            var paths = new[] { WriteFile("claims.xml", claims), WriteFile("person.xml", person) };

            var manager = Upload(PostOfficeEnvironmentTypeEnum.MohCustomTest, false, paths);

            Assert.All(manager.Files.Values, x => Assert.Equal(GMFileStatus.fsSuccess, x.Status));
            // The stored bytes are compared as text with the input, so re-serialising the file
            // would fail the test even with equal values.
            Assert.Equal(claims, System.Text.Encoding.UTF8.GetString(Stored("claims.xml", null)));
            Assert.Equal(person, System.Text.Encoding.UTF8.GetString(Stored("person.xml", null)));
        }

        [Fact]
        public void InvoiceDetails_AreTakenOutOfTheSentClaimsAndTheFailingInvoiceApiIsLogged()
        {
            var appender = new MemoryAppender();
            // The memory appender is added to the logging repository so the error raised during
            // the upload can be checked afterwards.
            BasicConfigurator.Configure(LoggingService.Log.Logger.Repository, appender);
            StoreLogin(PostOfficeEnvironmentTypeEnum.Test, "user", Provider);
            string invoice = "<ElectronicMedicalInvoice><PatientName>Ann</PatientName><Email>ann@example.com</Email></ElectronicMedicalInvoice></Claim>";
            // The invoice element is inserted just before C1's closing tag.
            string path = WriteFile("claims.xml", Claims(Provider, "A001", Claim("C1").Replace("</Claim>", invoice), Claim("C2")));

            // The appender is detached right after the upload, before any assertion can throw and
            // leave it attached.
            var manager = Upload(PostOfficeEnvironmentTypeEnum.Test, false, path);

            ((log4net.Repository.Hierarchy.Hierarchy)LoggingService.Log.Logger.Repository).Root.RemoveAppender(appender);
            Assert.Equal(GMFileStatus.fsSuccess, manager.Files[0].Status);
            // After a successful send, the source file is no longer in the work folder.
            Assert.False(File.Exists(path));
            XElement sent = Xml(Stored("claims.xml", null));
            Assert.Equal(2, sent.Elements("Claim").Count());
            Assert.Empty(sent.Descendants("ElectronicMedicalInvoice"));
            // The upload is expected to succeed while logging an error-level event about
            // decryption.
            Assert.Contains(appender.GetEvents(), x => x.Level == Level.Error && x.RenderedMessage.Contains("Decryption is not available"));
        }

        /// <summary>
        /// premiumFields is inserted right after GrossPremium inside the contract.
        /// </summary>
        private static string Person(string id, string grossPremium, string premiumFields)
        {
            return $"<Person><ID>{id}</ID><Member><ID>{id}-M</ID><Contract><RenewalDate>01/01/2020</RenewalDate>" +
                   $"<ExpiryDate>01/07/2020</ExpiryDate><GrossPremium>{grossPremium}</GrossPremium>{premiumFields}</Contract></Member></Person>";
        }

        /// <summary>
        /// Value takes the first ID below each claim, which is the claim's own ID because it comes
        /// before any activity ID.
        /// </summary>
        private static IList<string> ClaimIds(byte[] content) => Xml(content).Elements("Claim").Select(x => Value(x, "ID")).ToList();

        /// <summary>
        /// Searches every descendant, so from the root it also finds header values such as
        /// TransactionDate.
        /// </summary>
        private static string Value(XElement parent, string name) => parent.Descendants(name).First().Value;

        /// <summary>
        /// The invariant culture reads 5.5 with a dot on any machine; a missing element throws.
        /// </summary>
        private static decimal Number(XElement parent, string name) => decimal.Parse(parent.Element(name).Value, CultureInfo.InvariantCulture);
    }
}
