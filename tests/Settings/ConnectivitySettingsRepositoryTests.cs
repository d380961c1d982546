/*
 * Covers the file-backed connectivity settings. It checks the defaults when no file exists, the
 * refusal of a newer storage version, and saving and reading back logins, proxy and search
 * settings. It also checks that values the model does not hold survive a save, that a version 1
 * file is upgraded with a backup, and that the backup can be copied to the local folder. Tests on
 * the shared file start with SettingsFiles.Reset and read through a new repository each time, so
 * they see what is on disk. A separate XML repository with its own file is checked last.
 */
using System.IO;
using System.Linq;
using Galvelin.Connect;
using Galvelin.Connectivity.Core.Settings;
using Galvelin.Connectivity.Core.Settings.Logins;
using Galvelin.Connectivity.Settings.Storage.File.Xml;
using Galvelin.Connectivity.Settings.Storage.File.Xml.Exceptions;
using Xunit;

#pragma warning disable CS0618 // the repository is marked obsolete but is the one the messenger uses

namespace VelriTia.Tests.Settings
{
    public class ConnectivitySettingsRepositoryTests
    {
        /// <summary>
        /// A version 1 file: logins sit under PostOfficeLogins with their licences as one
        /// comma-separated string, and AdditionalSettings holds a Culture value. The patch tests
        /// compare the backup against this exact text.
        /// </summary>
        private const string VERSION_1_FILE =
            "<Settings><SettingsVersion>1</SettingsVersion><IsDebug>False</IsDebug>" +
            "<LoginsSettings>{\"PostOfficeLogins\":[" +
            "{\"PostOfficeEnvironment\":\"Haad\",\"Login\":\"clinic\",\"Password\":\"p1\",\"Licenses\":\"MF100, MF200\"}," +
            "{\"PostOfficeEnvironment\":\"DhaTest\",\"Login\":\"dha\",\"Password\":\"p2\",\"Licenses\":\"D001\"}]}</LoginsSettings>" +
            "<AdditionalSettings>{\"Culture\":\"ar-AE\"}</AdditionalSettings></Settings>";

        /// <summary>
        /// A fresh repository on every call, so the result comes from the file and not from state
        /// left by an earlier save.
        /// </summary>
        private static ConnectivitySettingsFileRepository Read()
        {
            var repository = new ConnectivitySettingsFileRepository();
            repository.ReadFromRepository();
            return repository;
        }

        [Fact]
        public void MissingFileGivesTheDefaults()
        {
            SettingsFiles.Reset();

            // With no file on disk the model holds defaults: no logins, the proxy disabled, and a
            // web service limit of 1000 records.
            var settings = Read().ConnectivitySettings;

            Assert.Empty(settings.LoginsSettings.Logins);
            Assert.True(settings.ProxySettings.IsProxyDisabled);
            Assert.Equal(1000, settings.SearchSettings.WebServiceLimitOfRecords);
        }

        [Fact]
        public void NewerFileVersionIsRefused()
        {
            SettingsFiles.Reset("<Settings><SettingsVersion>3</SettingsVersion></Settings>");

            // Version 3 is above what the repository reads, so reading throws rather than loading
            // it.
            Assert.Throws<NewerXmlStorageVersionException>(() => Read());
        }

        [Fact]
        public void SavedLoginsProxyAndSearchSettingsAreReadBack()
        {
            SettingsFiles.Reset();
            var repository = Read();
            // Licences given as one string split on the semicolon into two entries when read back.
            var login = new PostOfficeLogin(PostOfficeEnvironmentTypeEnum.Haad, "clinic", "secret").SetLicenses("MF100; MF200");
            login.PersonalProfile = new PersonalProfileSettings { Login = "doh", Password = "pp" };
            repository.ConnectivitySettings.LoginsSettings.Add(login);
            repository.ConnectivitySettings.ProxySettings = new ProxySettings
            {
                IsProxyDisabled = false,
                ManualSettings = new ManualProxySettings { Address = "proxy.local", Port = 8080 }
            };
            repository.ConnectivitySettings.SearchSettings = new SearchSettings { WebServiceLimitOfRecords = 50, MaxCountOfRecords = 70 };
            repository.SaveToRepository();

            var settings = Read().ConnectivitySettings;

            var stored = settings.LoginsSettings.Find(PostOfficeEnvironmentTypeEnum.Haad, "clinic");
            // The password comes back exactly as it was set.
            Assert.Equal("secret", stored.Password);
            Assert.Equal(new[] { "MF100", "MF200" }, stored.Licenses);
            Assert.Equal("doh", stored.PersonalProfile.Login);
            Assert.False(settings.ProxySettings.IsProxyDisabled);
            Assert.Equal(8080, settings.ProxySettings.ManualSettings.Port);
            Assert.Equal(50, settings.SearchSettings.WebServiceLimitOfRecords);

            // A removed login stays removed: the saved list replaces the stored one.
            var again = Read();
            again.ConnectivitySettings.LoginsSettings.Remove(again.ConnectivitySettings.LoginsSettings.Logins.Single());
            again.SaveToRepository();
            Assert.Empty(Read().ConnectivitySettings.LoginsSettings.Logins);
        }

