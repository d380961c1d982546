// Stand-in for the Galvelin.Common licensing: the licensing web service. The server cannot be reached from this build; the stand-in refuses every key.
using Galvelin.Common.Licensing.Entities;

namespace Galvelin.Common.Licensing.Services
{
    public sealed class LicensingWebServiceFactory
    {
        /// <summary>
        /// Asks the licensing server whether <paramref name="licenseKey"/> is good for the product.
        /// The stand-in server refuses every key: it returns false with the reason.
        /// </summary>
        internal bool CheckLicense(ProductInfo product, ValidationSettings settings, string licenseKey, out string reason)
        {
            reason = "The licensing server" +
                     (string.IsNullOrWhiteSpace(settings?.WebServiceUrl) ? string.Empty : " at " + settings.WebServiceUrl) +
                     " is not available in this build and refused the licence of " + (product?.Name ?? "the product") + ".";
            return false;
        }
    }
}
