// Stand-in for the Galvelin.Connectivity.Core settings model: the connectivity settings, their sections and the repository contracts.
using System.Collections.Generic;
using System.Linq;
using Galvelin.Connect;
using Galvelin.Connectivity.Core.Settings.Logins;

namespace Galvelin.Connectivity.Core.Settings
{
    public interface IConnectivitySettings
    {
        int Version { get; }
        bool IsDebug { get; set; }
        int CountOfParallelThreads { get; set; }
        SearchSettings SearchSettings { get; set; }
        LoginsSettings LoginsSettings { get; set; }
        ProxySettings ProxySettings { get; set; }
        WebServiceSettings WebServiceSettings { get; set; }
    }

    public class ConnectivitySettings : IConnectivitySettings
    {
        public int Version => 2;
        public bool IsDebug { get; set; }
        public int CountOfParallelThreads { get; set; } = 1;
        public SearchSettings SearchSettings { get; set; } = new SearchSettings();
        public LoginsSettings LoginsSettings { get; set; } = new LoginsSettings();
        public ProxySettings ProxySettings { get; set; } = new ProxySettings();
        public WebServiceSettings WebServiceSettings { get; set; } = new WebServiceSettings();
    }

    public class SearchSettings
    {
        public int WebServiceLimitOfRecords { get; set; } = 1000;
        public int MaxCountOfRecords { get; set; } = 500000;
    }

    public class WebServiceSettings
    {
        public int NumberOfAttempts { get; set; } = 3;
    }

    public class ProxySettings
    {
        public bool IsProxyDisabled { get; set; } = true;
        public ManualProxySettings ManualSettings { get; set; } = new ManualProxySettings();
    }

    public class ManualProxySettings
    {
        public string Address { get; set; }
        public int? Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool BypassLocal { get; set; }
    }

    public class LoginsSettings
    {
        public List<PostOfficeLogin> Logins { get; set; } = new List<PostOfficeLogin>();

        public PostOfficeLogin Find(PostOfficeEnvironmentTypeEnum postOfficeType, string name)
        {
            return Logins.FirstOrDefault(x => x.PostOfficeType == postOfficeType && x.Name == name);
        }

        public void Add(PostOfficeLogin login)
        {
            Logins.Add(login);
        }

        public void Remove(PostOfficeLogin login)
        {
            Logins.Remove(login);
        }
    }

    public interface ISettingsRepository
    {
        IConnectivitySettings ConnectivitySettings { get; }
        void ReadFromRepository();
        void SaveToRepository();
    }
}

namespace Galvelin.Connectivity.Core.Settings.Storage
{
    public interface IConnectivityStorage
    {
    }

    public interface IStorageRepository<out T>
    {
        T Storage { get; }
    }
}

namespace Galvelin.Connectivity.Core.Settings.Logins
{
    public class PersonalProfileSettings
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    public class PersonalProfileLogin
    {
        public PersonalProfileLogin(PostOfficeEnvironmentTypeEnum postOfficeType, PersonalProfileSettings settings)
        {
            PostOfficeType = postOfficeType;
            Login = settings?.Login;
            Password = settings?.Password;
        }

        public PostOfficeEnvironmentTypeEnum PostOfficeType { get; }
        public string Login { get; }
        public string Password { get; }
    }

    public class PostOfficeLogin
    {
        public PostOfficeLogin(PostOfficeEnvironmentTypeEnum postOfficeType, string name, string password)
        {
            PostOfficeType = postOfficeType;
            Name = name;
            Password = password;
        }

        public PostOfficeEnvironmentTypeEnum PostOfficeType { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public List<string> Licenses { get; set; } = new List<string>();
        public string ResourceUrl { get; set; }
        public PersonalProfileSettings PersonalProfile { get; set; } = new PersonalProfileSettings();

        /// <summary>
        /// Takes licences separated by commas, semicolons or spaces.
        /// </summary>
        public PostOfficeLogin SetLicenses(string licenses)
        {
            Licenses = (licenses ?? string.Empty).Split(new[] { ',', ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            return this;
        }
    }
}
