using System.Collections.Generic;
using VelriTia.BusinessLayer.Entities;

namespace VelriTia.BusinessLayer.Services.Repositories.Contracts
{
    /// <summary>
    /// This class represents the validation report repository service that deals with the I/O of the validation report file, inside the messenger.
    /// </summary>
    public interface IValidationReportCsvRepository
    {
        /// <summary>
        /// This class method loads the validation report .csv file and loads the error messages from it.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileContent"></param>
        /// <returns></returns>
        IList<ValidationMessage> GetErrorMessages(string fileName, byte[] fileContent);

        /// <summary>
        /// This class method loads the validation report .csv file and loads the error messages from it.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        IList<ValidationMessage> GetErrorMessages(GMFile file);

        /// <summary>
        /// This method serializes the provided list of validation message to a validation report .csv file, 
        /// which means that the validation message objects will be saved in the validation report.
        /// </summary>
        /// <param name="validationMessages"></param>
        /// <param name="zipContent"></param>
        /// <param name="entityNameInZipArchive"></param>
        /// <returns></returns>
        byte[] GetValidationReportAsCsv(IList<ValidationMessage> validationMessages, bool zipContent = false, string entityNameInZipArchive = null);
    }
}
