/*
 * Decides whether a GMFile may be uploaded, searched or downloaded, by checking its sender,
 * receiver and transaction contents against the organization licenses in the license manager's
 * last validation result. Each public entry point passes at once if that result holds the master
 * license, is a trial, or the environment is not a Shafafiya one. Otherwise it applies role and
 * license rules chosen by transaction type. A failed check writes IsValidationFailed, Status and
 * ErrorDescription onto the file itself and returns an error status, so callers must read both the
 * return value and the file. No state is kept between calls apart from the injected license
 * manager.
 */
using System.Linq;
using Galvelin.Common.Extensions;
using Galvelin.Common.Licensing.Services.Contracts;
using Galvelin.Common.Templates;
using Galvelin.Connect;
using Galvelin.Connect.Transactions;
using VelriTia.BusinessLayer.Entities;
using VelriTia.BusinessLayer.Services.Contracts;
using Falcon.Shafafiya;
using Falcon.Shafafiya.Extensions;

namespace VelriTia.BusinessLayer.Services
{
    public class ValidationManager : IValidationManager
    {
        /// <summary>
        /// Organization license entry that, when present, makes every check in this class pass.
        /// </summary>
        private const string MASTER_LICENSE_NAME = "ALLMIGHTY";

        /// <summary>
        /// Messages starting with "Your transaction" are used by upload checks; those starting with
        /// "This transaction" further down are used by search and download checks.
        /// </summary>
        private const string SENDER_IS_NOT_LICENSED = "Your transaction has Header.SenderID = '{0}' that is not licensed for this copy of VelriTia.";
        private const string PROVIDER_IS_NOT_LICENSED = "Your transaction has Claim.ProviderID = '{0}' that is not licensed for this copy of VelriTia.";
        private const string ENCOUNTER_IS_NOT_LICENSED = "Your transaction has Encounter.FacilityID = '{0}' that is not licensed for this copy of VelriTia.";
        private const string PAYER_IS_NOT_LICENSED = "Your transaction has Claim.PayerID = '{0}' that is not licensed for this copy of VelriTia.";

        private const string PAYER_MAY_SEND_ONLY_TO_HAAD = "Payer may send Claim.Submission transaction only to HAAD. Your transaction has Header.ReceiverID = '{0}'.";
        private const string ONLY_PAYER_MAY_SEND_RA = "Only payer may send Remittance.Advice transaction. Your transaction has Header.SenderID = '{0}'.";
        private const string ONLY_PROVIDER_MAY_SEND_PR = "Only provider may send Prior.Request transaction. Your transaction has Header.SenderID = '{0}'.";
        private const string ONLY_PAYER_MAY_RECEIVE_PR = "Only payer may receive Prior.Request transaction. Your transaction has Header.ReceiverID = '{0}'.";
        private const string ONLY_PAYER_MAY_SEND_PA = "Only payer may send Prior.Authorization transaction. Your transaction has Header.SenderID = '{0}'.";
        private const string ONLY_PROVIDER_MAY_RECEIVE_PA = "Only provider may receive Prior.Authorization transaction. Your transaction has Header.ReceiverID = '{0}'.";
        private const string TRANSACTION_TYPE_NOT_IDENTIFIED = "Transaction type cannot be identified.";

        private const string THIS_SENDER_AND_RECEIVER_NOT_LICENSED = "This transaction has Header.SenderID = '{0}' and Header.ReceiverID = '{1}'. Both of them are not licensed for this copy of VelriTia.";
        private const string THIS_PROVIDER_IS_NOT_LICENSED = "This transaction has Claim.ProviderID = '{0}' that is not licensed for this copy of VelriTia.";
        private const string THIS_ENCOUNTER_IS_NOT_LICENSED = "This transaction has Encounter.FacilityID = '{0}' that is not licensed for this copy of VelriTia.";
        private const string THIS_PAYER_IS_NOT_LICENSED = "This transaction has Claim.PayerID = '{0}' that is not licensed for this copy of VelriTia.";
        private const string THIS_AUTHORIZATION_PAYER_IS_NOT_LICENSED = "This transaction has Authorization.PayerID = '{0}' that is not licensed for this copy of VelriTia.";

