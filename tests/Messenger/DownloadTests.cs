using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galvelin.Connect;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Services;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices.Entities;
using VelriTia.BusinessLayer;
using VelriTia.BusinessLayer.Services;
using Xunit;

namespace VelriTia.Tests.Messenger
{
    /// <summary>
    /// GMDownloadManager against the folder post office: files are sent by a sender's login and
    /// searched and downloaded by the logins of their receiver.
    /// </summary>
    public class DownloadTests : MessengerTest
    {
        /// <summary>
        /// Dha is the default environment of Search and Send.
        /// </summary>
        private const PostOfficeEnvironmentTypeEnum Dha = PostOfficeEnvironmentTypeEnum.Prod;
        private const PostOfficeEnvironmentTypeEnum Haad = PostOfficeEnvironmentTypeEnum.Haad;

        [Fact]
        public void Search_refuses_a_missing_inbox_and_a_bad_date_range()
        {
            StoreLogin(Haad, "payer", "A001");
            var manager = Downloader();
            var from = new DateTime(2024, 1, 1);

            // A missing inbox folder is reported with null filters, before any date check.
            Assert.Equal(GMessengerStatus.ERROR_DOWNLOAD_FOLDER_DOES_NOT_EXIST, manager.GetFileNamesToDownload(Path.Combine(WorkFolder, "missing"), null, Haad, null));
            // An end date before the start date is refused.
            Assert.Equal(GMessengerStatus.ERROR_INVALID_INPUT_PARAMETER, manager.GetFileNamesToDownload(WorkFolder, Filters(from: from, to: from.AddDays(-1)), Dha, null));
            // The same 101-day range is refused under Haad but accepted under Dha, so the range
            // rule depends on the environment.
            Assert.Equal(GMessengerStatus.ERROR_INVALID_INPUT_PARAMETER, manager.GetFileNamesToDownload(WorkFolder, Filters(from: from, to: from.AddDays(101)), Haad, null));
            Assert.Equal(GMessengerStatus.SUCCESS, manager.GetFileNamesToDownload(WorkFolder, Filters(from: from, to: from.AddDays(101)), Dha, null));
        }

        [Fact]
        public void Search_lists_each_waiting_file_once_under_the_first_login_that_found_it()
        {
            SendFourFiles();

            // claims-d.xml goes to INS09, a licence no stored login holds, so it is never found.
            // claims-a and request-c go to INS01, which both payers hold; each is listed once,
            // under payerA.
            var manager = Search(NewFolder());

            Assert.Equal(3, manager.TotalFoundFiles);
            Assert.Equal(new[] { "claims-a.xml:payerA", "claims-b.xml:payerB", "request-c.xml:payerA" },
                manager.Files.Values.Select(x => Path.GetFileName(x.FullFileName) + ":" + x.Login.Name).OrderBy(x => x));
        }

        [Fact]
        public void Search_applies_the_filters()
        {
            SendFourFiles();

            // INS02 is held only as a receiver of claims-b. DHA-F-1 is the sender licence of a, c
            // and d, and d is not visible at all.
            Assert.Equal(new[] { "claims-b.xml" }, Names(Filters(caller: "INS02")));
            Assert.Equal(new[] { "claims-a.xml", "request-c.xml" }, Names(Filters(partner: "DHA-F-1")));
            Assert.Equal(new[] { "request-c.xml" }, Names(Filters(priorRequests: true)));
            Assert.Equal(new[] { "claims-a.xml", "claims-b.xml" }, Names(Filters(name: "claims")));
            // Only claims-b had its date moved to 15/04/2024, which falls inside 10 to 15 April;
            // the others keep 01/03/2024.
            Assert.Equal(new[] { "claims-b.xml" }, Names(Filters(from: new DateTime(2024, 4, 10), to: new DateTime(2024, 4, 15))));
            // claims-b is the only file with two records. The others hold one each, which is why
            // max 1 returns a and c.
            Assert.Equal(new[] { "claims-b.xml" }, Names(Filters(min: 2)));
            Assert.Equal(new[] { "claims-a.xml", "request-c.xml" }, Names(Filters(max: 1)));
            // Nothing has been downloaded yet, so the Downloaded status matches no file.
            Assert.Empty(Names(Filters(status: DownloadStatusEnum.Downloaded)));
        }

