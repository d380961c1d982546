// Stand-in for the Galvelin.Common crypto services: the single failure every decoder gives in this build.
using System;

namespace Galvelin.Common.Services.CryptoServices
{
    internal static class CryptoNotAvailable
    {
        /// <summary>The exception thrown whenever something asks for a value to be decoded.</summary>
        internal static NotSupportedException For(string serviceName)
        {
            return new NotSupportedException(
                "Decryption is not available in this build: " + serviceName +
                " holds no key, so no hidden value can be decoded.");
        }
    }
}