        private const string PERSON_REGISTER_MAY_BE_SEND_ONLY_TO_HAAD = "Person.Register transaction may be sent to HAAD only. Your transaction has Header.ReceiverID = '{0}'.";

        /// <summary>
        /// Every check reads LastValidationResult when it runs, so the result reflects whatever
        /// validation the license manager last performed.
        /// </summary>
        private readonly ILicenseManager _licenseManager;

        public ValidationManager(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }


        public GMessengerStatus ValidateUpload(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            if (CheckMasterLicense())
            {
                return GMessengerStatus.SUCCESS;
            }

            if (_licenseManager.LastValidationResult.IsTrial || !PostOfficeEnvironment.IsShafafiyaEnvironment(postOfficeEnvironmentType))
            {
                return GMessengerStatus.SUCCESS;
            }

            // Without a parsed transaction the type cannot be checked. The file is failed with
            // fsFailed and an unexpected-error status, not a license error.
            if (file.PostOfficeTransaction == null)
            {
                file.Status = GMFileStatus.fsFailed;
                file.ErrorDescription = TRANSACTION_TYPE_NOT_IDENTIFIED;
                file.IsValidationFailed = true;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }

            // A payer sending a claim submission, remittance or person register to HAAD in
            // production or production-test passes without the sender license check, if any held
            // license is a TPA license. For example, a payer sender with licenses {TPA1} passes
            // even when the sender itself is not licensed.
            if ((file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.CC ||
                 file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.RCCI ||
                 file.PostOfficeTransaction.TransactionType == TransactionTypeEnum.RI) &&
                file.ReceiverId == "HAAD")
            {
                if ((file.DispositionFlag == DispositionFlagEnum.PRODUCTION || file.DispositionFlag == DispositionFlagEnum.PRODUCTION_TEST) && file.SenderId.IsShafafiyaPayerLicense() && !_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty())
                {
                    if (_licenseManager.LastValidationResult.OrganizationLicenses.Any(x => x.IsShafafiyaTpaLicense()))
                    {
                        return GMessengerStatus.SUCCESS;
                    }
                }
            }

            // Every remaining upload needs a licensed sender before its type-specific rules are
            // applied. On failure CheckLicense has already marked the file fsFailedUnlicensed.
            if (!CheckLicense(file.SenderId, file, string.Format(SENDER_IS_NOT_LICENSED, file.SenderId)))
            {
                return GMessengerStatus.ERROR_LICENSE_INVALID;
            }

            // TransactionType is read through .Value, so a transaction whose type is null throws
            // here instead of taking the default branch. Types not listed pass.
            switch (file.PostOfficeTransaction.TransactionType.Value)
            {
                case TransactionTypeEnum.CC:
                    return CheckClaimSubmissionTransaction(file);
                case TransactionTypeEnum.RCCI:
                    return CheckRemittanceAdviceTransaction(file);
                case TransactionTypeEnum.CRCI:
                    return CheckPriorRequestTransaction(file);
                case TransactionTypeEnum.PRCC:
                    return CheckPriorAuthorizationTransaction(file);
                case TransactionTypeEnum.RI:
                    return CheckPersonRegisterTransaction(file);
                default:
                    return GMessengerStatus.SUCCESS;
            }
        }


