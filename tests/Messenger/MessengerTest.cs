/*
 * Gives the messenger tests a common starting point and a set of helpers. The constructor resets
 * the static GlobalSettings and the stored logins. It then points the work folder and the
 * POST_OFFICE_DIR environment variable at fresh temporary folders. Helpers build claim and
 * person-register XML as strings, write it into the work folder and hand the paths to a
 * GMUploadManager made through GMessengerFactory. After an upload, StoredFiles and Stored read
 * back what landed under POST_OFFICE_DIR, opening a zip entry when asked, and Xml parses those
 * bytes for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Galvelin.Common.Licensing.Services.Contracts;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;
using Galvelin.Connectivity.Core.Settings.Logins;
using VelriTia.BusinessLayer;
using VelriTia.Tests.Settings;

namespace VelriTia.Tests.Messenger
{
    /// <summary>
    /// Each test starts with no stored login, the messenger options off, an empty post office
    /// folder and an empty working folder.
    /// </summary>
    public abstract class MessengerTest
    {
        protected MessengerTest()
        {
            // Settings are reset and reread before the flags below are set, so the repository
            // holds no login left by an earlier test; StoreLogin adds to this same repository.
            SettingsFiles.Reset();
            GlobalSettings.ConnectivitySettingsRepository.ReadFromRepository();
            // GlobalSettings is static and shared between tests, so every flag a test may switch
            // on is set back here; otherwise a test that turns on SplitFailedRecords would carry
            // it into the next one.
            GlobalSettings.IsKsaVersion = false;
            GlobalSettings.SplitFailedRecords = false;
            GlobalSettings.CalculateClaimedAmounts = false;
            GlobalSettings.ReplaceTransactionDate = false;
            GlobalSettings.UpdatePersonRegisterDetails = false;
            GlobalSettings.DefaultVatForClaimSubmission = null;
            GlobalSettings.DefaultVatForPersonRegister = null;
            GlobalSettings.DefaultPostOfficeEnvironment = PostOfficeEnvironmentTypeEnum.Prod;
            // FileDirectory points at this test's own folder, so output written under it, such as
            // the _Original copy checked by the split test, cannot mix with another test's files.
            WorkFolder = NewFolder();
            GlobalSettings.FileDirectory = WorkFolder;
            // The post office folder is known only through this variable; StoredFiles reads it
            // back, and the profile tests put PersonalProfiles.xml into it.
            Environment.SetEnvironmentVariable("POST_OFFICE_DIR", NewFolder());
        }

        protected string WorkFolder { get; }

        protected static string NewFolder()
        {
            // The N format gives 32 hex digits with no dashes, so each call creates a new, empty
            // folder under the temp path.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velritia-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        protected static PostOfficeLogin StoreLogin(PostOfficeEnvironmentTypeEnum environment, string name, string licenses)
        {
            // Only environment, name and licenses vary between tests; every login gets the same
            // password.
            var login = new PostOfficeLogin(environment, name, "pw").SetLicenses(licenses);
            GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Add(login);
            GlobalSettings.ConnectivitySettingsRepository.SaveToRepository();
            return login;
        }

        protected static ILicenseManager LicenseManager()
        {
            return new GMessengerFactory().CreateLicenseManager();
        }

        protected static GMUploadManager UploadManager()
        {
            // The factory's second result is discarded; the tests use only the manager.
            return GMessengerFactory.CreateUploadMessengerObject(LicenseManager(), out _);
        }

        protected string WriteFile(string name, string content)
        {
            var path = Path.Combine(WorkFolder, name);
            // UTF-8 without a byte order mark, so stored bytes decoded with Encoding.UTF8 can
            // equal the written string exactly; with a mark, the decoded text would start with
            // U+FEFF and the byte-for-byte comparisons would fail.
            File.WriteAllText(path, content, new UTF8Encoding(false));
            return path;
        }

        /// <summary>
        /// A claim record: ID, provider, payer, amounts, one encounter and one activity per net.
        /// An empty payer or net leaves the element out.
        /// </summary>
        protected static string Claim(string id, string payer = "A001", string net = "100", string provider = "MF100", string facility = "MF100", params string[] activityNets)
        {
            var activities = new StringBuilder();
            // With no activity nets, one activity carries the claim's own net, so Claim("C1") has
            // a single activity of 100, while activityNets of 60 and 50 give two activities.
            foreach (var activityNet in activityNets.Length == 0 ? new[] { net } : activityNets)
            {
                activities.Append($"<Activity><ID>{id}-A</ID><Net>{activityNet}</Net></Activity>");
            }

            // Gross is always written from net, even when net is empty, so net: "" gives an empty
            // Gross, no Net element and an activity with an empty Net.
            return $"<Claim><ID>{id}</ID><ProviderID>{provider}</ProviderID>" +
                   (string.IsNullOrEmpty(payer) ? "" : $"<PayerID>{payer}</PayerID>") +
                   $"<Gross>{net}</Gross><PatientShare>0</PatientShare>" +
                   (string.IsNullOrEmpty(net) ? "" : $"<Net>{net}</Net>") +
                   $"<Encounter><FacilityID>{facility}</FacilityID><Start>01/03/2024 09:00</Start></Encounter>{activities}</Claim>";
        }

        protected static string Transaction(string root, string sender, string receiver, params string[] records)
        {
            // RecordCount is the number of records passed, so it matches the body even when a test
            // repeats a claim ID.
            return $"<{root}><Header><SenderID>{sender}</SenderID><ReceiverID>{receiver}</ReceiverID>" +
                   $"<TransactionDate>01/03/2024 10:00</TransactionDate><RecordCount>{records.Length}</RecordCount>" +
                   $"<DispositionFlag>PRODUCTION</DispositionFlag></Header>{string.Concat(records)}</{root}>";
        }

        protected static string Claims(string sender, string receiver, params string[] claims)
        {
            return Transaction("Claim.Submission", sender, receiver, claims);
        }

        protected static GMUploadManager Upload(PostOfficeEnvironmentTypeEnum environment, bool isValidateOnly, params string[] paths)
        {
            // The key and the file ID both come from files.Count before the add, so the paths are
            // numbered 0, 1, 2 in the order given, with matching key and ID.
            var files = new Dictionary<int, GMFile>();
            foreach (string path in paths)
            {
                files.Add(files.Count, GMFile.GetPostOfficeFile(files.Count.ToString(CultureInfo.InvariantCulture), path, environment));
            }

            GMUploadManager manager = UploadManager();
            manager.UploadEClaimFiles(files, environment, null, isValidateOnly);
            return manager;
        }

        protected static IList<string> StoredFiles()
        {
            // Every subfolder is searched and each metadata.json is left out, so the list holds
            // only transaction files, and an empty list means nothing was stored.
            return Directory.GetFiles(Environment.GetEnvironmentVariable("POST_OFFICE_DIR"), "*", SearchOption.AllDirectories)
                            .Where(x => Path.GetFileName(x) != "metadata.json").ToList();
        }

        /// <summary>The bytes the post office holds under the name; with an entry name, that entry of the zip.</summary>
        protected static byte[] Stored(string name, string zipEntry)
        {
            // Single throws when the name is missing or stored more than once, so each lookup also
            // checks that the file was stored exactly once.
            byte[] content = File.ReadAllBytes(StoredFiles().Single(x => Path.GetFileName(x) == name));
            if (zipEntry == null)
            {
                return content;
            }

            using (var archive = new ZipArchive(new MemoryStream(content)))
            using (var entry = new MemoryStream())
            {
                // Entries are matched on Name, the part after any folder in the entry's path.
                archive.Entries.Single(x => x.Name == zipEntry).Open().CopyTo(entry);
                return entry.ToArray();
            }
        }

        /// <summary>
        /// Returns the root, so callers start at the transaction element, such as Claim.Submission,
        /// and reach its Header and records directly.
        /// </summary>
        protected static XElement Xml(byte[] content) => XDocument.Load(new MemoryStream(content)).Root;
    }
}
