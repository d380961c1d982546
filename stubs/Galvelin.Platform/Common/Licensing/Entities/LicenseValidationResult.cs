// Stand-in for the Galvelin.Common licensing: the outcome of a licence validation.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Galvelin.Common.Licensing.Entities
{
    /// <summary>What a validation found. Read-only: the licence manager alone makes one.</summary>
    public sealed class LicenseValidationResult
    {
        internal LicenseValidationResult(bool isValid, bool isTrial, IList<string> organizationLicenses, string message)
        {
            IsValid = isValid;
            IsTrial = isTrial;
            OrganizationLicenses = new ReadOnlyCollection<string>(new List<string>(organizationLicenses ?? new string[0]));
            Message = message;
        }

        public bool IsValid { get; }

        public bool IsTrial { get; }

        /// <summary>The organisation licences (facility, payer, TPA codes) the licence covers.</summary>
        public IList<string> OrganizationLicenses { get; }

        /// <summary>Why the licence is or is not valid.</summary>
        public string Message { get; }
    }
}
