// Stand-in for the Galvelin.Common licensing: the product a licence is checked for.
namespace Galvelin.Common.Licensing.Entities
{
    public class ProductInfo
    {
        public int Id { get; set; }

        public string Guid { get; set; }

        public string Name { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        /// <summary>The key the licence data is encrypted with (not usable here: no decoder).</summary>
        public string EncryptionKey { get; set; }

        /// <summary>The key a licence signature is verified with (not usable here: no verifier).</summary>
        public string PublicKey { get; set; }
    }
}
