/*
 * Declares three checks of a GMFile against a post office environment type, one each for upload,
 * search and download. Each check returns a GMessengerStatus, where zero means success.
 */
using Galvelin.Connect;

namespace VelriTia.BusinessLayer.Services.Contracts
{
    public interface IValidationManager
    {
        GMessengerStatus ValidateUpload(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType);
        GMessengerStatus ValidateSearch(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType);
        GMessengerStatus ValidateDownload(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType);
    }
}