        public GMessengerStatus ValidateSearch(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            if (CheckMasterLicense())
            {
                return GMessengerStatus.SUCCESS;
            }

            if (_licenseManager.LastValidationResult.IsTrial || !PostOfficeEnvironment.IsShafafiyaEnvironment(postOfficeEnvironmentType))
            {
                return GMessengerStatus.SUCCESS;
            }

            // Because && binds tighter than ||, this fails when no licenses are held, or when
            // neither sender nor receiver is licensed. One licensed party is enough to pass.
            if (_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty() ||
                !_licenseManager.LastValidationResult.OrganizationLicenses.Contains(file.SenderId) &&
                !_licenseManager.LastValidationResult.OrganizationLicenses.Contains(file.ReceiverId))
            {
                return SetLicenseInvalidStatus(file, string.Format(THIS_SENDER_AND_RECEIVER_NOT_LICENSED, file.SenderId, file.ReceiverId), GMFileStatus.fsFailedUnlicensed);
            }

            return GMessengerStatus.SUCCESS;
        }


        public GMessengerStatus ValidateDownload(GMFile file, PostOfficeEnvironmentTypeEnum postOfficeEnvironmentType)
        {
            if (CheckMasterLicense())
            {
                return GMessengerStatus.SUCCESS;
            }

            if (_licenseManager.LastValidationResult.IsTrial || !PostOfficeEnvironment.IsShafafiyaEnvironment(postOfficeEnvironmentType))
            {
                return GMessengerStatus.SUCCESS;
            }

            // Same handling of an unidentified transaction as in ValidateUpload.
            if (file.PostOfficeTransaction == null)
            {
                file.Status = GMFileStatus.fsFailed;
                file.ErrorDescription = TRANSACTION_TYPE_NOT_IDENTIFIED;
                file.IsValidationFailed = true;
                return GMessengerStatus.ERROR_UNEXPECTED_ERROR;
            }

            // Download checks cover claim submission, remittance advice and prior request only;
            // prior authorization and person register pass.
            switch (file.PostOfficeTransaction.TransactionType.Value)
            {
                case TransactionTypeEnum.CC:
                    return CheckClaimSubmissionTransactionDownload(file);
                case TransactionTypeEnum.RCCI:
                    return CheckRemittanceAdviceTransactionDownload(file);
                case TransactionTypeEnum.CRCI:
                    return CheckPriorRequestTransactionDownload(file);
                default:
                    return GMessengerStatus.SUCCESS;
            }
        }

        private GMessengerStatus CheckClaimSubmissionTransaction(GMFile file)
        {
            // For a provider sender, every claim's ProviderID and every encounter's FacilityID
            // must be licensed. The checks stop at the first unlicensed ID, whose message is left
            // on the file.
            if (file.SenderId.IsDohFacilityLicense())
            {
                if (!CheckProviderId(file, PROVIDER_IS_NOT_LICENSED))
                {
                    return GMessengerStatus.ERROR_LICENSE_INVALID;
                }

                if (!CheckEncounters(file, ENCOUNTER_IS_NOT_LICENSED))
                {
                    return GMessengerStatus.ERROR_LICENSE_INVALID;
                }
            }

            // For a payer sender, every claim's PayerID must be licensed too.
            if (file.SenderId.IsShafafiyaPayerLicense() && !CheckPayerId(file, PAYER_IS_NOT_LICENSED))
            {
                return GMessengerStatus.ERROR_LICENSE_INVALID;
            }

            // IsPayer also accepts TPA licenses, so this routing rule covers TPAs as well as
            // payers.
            if (IsPayer(file.SenderId) && file.ReceiverId != "HAAD")
            {
                return SetLicenseInvalidStatus(file, string.Format(PAYER_MAY_SEND_ONLY_TO_HAAD, file.ReceiverId), GMFileStatus.fsFailed);
            }

            return GMessengerStatus.SUCCESS;
        }

