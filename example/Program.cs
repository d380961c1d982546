/*
 * A command-line entry point that dispatches on its arguments to one of three tasks and returns an
 * exit code: 0 for success, 1 for failure, 2 for unusable arguments. Upload and Download each get
 * a licence manager and create the matching messenger through GMessengerFactory, stopping unless
 * creation reports SUCCESS. Upload wraps each readable transaction file and sends them all in one
 * call. Download first asks for the file list, marks which files to fetch, then downloads them and
 * prints each file's outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;
using VelriTia.BusinessLayer;

namespace VelriTia.Example
{
    /// <summary>
    /// A caller of the business layer: uploads files, downloads what waits for the stored logins,
    /// and opens the login dialogs.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms dialogs, shown by the logins task, need a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "logins")
            {
                return Logins();
            }

            // Upload needs at least one file after the environment. An unknown environment name
            // falls through to the usage text.
            if (args.Length >= 3 && args[0] == "upload" && TryParseEnvironment(args[1], out var uploadEnvironment))
            {
                return Upload(uploadEnvironment, args.Skip(2).ToArray());
            }

            // Exactly one folder is accepted; extra arguments lead to the usage text.
            if (args.Length == 3 && args[0] == "download" && TryParseEnvironment(args[1], out var downloadEnvironment))
            {
                return Download(downloadEnvironment, args[2]);
            }

            Console.WriteLine("usage: upload ENVIRONMENT FILE... | download ENVIRONMENT FOLDER | logins");
            Console.WriteLine("environments: " + string.Join(", ", Enum.GetNames(typeof(PostOfficeEnvironmentTypeEnum))));
            // 2 keeps usage errors apart from the 1 that the tasks return on failure.
            return 2;
        }

        private static bool TryParseEnvironment(string name, out PostOfficeEnvironmentTypeEnum environment)
        {
            // TryParse also accepts numeric strings that name no member, and comma-separated name
            // lists that combine members. IsDefined rejects these, because it only accepts a value
            // equal to a single member.
            return Enum.TryParse(name, true, out environment) && Enum.IsDefined(typeof(PostOfficeEnvironmentTypeEnum), environment);
        }

        private static int Upload(PostOfficeEnvironmentTypeEnum environment, string[] fileNames)
        {
            var licenseManager = new GMessengerFactory().CreateLicenseManager();
            // Any status other than SUCCESS is printed and ends the task before the messenger is
            // used.
            var manager = GMessengerFactory.CreateUploadMessengerObject(licenseManager, out var status);
            if (status != GMessengerStatus.SUCCESS)
            {
                Console.WriteLine(status);
                return 1;
            }

            // Keys run 0, 1, 2 in the order files are accepted, and the same count becomes the
            // file id. For example, with a.xml accepted, b.txt rejected and c.xml accepted, the
            // keys are 0 and 1 and the ids are "0" and "1", with no gap.
            var files = new Dictionary<int, GMFile>();
            foreach (var fileName in fileNames)
            {
                GMFile file;
                try
                {
                    // A relative path is made absolute against the current directory before the
                    // file is read.
                    file = GMFile.GetPostOfficeFile(files.Count.ToString(), Path.GetFullPath(fileName), environment);
                }
                catch (XmlException)
                {
                    // The transaction reader throws on content that is not XML.
                    file = null;
                }

                // Null means the file is not a transaction, whether GetPostOfficeFile returned
                // null or threw. Such a file is reported and left out of the upload.
                if (file == null)
                {
                    Console.WriteLine($"{fileName}: not a transaction file");
                    continue;
                }

                files.Add(files.Count, file);
            }

            // The status is the last file's; IsAnyUploadFailed tells whether any file failed.
            status = manager.UploadEClaimFiles(files, environment, null);
            // IsAnyUploadFailed takes priority, so FAILED is printed even when the final status is
            // SUCCESS.
            Console.WriteLine($"Upload: {(manager.IsAnyUploadFailed ? "FAILED" : status.ToString())} {manager.LastError}");
            if (manager.Files == null)
            {
                // An empty file list is refused before the manager holds any files.
                return 1;
            }

            // The sent folder is printed only for fsSuccess. Error text and report path are
            // printed whenever they are non-empty, whatever the status.
            foreach (var file in manager.Files.Values)
            {
                Console.WriteLine($"{Path.GetFileName(file.FullFileName)}: {file.Status}");
                if (file.Status == GMFileStatus.fsSuccess)
                {
                    Console.WriteLine($"  sent to {file.SentFolder}");
                }

                if (!string.IsNullOrEmpty(file.ErrorDescription))
                {
                    Console.WriteLine($"  error: {file.ErrorDescription}");
                }

                if (!string.IsNullOrEmpty(file.ErrorReportFileName))
                {
                    Console.WriteLine($"  report: {file.ErrorReportFileName}");
                }
            }

            // Exit 0 needs both an overall SUCCESS and no failed file.
            return status == GMessengerStatus.SUCCESS && !manager.IsAnyUploadFailed ? 0 : 1;
        }

        private static int Download(PostOfficeEnvironmentTypeEnum environment, string folder)
        {
            var licenseManager = new GMessengerFactory().CreateLicenseManager();
            var manager = GMessengerFactory.CreateDownloadMessengerObject(licenseManager, out var status);
            if (status != GMessengerStatus.SUCCESS)
            {
                Console.WriteLine(status);
                return 1;
            }

            // A relative folder is resolved against the current directory.
            status = manager.GetFileNamesToDownload(Path.GetFullPath(folder), null, environment, null);
            Console.WriteLine($"Search: {status} {manager.LastError}, {manager.TotalFoundFiles} file(s) found");
            // A successful search that finds nothing exits 0; a failed search exits 1.
            if (status != GMessengerStatus.SUCCESS || manager.Files.Count == 0)
            {
                return status == GMessengerStatus.SUCCESS ? 0 : 1;
            }

            // Only the files that the search let through are downloaded; the licence check marks
            // the others failed.
            foreach (var file in manager.Files.Values)
            {
                file.ToDownload = file.Status != GMFileStatus.fsFailed && file.Status != GMFileStatus.fsFailedUnlicensed;
                if (!file.ToDownload)
                {
                    Console.WriteLine($"{file.Id}: refused, {file.Status} {file.ErrorDescription}");
                }
            }

            // Only the returned status decides the exit code. Per-file failures after the download
            // are printed but do not change it.
            status = manager.DownloadEClaims(environment);
            Console.WriteLine($"Download: {status} {manager.LastError}");
            foreach (var file in manager.Files.Values)
            {
                Console.WriteLine($"{file.Id}: {file.Status} {file.FullFileName} {file.ErrorDescription}");
            }

            return status == GMessengerStatus.SUCCESS ? 0 : 1;
        }

        private static int Logins()
        {
            // With no stored post office credentials, the exit code comes from LoginDetailsExist.
            // Otherwise it comes from the credentials dialog.
            if (!GlobalSettings.HasPostOfficeCredentials())
            {
                return GMLoginManager.LoginDetailsExist(true) ? 0 : 1;
            }

            // The using block disposes the form after ShowDialog returns; closing a modal form
            // only hides it. Exit 0 needs the dialog to end with OK.
            using (var dialog = new GMViewAllCredentials())
            {
                return dialog.ShowDialog() == DialogResult.OK ? 0 : 1;
            }
        }
    }
}
