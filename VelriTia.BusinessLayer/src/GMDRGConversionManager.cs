using Galvelin.Common.Licensing.Services.Contracts;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// DRG conversion manager; the DRG calls themselves go through PostOfficeService.
    /// </summary>
    public class GMDRGConversionManager : GMManager
    {
        public GMDRGConversionManager(ILicenseManager licenseManager) : base(licenseManager)
        {
        }
    }
}
