// Stand-in for the Galvelin.Common crypto services: decodes hidden values through an ICryptoService.
using System;

namespace Galvelin.Common.Services.CryptoServices
{
    public class CryptoProcessingService : ICryptoProcessingService
    {
        private readonly ICryptoService _cryptoService;

        public CryptoProcessingService(ICryptoService cryptoService)
        {
            _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        }

        /// <summary>
        /// Hands the value to the cipher. Null throws ArgumentNullException; any other value
        /// throws NotSupportedException, since no cipher in this build can decode.
        /// </summary>
        public string DecryptValue(string encryptedValue)
        {
            if (encryptedValue == null)
            {
                throw new ArgumentNullException(nameof(encryptedValue));
            }

            return _cryptoService.Decrypt(encryptedValue);
        }
    }
}
