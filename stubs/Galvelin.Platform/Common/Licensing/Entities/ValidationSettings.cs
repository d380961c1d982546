// Stand-in for the Galvelin.Common licensing: how a licence is validated (server check, proxy).
namespace Galvelin.Common.Licensing.Entities
{
    public class ValidationSettings
    {
        /// <summary>Ask the licensing server on each validation.</summary>
        public bool CheckOnServer { get; set; }

        public bool CheckServerTime { get; set; }

        /// <summary>The key used when no licence key is stored.</summary>
        public string DefaultTrialKey { get; set; }

        public int ServerCheckDays { get; set; }

        public string WebServiceUrl { get; set; }

        public bool UseProxy { get; set; }

        public string ProxyAddress { get; set; }

        public int ProxyPort { get; set; } = -1;

        public string ProxyLogin { get; set; }

        public string ProxyPassword { get; set; }

        public bool BypassLocal { get; set; }
    }
}