        private GMessengerStatus CheckClaimSubmissionTransactionDownload(GMFile file)
        {
            if (!_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty())
            {
                // Facility checks run only when every held license is a facility license. With
                // licenses {F1 facility, P1 payer}, neither this branch nor the payer branch below
                // runs, and the download passes.
                if (_licenseManager.LastValidationResult.OrganizationLicenses.All(x => x.IsDohFacilityLicense()))
                {
                    if (!CheckProviderId(file, THIS_PROVIDER_IS_NOT_LICENSED))
                    {
                        return GMessengerStatus.ERROR_LICENSE_INVALID;
                    }

                    if (!CheckEncounters(file, THIS_ENCOUNTER_IS_NOT_LICENSED))
                    {
                        return GMessengerStatus.ERROR_LICENSE_INVALID;
                    }
                }
            }

            if (!_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty())
            { 
                // Payer IDs are checked only when every held license is a payer license; TPA
                // licenses are not counted here.
                if (_licenseManager.LastValidationResult.OrganizationLicenses.All(x => x.IsShafafiyaPayerLicense()) && !CheckPayerId(file, THIS_PAYER_IS_NOT_LICENSED))
                {
                    return GMessengerStatus.ERROR_LICENSE_INVALID;
                }
            }

            return GMessengerStatus.SUCCESS;
        }

        private GMessengerStatus CheckRemittanceAdviceTransaction(GMFile file)
        {
            // Role check only: the sender must hold a payer or TPA license pattern. Licensing of
            // the sender was already checked in ValidateUpload.
            if (!IsPayer(file.SenderId))
            {
                return SetLicenseInvalidStatus(file, string.Format(ONLY_PAYER_MAY_SEND_RA, file.SenderId), GMFileStatus.fsFailed);
            }

            return GMessengerStatus.SUCCESS;
        }

        private GMessengerStatus CheckRemittanceAdviceTransactionDownload(GMFile file)
        {
            // Only encounter facilities are checked for remittance downloads, and only for an
            // all-facility license set.
            if (!_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty())
            { 
                if (_licenseManager.LastValidationResult.OrganizationLicenses.All(x => x.IsDohFacilityLicense()))
                {
                    if (!CheckEncounters(file, THIS_ENCOUNTER_IS_NOT_LICENSED))
                    {
                        return GMessengerStatus.ERROR_LICENSE_INVALID;
                    }
                }
            }

            return GMessengerStatus.SUCCESS;
        }

        private GMessengerStatus CheckPriorRequestTransaction(GMFile file)
        {
            // The sender must be a facility, the receiver a payer or TPA, and every encounter
            // facility licensed, checked in that order. The first failure decides the message.
            if (!file.SenderId.IsDohFacilityLicense())
            {
                return SetLicenseInvalidStatus(file, string.Format(ONLY_PROVIDER_MAY_SEND_PR, file.SenderId), GMFileStatus.fsFailed);
            }

            if (!IsPayer(file.ReceiverId))
            {
                return SetLicenseInvalidStatus(file, string.Format(ONLY_PAYER_MAY_RECEIVE_PR, file.ReceiverId), GMFileStatus.fsFailed);
            }

            if (CheckEncounters(file, ENCOUNTER_IS_NOT_LICENSED))
            {
                return GMessengerStatus.SUCCESS;
            }

            return GMessengerStatus.ERROR_LICENSE_INVALID;
        }

        private GMessengerStatus CheckPriorRequestTransactionDownload(GMFile file)
        {
            if (!_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty())
            { 
                if (_licenseManager.LastValidationResult.OrganizationLicenses.All(x => x.IsDohFacilityLicense()))
                {
                    if (!CheckEncounters(file, THIS_ENCOUNTER_IS_NOT_LICENSED))
                    {
                        return GMessengerStatus.ERROR_LICENSE_INVALID;
                    }
                }
            }

            if (!_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty())
            { 
                // Claim PayerIDs are checked against the licenses, but the failure text names
                // Authorization.PayerID.
                if (_licenseManager.LastValidationResult.OrganizationLicenses.All(x => x.IsShafafiyaPayerLicense()) && !CheckPayerId(file, THIS_AUTHORIZATION_PAYER_IS_NOT_LICENSED))
                {
                    return GMessengerStatus.ERROR_LICENSE_INVALID;
                }
            }

            return GMessengerStatus.SUCCESS;
        }