        [Fact]
        public void SaveKeepsTheFileValuesThatTheModelDoesNotHold()
        {
            // The stored Culture JSON has no space after the colon, yet the check after the save
            // expects one. So the value survives the save, but in reformatted form.
            SettingsFiles.Reset("<Settings><SettingsVersion>2</SettingsVersion>" +
                "<LoginsSettings>{\"Logins\":[{\"PostOfficeEnvironment\":\"Haad\",\"Login\":\"clinic\",\"Password\":\"p1\"}]}</LoginsSettings>" +
                "<ProxySettings></ProxySettings><AdditionalSettings>{\"Culture\":\"ar-AE\"}</AdditionalSettings></Settings>");
            var repository = Read();
            repository.ConnectivitySettings.LoginsSettings.Logins.Single().Password = "p2";

            repository.SaveToRepository();

            Assert.Equal("p2", Read().ConnectivitySettings.LoginsSettings.Logins.Single().Password);
            Assert.Contains("\"Culture\": \"ar-AE\"", File.ReadAllText(SettingsFiles.PublicFile));
        }

        [Fact]
        public void PatchingVersion1BacksUpAndKeepsEveryLogin()
        {
            SettingsFiles.Reset(VERSION_1_FILE);
            var repository = Read();
            // IsNewVersion is true for this version 1 file before it is patched.
            Assert.True(repository.IsNewVersion());

            // Patching writes the untouched text to backup/1/Connectivity.settings and rewrites
            // the file as version 2.
            repository.PatchStorageVersion();

            var backup = Path.Combine(SettingsFiles.BackupFolder, "1", "Connectivity.settings");
            Assert.Equal(VERSION_1_FILE, File.ReadAllText(backup));
            var patched = Read();
            Assert.Equal(2, patched.Storage.Version);
            var logins = patched.ConnectivitySettings.LoginsSettings.Logins;
            // Both logins survive in their order, the comma-separated licences become two entries,
            // the environment is kept, and Culture survives reformatted.
            Assert.Equal(new[] { "clinic", "dha" }, logins.Select(x => x.Name));
            Assert.Equal(new[] { "MF100", "MF200" }, logins[0].Licenses);
            Assert.Equal(PostOfficeEnvironmentTypeEnum.DhaTest, logins[1].PostOfficeType);
            Assert.Contains("\"Culture\": \"ar-AE\"", File.ReadAllText(SettingsFiles.PublicFile));
        }

        [Fact]
        public void PatchingVersion2LeavesTheFileAsItIs()
        {
            SettingsFiles.Reset("<Settings><SettingsVersion>2</SettingsVersion></Settings>");
            var repository = Read();

            repository.PatchStorageVersion();

            // A file already at version 2 is left byte for byte, and no backup folder appears.
            Assert.Equal("<Settings><SettingsVersion>2</SettingsVersion></Settings>", File.ReadAllText(SettingsFiles.PublicFile));
            Assert.False(Directory.Exists(SettingsFiles.BackupFolder));
        }

        [Fact]
        public void BackupIsCopiedBesideTheAssemblyOnlyWithoutALocalFile()
        {
            SettingsFiles.Reset(VERSION_1_FILE);
            var repository = Read();
            repository.PatchStorageVersion();
            try
            {
                // The first copy writes the version 1 backup as the local file; the second copy
                // throws because the local file now exists.
                repository.CopySettingsFromBackupToLocalFolder();

                Assert.Equal(VERSION_1_FILE, File.ReadAllText(SettingsFiles.LocalFile));
                Assert.Throws<CopyXmlStorageException>(() => repository.CopySettingsFromBackupToLocalFolder());
            }
            finally
            {
                // Reset deletes the local file, so later tests do not read this copy.
                SettingsFiles.Reset();
            }
        }

        [Fact]
        public void XmlRepositoryWritesAndReadsTheSameSettings()
        {
            // This repository keeps its own file, whose name ends in Connectivity.xml.settings,
            // and is used directly through Save and Read.
            var repository = new XmlConnectivitySettingsFileRepository();
            var settings = new ConnectivitySettings();
            // A login name with a space and a password with # check that values round-trip
            // unaltered.
            settings.LoginsSettings.Add(new PostOfficeLogin(PostOfficeEnvironmentTypeEnum.DhaTest, "TrueCare Clinic", "FalseStart#9").SetLicenses("D001"));
            settings.ProxySettings.IsProxyDisabled = false;
            settings.IsDebug = true;

            repository.Save(settings);

            Assert.EndsWith("Connectivity.xml.settings", repository.FilePath);
            Assert.True(File.Exists(repository.FilePath));
            var read = repository.Read();
            Assert.Equal("TrueCare Clinic", read.LoginsSettings.Logins.Single().Name);
            Assert.Equal("FalseStart#9", read.LoginsSettings.Logins.Single().Password);
            Assert.True(read.IsDebug);
            Assert.Equal(new[] { "D001" }, read.LoginsSettings.Logins.Single().Licenses);
            Assert.False(read.ProxySettings.IsProxyDisabled);
            // The file is deleted so that these settings do not carry into a later run.
            File.Delete(repository.FilePath);
        }
    }
}
