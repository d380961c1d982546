using System;
using System.IO;
using System.Text;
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
            SettingsFiles.Reset();
            GlobalSettings.ConnectivitySettingsRepository.ReadFromRepository();
            GlobalSettings.IsKsaVersion = false;
            GlobalSettings.SplitFailedRecords = false;
            GlobalSettings.CalculateClaimedAmounts = false;
            GlobalSettings.ReplaceTransactionDate = false;
            GlobalSettings.UpdatePersonRegisterDetails = false;
            GlobalSettings.DefaultVatForClaimSubmission = null;
            GlobalSettings.DefaultVatForPersonRegister = null;
            GlobalSettings.DefaultPostOfficeEnvironment = PostOfficeEnvironmentTypeEnum.Prod;
            WorkFolder = NewFolder();
            GlobalSettings.FileDirectory = WorkFolder;
            Environment.SetEnvironmentVariable("POST_OFFICE_DIR", NewFolder());
        }

        protected string WorkFolder { get; }

        protected static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "velritia-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        protected static PostOfficeLogin StoreLogin(PostOfficeEnvironmentTypeEnum environment, string name, string licenses)
        {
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
            return GMessengerFactory.CreateUploadMessengerObject(LicenseManager(), out _);
        }

        protected string WriteFile(string name, string content)
        {
            var path = Path.Combine(WorkFolder, name);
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
            foreach (var activityNet in activityNets.Length == 0 ? new[] { net } : activityNets)
            {
                activities.Append($"<Activity><ID>{id}-A</ID><Net>{activityNet}</Net></Activity>");
            }

            return $"<Claim><ID>{id}</ID><ProviderID>{provider}</ProviderID>" +
                   (string.IsNullOrEmpty(payer) ? "" : $"<PayerID>{payer}</PayerID>") +
                   $"<Gross>{net}</Gross><PatientShare>0</PatientShare>" +
                   (string.IsNullOrEmpty(net) ? "" : $"<Net>{net}</Net>") +
                   $"<Encounter><FacilityID>{facility}</FacilityID><Start>01/03/2024 09:00</Start></Encounter>{activities}</Claim>";
        }

        protected static string Transaction(string root, string sender, string receiver, params string[] records)
        {
            return $"<{root}><Header><SenderID>{sender}</SenderID><ReceiverID>{receiver}</ReceiverID>" +
                   $"<TransactionDate>01/03/2024 10:00</TransactionDate><RecordCount>{records.Length}</RecordCount>" +
                   $"<DispositionFlag>PRODUCTION</DispositionFlag></Header>{string.Concat(records)}</{root}>";
        }

        protected static string Claims(string sender, string receiver, params string[] claims)
        {
            return Transaction("Claim.Submission", sender, receiver, claims);
        }
    }
}
