/*
 * Rewrites a GM file's post office transaction in place and saves it back to disk when anything
 * changed. ExecuteXmlReplacingRules drives the work: it picks the XML generator and repository
 * factories for the build and environment, and gets an editable transaction either from the
 * personal profile lookup or by generating the transaction's XML and parsing it back. It then
 * applies the claim amount, VAT and transaction date rules to that transaction. Every helper sets
 * the one isAnyChangeFound flag passed by ref. Only when that flag is set is the content
 * regenerated, zipped again for zip files, and written over the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Galvelin.Common;
using Galvelin.Common.Extensions;
using Galvelin.Common.Primitives;
using Galvelin.Common.Services.ZipArchivingService;
using Galvelin.Common.Templates;
using Galvelin.Connect;
using Galvelin.Connect.Aladdin.Services.Xml.Generators;
using Galvelin.Connect.Aladdin.Services.Xml.Repositories;
using Galvelin.Connect.Messenger;
using Galvelin.Connect.Services.Dha.Repositories;
using Galvelin.Connect.Services.Dha.Repositories.Xml.Generators;
using Galvelin.Connect.Services.Extensions;
using Galvelin.Connect.Services.Repositories.Xml;
using Galvelin.Connect.Services.Repositories.Xml.Generators;
using Galvelin.Connect.Transactions;
using Galvelin.Connectivity.Connectors.PostOffice.Soap;
using Galvelin.Connectivity.Connectors.PostOffice.Soap.Entities;
using Galvelin.Connectivity.Core.Connectors.WebServices.Exceptions;
using Galvelin.Connectivity.Core.Settings.Logins;

using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.Services.Repositories.Contracts;

namespace VelriTia.BusinessLayer
{
    /// <summary>
    /// Its only state is the two injected services, so all data for a file moves through the GMFile
    /// argument and the transaction objects.
    /// </summary>
    public class GMFileContentManager
    {
        /// <summary>
        /// Used only for person-register files on the non-KSA HAAD path.
        /// </summary>
        private readonly IPersonalProfileConnector _personalProfileConnector;
        /// <summary>
        /// Turns personal profile error messages into the CSV report that replaces file.Content
        /// when the profile check fails a file.
        /// </summary>
        private readonly IValidationReportCsvRepository _validationReportCsvRepository;

        public GMFileContentManager(IPersonalProfileConnector personalProfileConnector, IValidationReportCsvRepository validationReportCsvRepository)
        {
            _personalProfileConnector = personalProfileConnector;
            _validationReportCsvRepository = validationReportCsvRepository;
        }

        #region Methods

        /// <summary>
        /// Returns the personal profile data, which is null unless the person-register lookup ran
        /// and found logins with credentials. The result is returned whether or not the file was
        /// rewritten. previousDispositionFlag goes into the regenerated XML, while the in-memory
        /// transaction keeps its current flag.
        /// </summary>
        public PersonalProfileTransactionData ExecuteXmlReplacingRules(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string postOfficeLogin, Sourceable<string, DispositionFlagEnum> previousDispositionFlag)
        {
            if (file.PostOfficeTransaction is null)
            {
                throw new ArgumentException("PostOfficeTransaction object cannot be null");
            }

            // In KSA builds the KSA factories are used for every environment. Otherwise HAAD
            // environments get the base factories and all other environments get the DHA ones.
            // Both factories follow the same rule, so XML from one is parsed by its counterpart.
            XmlGeneratorFactory xmlGeneratorFactory = GlobalSettings.IsKsaVersion
                                                          ? new KsaXmlGeneratorFactory()
                                                          : PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType) ? new XmlGeneratorFactory() : new DhaXmlGeneratorFactory();
            XmlRepositoryFactory xmlRepositoryFactory = GlobalSettings.IsKsaVersion
                                                            ? new KsaXmlRepositoryFactory()
                                                            : PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType) ? new XmlRepositoryFactory() : new DhaXmlRepositoryFactory();

            // The extension is read from the file path now and decides at the end whether the
            // regenerated content is zipped again.
            FileExtensionType fileExtension = FileExtension.GetFileExtensionType(Path.GetExtension(file.FullFileName));
            // Every rule step sets this flag by ref. If it stays false, the file on disk and
            // file.PostOfficeTransaction are left as they are.
            bool isAnyChangeFound = false;

            PersonalProfileTransactionData personalProfileTransactionData = null;
            PostOfficeTransaction modifiedTransaction = null;
            // When the lookup returns a modified transaction, that transaction is the one edited
            // below, and the regenerate step is skipped.
            if (!GlobalSettings.IsKsaVersion && PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType))
            {
                personalProfileTransactionData = UpdatePersonRegisterDetails(file, postOfficeEnvironmentType, postOfficeLogin);
                if (personalProfileTransactionData is not null)
                {
                    isAnyChangeFound = personalProfileTransactionData.IsAnyChangeFound;
                    modifiedTransaction = personalProfileTransactionData.ModifiedPostOfficeTransaction;
                }
            }

            // Fallback for every other case: the current transaction is written to XML and parsed
            // back, and the result is edited below. The parse name is the original file name, or
            // the transaction file name when that is blank. Both names and the disposition flag
            // are then copied over from the source transaction.
            if (modifiedTransaction is null)
            {
                PostOfficeFile postOfficeFile = xmlGeneratorFactory.GetPostOfficeFile(file.PostOfficeTransaction, "VelriTia", null);
                modifiedTransaction = xmlRepositoryFactory.GetTransaction(postOfficeFile.Content, string.IsNullOrWhiteSpace(file.PostOfficeTransaction.TransactionOriginalFileName) ? file.PostOfficeTransaction.TransactionFileName : file.PostOfficeTransaction.TransactionOriginalFileName);
                modifiedTransaction.TransactionOriginalFileName = file.PostOfficeTransaction.TransactionOriginalFileName;
                modifiedTransaction.TransactionFileName = file.PostOfficeTransaction.TransactionFileName;
                modifiedTransaction.DispositionFlag = file.PostOfficeTransaction.DispositionFlag;
            }

            // Claim amount and VAT rules run only for DoH transactions in non-KSA HAAD
            // environments. The pattern match also gives typed access to the root objects.
            if (!GlobalSettings.IsKsaVersion && PostOfficeEnvironment.IsHaadEnvironment(postOfficeEnvironmentType) && modifiedTransaction is DohPostOfficeTransaction doh)
            {
                CorrectClaimedAmounts(file, doh, ref isAnyChangeFound);

                if (file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.DoH_ClaimSubmission || file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.DoH_PersonRegister)
                {
                    // VAT is rewritten only when a default VAT rate is set for this transaction
                    // type. Without one, the existing VAT values stay.
                    if (file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.DoH_ClaimSubmission ? GlobalSettings.DefaultVatForClaimSubmission.HasValue : GlobalSettings.DefaultVatForPersonRegister.HasValue)
                    {
                        foreach (DohRootObject rootObject in doh.RootObjects)
                        {
                            if (file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.DoH_ClaimSubmission)
                            {
                                UpdateClaimSubmissionVat(rootObject, ref isAnyChangeFound);
                            }
                            else if (file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.DoH_PersonRegister)
                            {
                                UpdatePersonRegisterVat(rootObject, ref isAnyChangeFound);
                            }
                        }
                    }
                }                
            }

            // Runs for every build and environment, so a date change alone is enough to make the
            // file be rewritten.
            UpdateTransactionDate(file, modifiedTransaction, ref isAnyChangeFound);

            if (isAnyChangeFound)
            {
                byte[] fileContent;

                // The XML is generated with the previous disposition flag on both the edited and
                // the source transaction. The edited transaction then gets the current flag back.
                // The source object passed as the third argument keeps the previous flag.
                Sourceable<string, DispositionFlagEnum> currentDispositionFlag = file.PostOfficeTransaction.DispositionFlag;
                file.PostOfficeTransaction.DispositionFlag = previousDispositionFlag;
                modifiedTransaction.DispositionFlag = previousDispositionFlag;
                fileContent = xmlGeneratorFactory.GetPostOfficeFile(modifiedTransaction, "VelriTia", file.PostOfficeTransaction).Content;
                modifiedTransaction.DispositionFlag = currentDispositionFlag;

                // From here on, file.PostOfficeTransaction is the edited transaction, so the zip
                // entry name and the stored content come from it.
                file.PostOfficeTransaction = modifiedTransaction;
                if (fileExtension == FileExtensionType.Zip)
                {
                    // The zip entry is named after the transaction's original file name.
                    fileContent = ZipArchivingManager.ZipContent(fileContent, file.PostOfficeTransaction.TransactionOriginalFileName);
                }

                file.PostOfficeTransaction.TransactionFileContent = fileContent;
                // Overwrites the source file with the new bytes, zipped or plain.
                File.WriteAllBytes(file.FullFileName, fileContent);
            }

            return personalProfileTransactionData;
        }

        /// <summary>
        /// Runs only when CalculateClaimedAmounts is on and the file is a claim submission. Net is
        /// reset to the sum of activity nets, and Gross is only ever raised, never lowered. For
        /// example, activity nets of 60 and 40 with Net 90 give Net 100. With PatientShare 20, a
        /// Gross of 110 becomes 120, and a Gross of 130 stays.
        /// </summary>
        private void CorrectClaimedAmounts(GMFile file, DohPostOfficeTransaction modifiedTransaction, ref bool isAnyChangeFound)
        {
            if (GlobalSettings.CalculateClaimedAmounts && file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.DoH_ClaimSubmission)
            {
                foreach (DohRootObject rootObject in modifiedTransaction.RootObjects)
                {
                    // Enumerable.Sum over nullable decimals skips nulls and gives 0 when no values
                    // are present, so an empty activity list sets Net to 0.
                    decimal? calculatedNet = rootObject.Activities.Sum(x => x.Net);
                    if (calculatedNet != rootObject.Net)
                    {
                        rootObject.Net = calculatedNet.ToSourceableNullableDecimal();
                        isAnyChangeFound = true;
                    }

                    // If PatientShare or Net is null, the sum is null and the comparison is false,
                    // so Gross is left unchanged.
                    decimal? calculatedGross = (decimal?)rootObject.PatientShare + rootObject.Net;
                    if (rootObject.Gross < calculatedGross)
                    {
                        rootObject.Gross = calculatedGross.ToSourceableNullableDecimal();
                        isAnyChangeFound = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the personal profile service with each login that has credentials, in order. It
        /// returns the first successful answer or the last login's answer. It returns null when the
        /// option is off, the file is not a person register, or no login has credentials.
        /// </summary>
        private PersonalProfileTransactionData UpdatePersonRegisterDetails(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType, string postOfficeLogin)
        {
            PersonalProfileTransactionData personalProfileTransactionData = null;
            if (GlobalSettings.UpdatePersonRegisterDetails && file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.DoH_PersonRegister)
            {
                List<PostOfficeLogin> logins = GlobalSettings.GetLogins(postOfficeEnvironmentType, postOfficeLogin).ToList();
                // Only the logins with personal profile credentials are asked. If no login has
                // them, the profile service is skipped and null is returned, which sends the
                // caller down the plain regenerate path.
                logins.RemoveAll(x => string.IsNullOrWhiteSpace(x.PersonalProfile.Login) && string.IsNullOrWhiteSpace(x.PersonalProfile.Password));
                if (logins.Count == 0)
                {
                    return null;
                }

                foreach (PostOfficeLogin login in logins)
                {
                    // The cast assumes every person-register transaction is a
                    // DohPostOfficeTransaction; any other type throws here.
                    personalProfileTransactionData = _personalProfileConnector.GetPersonalProfileDetails(new PersonalProfileLogin(postOfficeEnvironmentType, login.PersonalProfile), (DohPostOfficeTransaction)file.PostOfficeTransaction, 3);

                    //Only throw an exception when personal profile failed because of server problems,
                    //because in this case getting data should be stopped
                    if (!personalProfileTransactionData.IsSuccess && !personalProfileTransactionData.PersonalProfileDataBatch.FailedPersonalProfileDataList.IsNullOrEmpty())
                    {
                        // The throw happens only if every entry in the data list reports
                        // WebServiceIsNotAvailable with that message. Because All is true for an
                        // empty list, an empty data list with failed entries also throws.
                        if (personalProfileTransactionData.PersonalProfileDataBatch.PersonalProfileDataList.All(x => x.PersonalProfileResponse?.ResponseCode == Galvelin.Connectivity.Core.Connectors.WebServices.Entities.ResponseCodeEnum.WebServiceIsNotAvailable && x.PersonalProfileResponse.ErrorMessage.Contains("WebService is not available")))
                        {
                            throw new WebServiceException("WebService is not available when requesting to Personal Profile server.");
                        }
                    }

                    // A failed answer sends the request to the next login; only the last login's
                    // answer can fail the file.
                    if (!personalProfileTransactionData.IsSuccess && login != logins[logins.Count - 1])
                    {
                        continue;
                    }

                    // Only the last login's failure reaches here. The file is failed only when no
                    // entry came back Processed, so a partly processed batch is returned without
                    // failing the file.
                    if (!personalProfileTransactionData.IsSuccess && !personalProfileTransactionData.PersonalProfileDataBatch.FailedPersonalProfileDataList.IsNullOrEmpty())
                    {
                        if (personalProfileTransactionData.PersonalProfileDataBatch.PersonalProfileDataList.All(x => x.PersonalProfileResponse is null || (x.PersonalProfileResponse.ResponseCode != Galvelin.Connectivity.Core.Connectors.WebServices.Entities.ResponseCodeEnum.Processed)))
                        {
                            file.Status = GMFileStatus.fsFailed;
                            file.ErrorDescription = "Personal Profile validation is failed.";
                            file.ErrorReportFileExtension = FileExtensionType.Zip;
                            // The report path is the file's folder, then the error subfolder, then
                            // "Upload Report for" plus the file name plus the zip extension. For a
                            // file a.xml in a folder, the report is that folder's error
                            // subfolder\Upload Report for a.xml with the zip extension added.
                            file.ErrorReportFileName = Path.GetDirectoryName(file.FullFileName) + "\\" + GMUploadManager.ERROR_SUBFOLDER + "\\Upload Report for " + Path.GetFileName(file.FullFileName) + FileExtension.GetFileExtension(file.ErrorReportFileExtension);

                            List<ValidationMessage> validationMessages = new List<ValidationMessage>();
                            foreach (string errorMessage in personalProfileTransactionData.ErrorMessages)
                            {
                                validationMessages.Add(new ValidationMessage(ErrorTypeEnum.etError, errorMessage, "", "", ""));
                            }

                            // file.Content is replaced by the CSV report, one error row per
                            // message from the profile service.
                            file.Content = _validationReportCsvRepository.GetValidationReportAsCsv(validationMessages, true, null);
                        }
                    }

                    // A failed answer is still returned, so the caller can use its modified
                    // transaction and change flag.
                    return personalProfileTransactionData;
                }
            }

            return null;
        }

        /// <summary>
        /// When ReplaceTransactionDate is on, the transaction date is compared with the current
        /// time in the Saudi zone for KSA builds or the UAE zone otherwise. Only the calendar day
        /// is compared. A date already on today keeps its time of day, and repeated runs on the
        /// same day add no change. A null date never matches, so it is always replaced.
        /// </summary>
        private void UpdateTransactionDate(GMFile file, PostOfficeTransaction modifiedTransaction, ref bool isAnyChangeFound)
        {
            DateTime systemDateTime = DateTime.UtcNow.FromUtcToLocalDateTime(GlobalSettings.IsKsaVersion ? DateTimeZones.SAUDI_ARABIA_TIME_ZONE : DateTimeZones.UAE_TIME_ZONE);

            Sourceable<string, DateTime?> transactionDate = modifiedTransaction.TransactionDate;
            if (GlobalSettings.ReplaceTransactionDate)
            {
                if (systemDateTime.Date != transactionDate.Value?.Date)
                {
                    modifiedTransaction.TransactionDate = systemDateTime.ToSourceableNullableDateTime();
                    isAnyChangeFound = true;
                }
            }
        }

        /// <summary>
        /// For claims effective on or after the VAT introduction date, each activity's VAT is net
        /// times the default rate, rounded to two places. VatPercent is the rate times 100, and the
        /// root VAT is the sum of activity VATs. For example, a rate of 0.05 on a net of 123.40
        /// gives a VAT of 6.17 and a percent of 5. Math.Round rounds midpoints to the even digit.
        /// </summary>
        private void UpdateClaimSubmissionVat(DohRootObject rootObject, ref bool isAnyChangeFound)
        {
            int vatFactor = 100;

            // With no activities, nothing changes, not even the root VAT.
            if (rootObject.Activities.IsNullOrEmpty())
            {
                return;
            }

            if (rootObject.EffectiveDate >= MessengerConstants.VAT_INTRODUCTION_DATE)
            {
                foreach (DohActivity activity in rootObject.Activities)
                {
                    // A null activity net gives a null VAT, which replaces any existing VAT value.
                    decimal? vat = activity.Net * GlobalSettings.DefaultVatForClaimSubmission;
                    if (vat.HasValue)
                    {
                        vat = Math.Round(vat.Value, 2);
                    }

                    if (activity.Vat != vat)
                    {
                        // Stored together with a two-decimal text form of the value.
                        activity.Vat = vat.ToSourceableNullableDecimal(vat.ToFormattedString(2, false));
                        isAnyChangeFound = true;
                    }

                    decimal? vatPercentage = vatFactor * GlobalSettings.DefaultVatForClaimSubmission;
                    if (activity.VatPercent != vatPercentage)
                    {
                        activity.VatPercent = vatPercentage.ToSourceableNullableDecimal(vatPercentage.ToFormattedString(2, false));
                        isAnyChangeFound = true;
                    }
                }

                // The sum skips null activity VATs.
                decimal? calculatedVat = rootObject.Activities.Sum(x => x.Vat);
                if (rootObject.Vat != calculatedVat)
                {
                    rootObject.Vat = calculatedVat.ToSourceableNullableDecimal();
                    isAnyChangeFound = true;
                }
            }
        }

        /// <summary>
        /// Recomputes each contract's collected premium pro rata for the contract period, then sets
        /// VAT and VatPercent from the default person-register rate. A member with no contracts
        /// leaves the root object untouched.
        /// </summary>
        private void UpdatePersonRegisterVat(DohRootObject rootObject, ref bool isAnyChangeFound)
        {
            int vatFactor = 100;

            if (rootObject.Member is null || rootObject.Member.Contracts.IsNullOrEmpty())
            {
                return;
            }

            foreach (DohContract contract in rootObject.Member.Contracts)
            {
                // Recalculate the collected premium pro rata from the gross premium
                if (contract.RenewalDate >= MessengerConstants.VAT_INTRODUCTION_DATE && contract.ExpiryDate.Value != null && contract.GrossPremium.Value != null)
                {
                    // dayDiff is the length of the year that starts at the renewal date: 366 when
                    // a leap day falls inside it, otherwise 365.
                    DateTime renewalDatePlusOneYear = contract.RenewalDate.Value.Value.AddYears(1);
                    int dayDiff = (renewalDatePlusOneYear - contract.RenewalDate.Value.Value).Days;
                    int daysToExpiry = (contract.ExpiryDate.Value.Value - contract.RenewalDate.Value.Value).Days;
                    // The premium is divided first and multiplied after. For example, a gross
                    // premium of 1200 in a 365-day year with 181 days to expiry gives about
                    // 595.0685, which rounds to 595.07.
                    decimal? calculatedCollectedPremium = (contract.GrossPremium / dayDiff) * daysToExpiry;
                    if(calculatedCollectedPremium != null) { calculatedCollectedPremium = Math.Round(calculatedCollectedPremium.Value, 2); }

                    if (contract.CollectedPremium != calculatedCollectedPremium)
                    {
                        contract.CollectedPremium = calculatedCollectedPremium.ToSourceableNullableDecimal();
                        isAnyChangeFound = true;
                    }
                }

                // Runs for every contract, including ones skipped by the pro-rata step above, so
                // VAT always follows the collected premium as it stands now.
                decimal? vat = contract.CollectedPremium * GlobalSettings.DefaultVatForPersonRegister;
                // The caller runs this only when a default rate is set, so the VAT is null only
                // when CollectedPremium is null, and then a stored VAT is cleared.
                if (vat.HasValue)
                {
                    vat = Math.Round(vat.Value, 2);
                }

                if (contract.Vat != vat)
                {
                    contract.Vat = vat.ToSourceableNullableDecimal();
                    isAnyChangeFound = true;
                }

                // VatPercent is the fractional rate times 100, so a rate of 0.05 is stored as 5.
                decimal? vatPercentage = vatFactor * GlobalSettings.DefaultVatForPersonRegister;
                if (contract.VatPercent != vatPercentage)
                {
                    contract.VatPercent = vatPercentage.ToSourceableNullableDecimal();
                    isAnyChangeFound = true;
                }
            }
        }

        #endregion
    }
}
