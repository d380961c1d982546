// Stand-in for the Falcon.Shafafiya licence lists: payer codes are "A" and three digits (A001), TPA
// codes "TPA" and three digits (TPA001), DoH facility licences "MF" or "PF" and digits.
using System.Text.RegularExpressions;

namespace Falcon.Shafafiya
{
    public static class PayerLicensesRepository
    {
        private static readonly Regex PayerCode = new Regex(@"^A[0-9]{3}$", RegexOptions.CultureInvariant);

        public static bool IsCodeValid(string code)
        {
            return code != null && PayerCode.IsMatch(code.Trim());
        }
    }

    public static class TpaLicensesRepository
    {
        private static readonly Regex TpaCode = new Regex(@"^TPA[0-9]{3}$", RegexOptions.CultureInvariant);

        public static bool IsCodeValid(string code)
        {
            return code != null && TpaCode.IsMatch(code.Trim());
        }
    }
}

namespace Falcon.Shafafiya.Extensions
{
    public static class LicenseExtensions
    {
        private static readonly Regex DohFacilityLicense = new Regex(@"^(MF|PF)[0-9]+$", RegexOptions.CultureInvariant);

        public static bool IsShafafiyaPayerLicense(this string license)
        {
            return PayerLicensesRepository.IsCodeValid(license);
        }

        public static bool IsShafafiyaTpaLicense(this string license)
        {
            return TpaLicensesRepository.IsCodeValid(license);
        }

        public static bool IsDohFacilityLicense(this string license)
        {
            return license != null && DohFacilityLicense.IsMatch(license.Trim());
        }
    }
}