        private GMessengerStatus CheckPriorAuthorizationTransaction(GMFile file)
        {
            // The reverse of prior request: a payer or TPA sender and a facility receiver are
            // required.
            if (!IsPayer(file.SenderId))
            {
                return SetLicenseInvalidStatus(file, string.Format(ONLY_PAYER_MAY_SEND_PA, file.SenderId), GMFileStatus.fsFailed);
            }

            if (!file.ReceiverId.IsDohFacilityLicense())
            {
                return SetLicenseInvalidStatus(file, string.Format(ONLY_PROVIDER_MAY_RECEIVE_PA, file.ReceiverId), GMFileStatus.fsFailed);
            }

            return GMessengerStatus.SUCCESS;
        }

        private GMessengerStatus CheckPersonRegisterTransaction(GMFile file)
        {
            // The comparison with "HAAD" is exact and case-sensitive.
            if (file.ReceiverId != "HAAD")
            {
                return SetLicenseInvalidStatus(file, string.Format(PERSON_REGISTER_MAY_BE_SEND_ONLY_TO_HAAD, file.ReceiverId), GMFileStatus.fsFailed);
            }

            return GMessengerStatus.SUCCESS;
        }

        /// <summary>
        /// Every root object's PayerId must pass CheckLicense. The cast throws InvalidCastException
        /// if the transaction is not a DohPostOfficeTransaction, and All stops at the first
        /// failure, so only that ID's message is recorded.
        /// </summary>
        private bool CheckPayerId(GMFile file, string errorMessage)
        {
            return ((DohPostOfficeTransaction)file.PostOfficeTransaction).RootObjects.All(rootObject => CheckLicense(rootObject.PayerId, file, string.Format(errorMessage, rootObject.PayerId)));
        }

        private bool CheckProviderId(GMFile file, string errorMessage)
        {
            return ((DohPostOfficeTransaction)file.PostOfficeTransaction).RootObjects.All(rootObject => CheckLicense(rootObject.ProviderId, file, string.Format(errorMessage, rootObject.ProviderId)));
        }

        /// <summary>
        /// Root objects without encounters are skipped. If none have encounters, All over an empty
        /// sequence returns true and the check passes.
        /// </summary>
        private bool CheckEncounters(GMFile file, string errorMessage)
        {
            return ((DohPostOfficeTransaction)file.PostOfficeTransaction).RootObjects.Where(rootObject => rootObject.HasEncounter()).All(rootObject => rootObject.Encounters.All(encounter => CheckLicense(encounter.FacilityId, file, string.Format(errorMessage, encounter.FacilityId))));
        }

        private bool IsPayer(string license)
        {
            return license.IsShafafiyaPayerLicense() || license.IsShafafiyaTpaLicense();
        }

        /// <summary>
        /// Passes only when the license is an entry of OrganizationLicenses. Otherwise the file is
        /// marked fsFailedUnlicensed and carries the given message.
        /// </summary>
        private bool CheckLicense(string license, GMFile file, string errorMessage)
        {
            if (_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty() || !_licenseManager.LastValidationResult.OrganizationLicenses.Contains(license))
            {
                file.IsValidationFailed = true;
                file.Status = GMFileStatus.fsFailedUnlicensed;
                file.ErrorDescription = errorMessage;
                return false;
            }

            return true;
        }

        private bool CheckMasterLicense()
        {
            return !_licenseManager.LastValidationResult.OrganizationLicenses.IsNullOrEmpty() && _licenseManager.LastValidationResult.OrganizationLicenses.Contains(MASTER_LICENSE_NAME);
        }

        /// <summary>
        /// Always returns ERROR_LICENSE_INVALID, even when the caller passes fsFailed for a role
        /// violation rather than a missing license.
        /// </summary>
        private GMessengerStatus SetLicenseInvalidStatus(GMFile file, string errorMessage, GMFileStatus status = GMFileStatus.fsFailedUnlicensed)
        {
            file.IsValidationFailed = true;
            file.Status = status;
            file.ErrorDescription = errorMessage;

            return GMessengerStatus.ERROR_LICENSE_INVALID;
        }
    }
}
