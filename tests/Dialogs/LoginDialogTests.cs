/*
 * Drives the login prompt, the credentials list and the single-login dialog through their modal
 * windows with FormDriver. Each test queues steps that choose environments, fill text boxes, click
 * controls by their designer names and answer message boxes, then runs the modal call. It then
 * checks the dialog result, the message texts in the order they were answered, and the logins left
 * in GlobalSettings or the settings file. Logins are stored beforehand with the base class's
 * StoreLogin. Because of that shared state, one test's leftovers, such as
 * GlobalSettings.IsKsaVersion, can matter to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galvelin.Connect;
using Galvelin.Connect.Messenger;
using Galvelin.Connectivity.Core.Settings.Logins;
using VelriTia.BusinessLayer;
using VelriTia.Tests.Messenger;
using VelriTia.Tests.Settings;
using Xunit;
using static VelriTia.Tests.Dialogs.FormDriver;

namespace VelriTia.Tests.Dialogs
{
    public class LoginDialogTests : MessengerTest
    {
        [Fact]
        public void LoginDetailsExistAsksForALoginAndYesOpensTheCredentialsDialog()
        {
            // Answering No makes LoginDetailsExist(true) return false, and Single() also asserts
            // that exactly one message box came up.
            var driver = new FormDriver().Answer("No");
            Assert.False(driver.Run(() => GMLoginManager.LoginDetailsExist(true)));
            Assert.Contains("Do you want to enter them now?", driver.Messages.Single());

            // Yes opens the credentials list, whose add link opens the login dialog; the dialog is
            // filled and saved, and OK closes the list. The call then returns true, and the silent
            // check (false) confirms the login was kept.
            driver = new FormDriver().Answer("Yes")
                .On<GMViewAllCredentials>(f => { AssertBlankIcon(f); Click(f, "linkAddCredential"); })
                .On<GMViewLogin>(f => { AssertBlankIcon(f); Fill(f, "DHPO Test", "user", "pw", "DHA1"); })
                .On<GMViewAllCredentials>(f => Click(f, "cmdOK"));
            Assert.True(driver.Run(() => GMLoginManager.LoginDetailsExist(true)));
            Assert.True(GMLoginManager.LoginDetailsExist(false));
        }

        [Fact]
        public void CredentialsDialogListsAddsRefusesDuplicatesEditsAndDeletes()
        {
            // Two logins in different environments: the list shows only the Prod one, until the
            // KSA flag set further down switches it to the Tawuniya one.
            StoreLogin(PostOfficeEnvironmentTypeEnum.Prod, "dha-user", "DHA1");
            StoreLogin(PostOfficeEnvironmentTypeEnum.Tawuniya, "ksa-user", "K1");
            var driver = new FormDriver()
                .On<GMViewAllCredentials>(f =>
                {
                    // Rows joins each grid row's cells with '|', so an entry reads
                    // login|licences|environment name.
                    Assert.Equal(new[] { "dha-user|DHA1|DHPO Production" }, Rows(f));
                    Click(f, "linkAddCredential");
                })
                .On<GMViewLogin>(f => Fill(f, "Shafafiya HAAD", "haad-user", "pw", "MF100"))
                .On<GMViewAllCredentials>(f => Click(f, "linkAddCredential"))
                .On<GMViewLogin>(f => Fill(f, "Shafafiya HAAD", "haad-user", "pw2", "MF200"))
                .Answer("OK")
                .On<GMViewAllCredentials>(f =>
                {
                    // The second add reused haad-user in the same environment with another
                    // password and licences. It was refused with a box answered OK, so only the
                    // first entry, with MF100, is listed.
                    Assert.Equal(new[] { "dha-user|DHA1|DHPO Production", "haad-user|MF100|Shafafiya HAAD" }, Rows(f));
                    Select(f, "haad-user");
                    Click(f, "linkEdit");
                })
                .On<GMViewLogin>(f =>
                {
                    Assert.Equal("haad-user", Find<TextBox>(f, "txtLogin").Text);
                    // Licences are typed as comma-separated text, and the grid shows that text
                    // back unchanged once the edit is saved.
                    Set(f, "txtHealthAuthorityLicenses", "MF100, MF300");
                    Click(f, "cmdOK");
                })
                .On<GMViewAllCredentials>(f =>
                {
                    Assert.Equal("haad-user|MF100, MF300|Shafafiya HAAD", Rows(f)[1]);
                    Select(f, "dha-user");
                    Click(f, "linkDelete");
                })
                .Answer("No")
                .On<GMViewAllCredentials>(f => { Assert.Equal(2, Rows(f).Length); Click(f, "linkDelete"); })
                .Answer("Yes")
                .On<GMViewAllCredentials>(f => { Assert.Equal(new[] { "haad-user|MF100, MF300|Shafafiya HAAD" }, Rows(f)); Click(f, "cmdOK"); });
            // Three boxes were answered: the duplicate refusal, the first delete confirmation (No,
            // both rows kept) and the second (Yes). Only the first two texts are checked.
            Assert.Equal(DialogResult.OK, driver.Run(ShowCredentials));
            Assert.Contains("Login haad-user already exists", driver.Messages[0]);
            Assert.Contains("delete login dha-user", driver.Messages[1]);

            // With the KSA flag on, the list holds only the Tawuniya login, and Cancel ends the
            // dialog with DialogResult.Cancel.
            GlobalSettings.IsKsaVersion = true;
            driver = new FormDriver().On<GMViewAllCredentials>(f => { Assert.Equal(new[] { "ksa-user|K1|Tawuniya" }, Rows(f)); Click(f, "cmdCancel"); });
            Assert.Equal(DialogResult.Cancel, driver.Run(ShowCredentials));
        }

        [Fact]
        public void CredentialsDialogSavesTheFileButNotAnEmptyListAndCancelReadsItAgain()
        {
            // OK on an empty list brings up a box and leaves the list open; once a login is added,
            // OK saves.
            var driver = new FormDriver()
                .On<GMViewAllCredentials>(f => Click(f, "cmdOK"))
                .Answer("OK")
                .On<GMViewAllCredentials>(f => Click(f, "linkAddCredential"))
                .On<GMViewLogin>(f => Fill(f, "DHPO Test", "dha", "pw", "DHA1"))
                .On<GMViewAllCredentials>(f => Click(f, "cmdOK"));
            Assert.Equal(DialogResult.OK, driver.Run(ShowCredentials));
            Assert.Contains("login before saving", driver.Messages.Single());
            // The saved public settings file must name the login. Re-reading the repository then
            // proves the licence comes back from disk, not from memory.
            Assert.Contains("dha", File.ReadAllText(SettingsFiles.PublicFile));
            GlobalSettings.ConnectivitySettingsRepository.ReadFromRepository();
            Assert.Equal("DHA1", GlobalSettings.GetLogins(PostOfficeEnvironmentTypeEnum.DhaTest, "dha").Single().Licenses.Single());

            // Click double-clicks the grid, which opens the editor; it is cancelled. The login is
            // then deleted in the list, but Cancel on the list drops that deletion.
            driver = new FormDriver()
                .On<GMViewAllCredentials>(f => { Select(f, "dha"); Click(f, "gridPostOfficeCredentials"); })
                .On<GMViewLogin>(f => Click(f, "cmdCancel"))
                .On<GMViewAllCredentials>(f => Click(f, "linkDelete"))
                .Answer("Yes")
                .On<GMViewAllCredentials>(f => { Assert.Empty(Rows(f)); Click(f, "cmdCancel"); });
            Assert.Equal(DialogResult.Cancel, driver.Run(ShowCredentials));
            // Still exactly one login after the cancelled deletion.
            Assert.Single(GlobalSettings.GetLogins(PostOfficeEnvironmentTypeEnum.DhaTest, "dha"));
        }

        [Fact]
        public void LoginDialogListsTheEnvironmentsAndRefusesMissingFields()
        {
            var driver = new FormDriver()
                .On<GMViewLogin>(f =>
                {
                    // The icon check runs with no environment chosen yet.
                    AssertBlankIcon(f);
                    var items = Find<ComboBox>(f, "cbPostOfficeEnvironments").Items.Cast<string>().ToList();
                    Assert.Contains("DHPO Production", items);
                    Assert.Contains("Shafafiya HAAD", items);
                    // Tawuniya is not offered while the KSA flag is off.
                    Assert.DoesNotContain("Tawuniya", items);
                    // A single space as login is refused. The next steps blank the password, then
                    // the licences, then give a TPA licence in Shafafiya HAAD with only a DoH
                    // login. Each is refused with one box, and finally the DoH password is filled
                    // and OK is accepted.
                    Fill(f, "DHPO Production", " ", "pw", "DHA1");
                })
                .Answer("OK")
                .On<GMViewLogin>(f => Fill(f, "DHPO Production", "user", " ", "DHA1"))
                .Answer("OK")
                .On<GMViewLogin>(f => Fill(f, "DHPO Production", "user", "pw", ""))
                .Answer("OK")
                .On<GMViewLogin>(f => Fill(f, "Shafafiya HAAD", "user", "pw", "TPA001", dohLogin: "doh"))
                .Answer("OK")
                .On<GMViewLogin>(f => { Set(f, "txtDohPassword", "doh-pw"); Click(f, "cmdOK"); });
            // ShowLogin returns the dialog's Login, read after ShowDialog returns and before the
            // form is disposed.
            var login = ShowLogin(driver, DialogResult.OK);
            Assert.Collection(driver.Messages, m => Assert.Contains("enter Login", m), m => Assert.Contains("enter Password", m),
                m => Assert.Contains("Health Authority Licenses", m), m => Assert.Contains("DoH Personal Profile", m));
            // "Shafafiya HAAD" must come back as the Haad environment, and the DoH login and
            // password as its personal profile.
            Assert.Equal(new object[] { PostOfficeEnvironmentTypeEnum.Haad, "user", "pw", "TPA001", "doh", "doh-pw" },
                new object[] { login.PostOfficeType, login.Name, login.Password, login.Licenses.Single(), login.PersonalProfile.Login, login.PersonalProfile.Password });
        }

        [Fact]
        public void LoginDialogShowsAndChecksTheTestWebServicesUriForCustomTestEnvironments()
        {
            using (var server = new WebServer())
            {
                var driver = new FormDriver()
                    .On<GMViewLogin>(f =>
                    {
                        // The custom URI row starts hidden, and choosing the MOH custom test
                        // environment brings it up.
                        Assert.False(UriRowShown(f));
                        Find<ComboBox>(f, "cbPostOfficeEnvironments").SelectedItem = "MOH Custom Test";
                        Assert.True(UriRowShown(f));
                        // Fill then picks "DHPO Custom Test" and points the URI at a path the
                        // server answers with 404, so OK is refused with an "is invalid" message.
                        Fill(f, "DHPO Custom Test", "user", "pw", "DHA1", uri: server.Uri + "missing");
                    })
                    .Answer("OK")
                    .On<GMViewLogin>(f => { Assert.True(UriRowShown(f)); Set(f, "txtCustomPostOfficeWebServiceUri", server.Uri + "service"); Click(f, "cmdOK"); });
                var login = ShowLogin(driver, DialogResult.OK);
                Assert.Contains("is invalid", driver.Messages.Single());
                // The accepted URI becomes the login's ResourceUrl.
                Assert.Equal(server.Uri + "service", login.ResourceUrl);
                // Each OK made one request, with ?wsdl appended to the path entered: the 404 path
                // first, then the 200 one.
                Assert.Equal(new[] { "/missing?wsdl", "/service?wsdl" }, server.Requests);
            }

            // Without saving, switching from a custom test environment back to DHPO Production
            // hides the URI row again.
            var prod = new FormDriver().On<GMViewLogin>(f => { Fill(f, "DHPO Custom Test", "u", "p", "L", save: false); Fill(f, "DHPO Production", "u", "p", "L", save: false); Assert.False(UriRowShown(f)); Click(f, "cmdCancel"); });
            ShowLogin(prod, DialogResult.Cancel);
        }

        [Fact]
        public void LoginDialogShowsTheDohGroupOnlyForHaadWithATpaOrPayerLicence()
        {
            var driver = new FormDriver().On<GMViewLogin>(f =>
            {
                var group = Find<GroupBox>(f, "groupDohCredentials");
                var height = f.Height;
                // An MF100 licence under Shafafiya HAAD keeps the DoH group hidden.
                Fill(f, "Shafafiya HAAD", "user", "pw", "MF100", save: false);
                Assert.False(group.Visible);
                // Adding TPA001 to the licence text shows the group, and the form grows by exactly
                // the group's height.
                Set(f, "txtHealthAuthorityLicenses", "MF100, TPA001");
                Assert.True(group.Visible);
                Assert.Equal(height + group.Height, f.Height);
                // Changing the environment to DHPO Production hides the group, with the licence
                // text unchanged.
                Find<ComboBox>(f, "cbPostOfficeEnvironments").SelectedItem = "DHPO Production";
                Assert.False(group.Visible);
                // An A001 licence under Shafafiya MOH also shows it.
                Fill(f, "Shafafiya MOH", "user", "pw", "A001", save: false);
                Assert.True(group.Visible);
                // Going back to MF100 hides it, and the form returns to its first height.
                Set(f, "txtHealthAuthorityLicenses", "MF100");
                Assert.False(group.Visible);
                Assert.Equal(height, f.Height);
                Click(f, "cmdCancel");
            });
            ShowLogin(driver, DialogResult.Cancel);
        }

        private static DialogResult ShowCredentials()
        {
            // The form is disposed as soon as ShowDialog returns its result.
            using (var form = new GMViewAllCredentials()) return form.ShowDialog();
        }

        private static PostOfficeLogin ShowLogin(FormDriver driver, DialogResult expected)
        {
            PostOfficeLogin login = null;
            // The modal call runs on the driver's UI thread, and login is read inside the using,
            // before Dispose.
            Assert.Equal(expected, driver.Run(() => { using (var form = new GMViewLogin(null)) { var result = form.ShowDialog(); login = form.Login; return result; } }));
            return login;
        }

        /// <summary>
        /// The environment is selected before any text is set. With save false, a step can fill
        /// fields and check the layout without pressing OK.
        /// </summary>
        private static void Fill(Form f, string environment, string login, string password, string licences, string uri = null, string dohLogin = null, bool save = true)
        {
            Find<ComboBox>(f, "cbPostOfficeEnvironments").SelectedItem = environment;
            Set(f, "txtLogin", login);
            Set(f, "txtPassword", password);
            Set(f, "txtHealthAuthorityLicenses", licences);
            // A null uri or DoH login leaves that text box untouched.
            if (uri != null) Set(f, "txtCustomPostOfficeWebServiceUri", uri);
            if (dohLogin != null) Set(f, "txtDohLogin", dohLogin);
            if (save) Click(f, "cmdOK");
        }

        private static bool UriRowShown(Form f)
        {
            var label = Find<Label>(f, "lblCustomPostOfficeWebServiceUri");
            // The row counts as shown only if the text box and its label are visible and the
            // licences label has been moved below the URI label.
            return Find<TextBox>(f, "txtCustomPostOfficeWebServiceUri").Visible && label.Visible && Find<Label>(f, "lblHealthAuthorityLicenses").Top > label.Top;
        }

        private static string[] Rows(Form f)
        {
            // Null cell values join as empty text, which gives, for example, "user||env".
            return Find<DataGridView>(f, "gridPostOfficeCredentials").Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))).ToArray();
        }

        private static void Select(Form f, string login)
        {
            var grid = Find<DataGridView>(f, "gridPostOfficeCredentials");
            // Single throws unless exactly one row has the login in its first cell; setting
            // CurrentCell selects that row for the edit and delete links.
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == login).Cells[0];
        }

        private static void AssertBlankIcon(Form f)
        {
            // The icon must be 16×16 and fully transparent.
            using (var bitmap = f.Icon.ToBitmap())
            {
                Assert.Equal(new Size(16, 16), bitmap.Size);
                // i from 0 to 255 visits x = i % 16 and y = i / 16, so i = 17 is pixel (1, 1).
                Assert.All(Enumerable.Range(0, 256), i => Assert.Equal(0, bitmap.GetPixel(i % 16, i / 16).A));
            }
        }

        /// <summary>Answers 200 on /service and 404 elsewhere, on a free port of 127.0.0.1.</summary>
        private sealed class WebServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public WebServer()
            {
                // Binding to port 0 makes the system pick a free port, which is read and released
                // before HttpListener takes it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Uri = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(Uri);
                _listener.Start();
                // A background loop serves one request at a time. It records each path and query
                // under a lock on the list, then closes the response with 200 or 404.
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        try
                        {
                            var context = _listener.GetContext();
                            lock (Requests) Requests.Add(context.Request.Url.PathAndQuery);
                            context.Response.StatusCode = context.Request.Url.AbsolutePath == "/service" ? 200 : 404;
                            context.Response.Close();
                        }
                        catch (Exception) when (!_listener.IsListening) { }
                    }
                });
            }

            public string Uri { get; }

            public List<string> Requests { get; } = new List<string>();

            /// <summary>
            /// Close stops listening; the blocked GetContext then throws, the filter swallows that
            /// because IsListening is false, and the loop ends.
            /// </summary>
            public void Dispose() => _listener.Close();
        }
    }
}
