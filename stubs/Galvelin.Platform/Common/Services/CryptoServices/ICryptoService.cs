// Stand-in for the Galvelin.Common crypto services: the cipher contract. No decoder is written in this build.
namespace Galvelin.Common.Services.CryptoServices
{
    /// <summary>A cipher that turns hidden text back into plain text.</summary>
    public interface ICryptoService
    {
        /// <summary>The plain text of <paramref name="cipherText"/>. In this build every
        /// implementation fails: no key is held, so nothing can be decoded.</summary>
        string Decrypt(string cipherText);
    }
}