        [Fact]
        public void Search_in_a_shafafiya_environment_marks_files_of_unlicensed_parties()
        {
            var sender = StoreLogin(Haad, "clinic", "MF100");
            StoreLogin(Haad, "payer", "A001");
            var content = Encoding.UTF8.GetBytes(Claims("MF100", "A001", Claim("h1")));
            // The upload goes straight through PostOfficeConnectorWrapper with the sender's login,
            // not through the upload manager.
            Assert.True(new PostOfficeConnectorWrapper().UploadTransaction(sender, new UploadingSettings("claims-h.xml", content)).IsSuccess);

            var file = Assert.Single(Search(NewFolder(), environment: Haad).Files.Values);

            // The file is still listed, with the fsFailedUnlicensed status and an error text
            // instead of being left out.
            Assert.Equal(GMFileStatus.fsFailedUnlicensed, file.Status);
            Assert.Contains("not licensed", file.ErrorDescription);
        }

        [Fact]
        public void DownloadEClaims_fetches_parses_files_and_marks_them_downloaded()
        {
            StoreLogin(Dha, "clinic", "DHA-F-1");
            StoreLogin(Dha, "payer", "INS01");
            var content = Claims("DHA-F-1", "INS01", Claim("a1"));
            Send("clinic", "claims-a.xml", content);
            Send("clinic", "claims-e.xml", Claims("DHA-F-1", "INS01", Claim("e1")));
            // broken.xml is stored directly with hand-made metadata, bypassing the upload. Its
            // content is cut-off XML.
            new FolderPostOfficeStore(Dha).Store("broken.xml", Encoding.UTF8.GetBytes("<Claim.Submission><Header>"),
                new SearchFileMetaData { SenderId = "DHA-F-1", ReceiverId = "INS01", TransactionDate = new DateTime(2024, 3, 1), RecordCount = 1, TransactionType = TransactionTypeEnum.ClaimSubmission });
            var inbox = NewFolder();
            var manager = Search(inbox);
            var files = manager.Files.Values.ToDictionary(x => Path.GetFileName(x.FullFileName));
            files["claims-a.xml"].ToDownload = files["broken.xml"].ToDownload = true;

            // Only the two marked files are fetched; claims-e.xml stays waiting.
            Assert.Equal(GMessengerStatus.SUCCESS, manager.DownloadEClaims(Dha));

            var file = files["claims-a.xml"];
            Assert.Equal(GMFileStatus.fsSuccess, file.Status);
            Assert.Equal("a1", file.PostOfficeTransaction.Records.Single().Id.Value);
            // Downloads go under Download Date <today>, then Transaction Date <date of the claims
            // text, 01/03/2024 here>, then the sender licence.
            var folder = Path.Combine(inbox, "Download Date " + DateTime.Now.ToString("yyyy-MM-dd"), "Transaction Date 2024-03-01", "DHA-F-1");
            Assert.Equal(Path.Combine(folder, "claims-a.xml"), file.FullFileName);
            Assert.Equal(content, File.ReadAllText(file.FullFileName));
            Assert.Null(files["broken.xml"].PostOfficeTransaction);
            // An unparsable file leaves PostOfficeTransaction null. A raw copy goes to
            // WorkFolder/Unparsed, and the file is still saved and marked downloaded.
            Assert.Equal("<Claim.Submission><Header>", File.ReadAllText(Path.Combine(WorkFolder, "Unparsed", "broken.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "broken.xml")));
            Assert.Equal(new[] { "claims-e.xml" }, Names(null));
            Assert.Equal(new[] { "broken.xml", "claims-a.xml" }, Names(Filters(status: DownloadStatusEnum.Downloaded)));
        }

        [Fact]
        public void DownloadEClaims_fails_on_an_empty_list_and_on_a_file_the_post_office_does_not_hold()
        {
            StoreLogin(Dha, "clinic", "DHA-F-1");
            StoreLogin(Dha, "payer", "INS01");
            Send("clinic", "claims-a.xml", Claims("DHA-F-1", "INS01", Claim("a1")));
            var manager = Downloader();

            // Without a prior search the manager holds no files, so DownloadEClaims fails at once.
            Assert.Equal(GMessengerStatus.ERROR_FILE_NOT_FOUND, manager.DownloadEClaims(Dha));

            Assert.Equal(GMessengerStatus.SUCCESS, manager.GetFileNamesToDownload(NewFolder(), null, Dha, null));
            var file = Assert.Single(manager.Files.Values);
            file.ToDownload = true;
            Directory.Delete(Path.Combine(FolderPostOfficeStore.RootDirectory, Dha.ToString(), file.Id), true);

            Assert.Equal(GMessengerStatus.ERROR_CANNOT_DOWNLOAD_FILE, manager.DownloadEClaims(Dha));
            Assert.Equal(GMFileStatus.fsFailed, file.Status);
            Assert.False(File.Exists(file.FullFileName));
        }

        [Fact]
        public void DownloadFile_saves_one_file_beside_a_taken_name_and_marks_it_downloaded()
        {
            StoreLogin(Dha, "clinic", "DHA-F-1");
            StoreLogin(Dha, "payer", "INS01");
            var content = Claims("DHA-F-1", "INS01", Claim("a1"));
            Send("clinic", "claims-a.xml", content);
            var manager = Search(NewFolder());
            var file = Assert.Single(manager.Files.Values);
            file.ToDownload = true;
            var taken = file.FullFileName;
            // A file is put at the exact target path before the download.
            Directory.CreateDirectory(Path.GetDirectoryName(taken));
            File.WriteAllText(taken, "earlier");

            Assert.Equal(GMessengerStatus.SUCCESS, manager.DownloadFile(file, Dha));

            Assert.Equal("earlier", File.ReadAllText(taken));
            // The earlier file stays, and the download is numbered " (2)". FullFileName may hold
            // backslashes, so they are turned into the platform separator before comparing.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(taken), "claims-a (2).xml"), file.FullFileName.Replace('\\', Path.DirectorySeparatorChar));
            Assert.Equal(content, File.ReadAllText(file.FullFileName));
            Assert.True(file.IsDownloaded);
            Assert.Empty(Names(null));
        }

        [Fact]
        public void DownloadEClaims_keeps_a_file_that_cannot_be_moved_waiting_and_moves_the_others()
        {
            StoreLogin(Dha, "clinic1", "DHA-F-1");
            StoreLogin(Dha, "clinic2", "DHA-F-2");
            StoreLogin(Dha, "payer", "INS01");
            Send("clinic1", "claims-a.xml", Claims("DHA-F-1", "INS01", Claim("a1")));
            Send("clinic2", "claims-b.xml", Claims("DHA-F-2", "INS01", Claim("b1")));
            var manager = Search(NewFolder());
            var files = manager.Files.Values.ToDictionary(x => Path.GetFileName(x.FullFileName));
            files["claims-a.xml"].ToDownload = files["claims-b.xml"].ToDownload = true;
            // A file where claims-a.xml's folder should be: that folder cannot be created.
            var blocked = Path.GetDirectoryName(files["claims-a.xml"].FullFileName);
            // The parent folder is created, and a plain file takes the name the download folder
            // needs.
            Directory.CreateDirectory(Path.GetDirectoryName(blocked));
            File.WriteAllText(blocked, "");

            // Its status code is not checked; only each file's outcome is.
            manager.DownloadEClaims(Dha);

            Assert.Equal(GMFileStatus.fsFailed, files["claims-a.xml"].Status);
            Assert.Equal(GMFileStatus.fsSuccess, files["claims-b.xml"].Status);
            Assert.True(File.Exists(files["claims-b.xml"].FullFileName));
            // The file that failed stays waiting, while claims-b no longer shows in a default
            // search.
            Assert.Equal(new[] { "claims-a.xml" }, Names(null));
        }

        [Fact]
        public void FileNameManager_hands_out_each_name_once_and_keeps_a_bare_name_in_the_current_folder()
        {
            var names = new GMFileNameManager();
            var path = Path.Combine(WorkFolder, "claims.xml");
            // The first request for a name returns it unchanged; the same manager gives " (2)" the
            // second time, though no file was written.
            Assert.Equal(path, names.GetCorrectFileName(path));
            Assert.Equal(Path.Combine(WorkFolder, "claims (2).xml"), names.GetCorrectFileName(path));

            WriteFile("taken.xml", "");
            var current = Directory.GetCurrentDirectory();
            // A bare name is checked against the current folder, which is process-wide, so it is
            // restored in finally.
            Directory.SetCurrentDirectory(WorkFolder);
            try
            {
                // taken.xml exists on disk, so the name is numbered and stays bare, without a
                // folder.
                Assert.Equal("taken (2).xml", new GMFileNameManager().GetCorrectFileName("taken.xml"));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        private void SendFourFiles()
        {
            StoreLogin(Dha, "clinic1", "DHA-F-1");
            StoreLogin(Dha, "clinic2", "DHA-F-2");
            StoreLogin(Dha, "payerA", "INS01");
            // payerB holds two licences, so it can see files sent to INS01 and to INS02.
            StoreLogin(Dha, "payerB", "INS01,INS02");
            Send("clinic1", "claims-a.xml", Claims("DHA-F-1", "INS01", Claim("a1")));
            // Replacing the date moves only claims-b into the April range used by the date filter.
            Send("clinic2", "claims-b.xml", Claims("DHA-F-2", "INS02", Claim("b1"), Claim("b2")).Replace("01/03/2024", "15/04/2024"));
            Send("clinic1", "request-c.xml", Transaction("Prior.Request", "DHA-F-1", "INS01", "<Authorization><ID>c1</ID></Authorization>"));
            Send("clinic1", "claims-d.xml", Claims("DHA-F-1", "INS09", Claim("d1")));
        }

        private void Send(string login, string name, string content)
        {
            // The content is written to the work folder and wrapped as a GMFile under key 0.
            var files = new Dictionary<int, GMFile> { [0] = GMFile.GetPostOfficeFile("0", WriteFile(name, content), Dha) };
            var manager = UploadManager();
            // LastError is shown if the upload fails.
            Assert.True(GMessengerStatus.SUCCESS == manager.UploadEClaimFiles(files, Dha, login), manager.LastError);
        }

        private static GMDownloadManager Downloader()
        {
            // The factory reports through an out status, which must be SUCCESS before the manager
            // is used.
            var manager = GMessengerFactory.CreateDownloadMessengerObject(LicenseManager(), out var status);
            Assert.Equal(GMessengerStatus.SUCCESS, status);
            return manager;
        }

        /// <summary>
        /// A new manager is made each time, so no files or marks carry over from an earlier search.
        /// </summary>
        private static GMDownloadManager Search(string inbox, GMDownloadFilters filters = null, PostOfficeEnvironmentTypeEnum environment = Dha)
        {
            var manager = Downloader();
            var status = manager.GetFileNamesToDownload(inbox, filters, environment, null);
            Assert.True(status == GMessengerStatus.SUCCESS, status + " " + manager.LastError);
            return manager;
        }

        private static string[] Names(GMDownloadFilters filters)
        {
            // Each call searches into a fresh folder. The names are sorted so that tests compare
            // them without depending on order.
            return Search(NewFolder(), filters).Files.Values.Select(x => Path.GetFileName(x.FullFileName)).OrderBy(x => x).ToArray();
        }

        private static GMDownloadFilters Filters(string caller = null, string partner = null, bool priorRequests = false, DownloadStatusEnum status = DownloadStatusEnum.NotDownloaded,
            string name = null, DateTime from = default, DateTime to = default, int min = -1, int max = -1)
        {
            // The positional false flags stand as given; the status defaults to NotDownloaded, and
            // min and max default to -1.
            return new GMDownloadFilters(SendingDirectionEnum.Outbox, caller, partner, false, false, false, priorRequests, false, false, status, name, from, to, min, max);
        }
    }
}
