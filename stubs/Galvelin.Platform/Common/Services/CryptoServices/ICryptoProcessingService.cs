// Stand-in for the Galvelin.Common crypto services: the service that decodes configured secrets.
namespace Galvelin.Common.Services.CryptoServices
{
    public interface ICryptoProcessingService
    {
        /// <summary>The plain text of a hidden value. Fails in this build (no decoder).</summary>
        string DecryptValue(string encryptedValue);
    }
}
