/*
 * Tests the services reached through an upload or through the connector wrapper. These are the
 * personal profile lookup behind UpdatePersonRegisterDetails, the error report written when the
 * DhaTest environment refuses a record, and adding a DRG code to a stored claim. Each test stores
 * logins and writes files through the MessengerTest helpers, then runs an upload or calls
 * PostOfficeConnectorWrapper. It then checks the GMFile statuses, the error reports and what
 * landed in the post office folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using VelriTia.BusinessLayer;
using VelriTia.BusinessLayer.Services;
using Xunit;

namespace VelriTia.Tests.Messenger
{
    /// <summary>
    /// The services behind the post office that the stand-ins replace: the DoH personal profile
    /// service, the DHA error report and the DRG service.
    /// </summary>
    public class StandInServiceTests : MessengerTest
    {
        [Fact]
        public void UpdatePersonRegisterDetails_TakesAKnownPersonsProfileAndFailsAnUnknownPerson()
        {
            GlobalSettings.UpdatePersonRegisterDetails = true;
            // Both logins share environment and license; only the second is given profile
            // credentials.
            StoreLogin(PostOfficeEnvironmentTypeEnum.MohCustomTest, "other", "MF100"); // no profile credentials
            var login = StoreLogin(PostOfficeEnvironmentTypeEnum.MohCustomTest, "user", "MF100");
            login.PersonalProfile.Login = "profile";
            login.PersonalProfile.Password = "pw";
            // The profiles file holds only K1, so U1 has no profile to find.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("POST_OFFICE_DIR"), "PersonalProfiles.xml"),
                "<Profiles><Person><ID>K1</ID><FirstName>Ann</FirstName><Nationality>Emirati</Nationality></Person></Profiles>");

            // Upload numbers the files 0 and 1 in this order, so Files[0] is the known person and
            // Files[1] the unknown one.
            var manager = Upload(PostOfficeEnvironmentTypeEnum.MohCustomTest, false, Person("known.xml", "K1"), Person("unknown.xml", "U1"));

            Assert.Equal(GMFileStatus.fsSuccess, manager.Files[0].Status);
            XElement person = Xml(Stored("known.xml", null)).Element("Person");
            // The test expects the profile's first name to replace the one Person writes, and the
            // profile's nationality to be added.
            Assert.Equal(new[] { "Ann", "Emirati" }, new[] { "FirstName", "Nationality" }.Select(x => person.Element(x).Value));
            Assert.Equal(GMFileStatus.fsFailed, manager.Files[1].Status);
            // The error report is a zip; it is unzipped and decoded as UTF-8 before the message is
            // searched.
            string report = Encoding.UTF8.GetString(ZipArchivingManager.UnzipContent(File.ReadAllBytes(manager.Files[1].ErrorReportFileName)));
            Assert.Contains("No personal profile is known for the person ID U1.", report);
        }

        [Fact]
        public void DhaRefusal_SavesAnXmlReportThatTheSplitterReads()
        {
            GlobalSettings.SplitFailedRecords = true;
            StoreLogin(PostOfficeEnvironmentTypeEnum.DhaTest, "clinic", "D100");

            // C2 is written without a PayerID; with SplitFailedRecords on, the test expects only
            // C1 to be stored and a second, failed entry for C2.
            var manager = Upload(PostOfficeEnvironmentTypeEnum.DhaTest, false, WriteFile("claims.xml", Claims("D100", "INS001", Claim("C1", "INS001"), Claim("C2", payer: ""))));

            Assert.Equal("C1", Xml(Stored("claims.xml", null)).Element("Claim").Element("ID").Value);
            GMFile failed = manager.Files[1];
            Assert.Equal(GMFileStatus.fsFailed, failed.Status);
            // The report is expected as plain XML rather than a zip, holding exactly one Error
            // that names the missing field and the claim.
            Assert.EndsWith(".xml", failed.ErrorReportFileName);
            XElement error = XDocument.Parse(File.ReadAllText(failed.ErrorReportFileName)).Root.Elements("Error").Single();
            Assert.Equal("PayerID", error.Element("HAADField").Value);
            Assert.Contains("C2", error.Element("AdditionalReference").Value);
        }

        [Fact]
        public void AddDrgToEClaim_RecordsTheDrgOnAStoredClaimAndRefusesAnUnknownClaimOrANonHaadLogin()
        {
            var login = StoreLogin(PostOfficeEnvironmentTypeEnum.Haad, "clinic", "MF100");
            var dha = StoreLogin(PostOfficeEnvironmentTypeEnum.DhaTest, "clinic", "D100");
            var wrapper = new PostOfficeConnectorWrapper();
            // The claims are uploaded straight through the wrapper with the Haad login, bypassing
            // GMUploadManager, so C1 and C2 are both stored.
            wrapper.UploadTransaction(login, new UploadingSettings("claims.xml", Encoding.UTF8.GetBytes(Claims("MF100", "A001", Claim("C1"), Claim("C2")))));

            var added = wrapper.AddDrgToEClaim(login, new AddDrgRequest { ClaimId = "C2", DrgCode = "D001" });
            var refused = wrapper.AddDrgToEClaim(login, new AddDrgRequest { ClaimId = "C9", DrgCode = "D001" });

            Assert.True(added.IsSuccess);
            // Casting a missing element to string gives null, so the expected list is C1 without a
            // DRG and C2 with D001.
            Assert.Equal(new[] { null, "D001" }, Xml(Stored("claims.xml", null)).Elements("Claim").Select(x => (string)x.Element("DRG")));
            Assert.False(refused.IsSuccess);
            Assert.Contains("C9", refused.ErrorMessage);
            // The same call with the DhaTest login is expected to throw InvalidCastException
            // rather than return a failed result.
            Assert.Throws<InvalidCastException>(() => wrapper.AddDrgToEClaim(dha, new AddDrgRequest { ClaimId = "C1" }));
        }

        private string Person(string name, string id)
        {
            // Writes a one-person Person.Register file with a fixed first name, so a profile can
            // be seen replacing it; the member ID is the person ID plus -M.
            return WriteFile(name, Transaction("Person.Register", "MF100", "A001", $"<Person><ID>{id}</ID><FirstName>Anne</FirstName><Member><ID>{id}-M</ID></Member></Person>"));
        }
    }
}
