// Stand-in for the Galvelin.Common crypto services: the AES + HMAC cipher. No key and no decoder in this build.
namespace Galvelin.Common.Services.CryptoServices
{
    public class AesHmacCryptoService : ICryptoService
    {
        /// <summary>Always throws NotSupportedException: decryption is not available in this build.</summary>
        public string Decrypt(string cipherText)
        {
            throw CryptoNotAvailable.For(nameof(AesHmacCryptoService));
        }
    }
}
