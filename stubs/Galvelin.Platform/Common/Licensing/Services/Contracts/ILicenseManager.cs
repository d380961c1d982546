// Stand-in for the Galvelin.Common licensing: the licence manager contract.
using Galvelin.Common.Licensing.Entities;

namespace Galvelin.Common.Licensing.Services.Contracts
{
    public interface ILicenseManager
    {
        /// <summary>The result of the last validation; null before the first.</summary>
        LicenseValidationResult LastValidationResult { get; }

        /// <summary>Validates the stored licence and keeps the result in LastValidationResult.</summary>
        LicenseValidationResult Validate(bool forceServerCheck, bool showMessages);
    }
}
