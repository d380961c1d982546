/*
 * Checks a post-office transaction for duplicate records and returns false when any non-blank key
 * appears more than once. DOH and DHA transactions follow the same rules. Claims and remittance
 * advice are keyed on record Id together with ProviderId, while actual claims data is keyed on
 * member Id. Any other transaction class or type passes with true.
 */
using Galvelin.Common.Templates;
using Galvelin.Connect.Transactions;
using System;
using System.Linq;

namespace VelriTia.BusinessLayer.Services
{
    public class SplitFailedRecordsPreValidationService
    {
        public bool Validate(PostOfficeTransaction transaction)
        {
            if (transaction is Galvelin.Connect.Transactions.DohPostOfficeTransaction dohPostOfficeTransaction)
            {

                if (transaction.TransactionType == Galvelin.Connect.TransactionTypeEnum.Claim ||
                    transaction.TransactionType == Galvelin.Connect.TransactionTypeEnum.RemittanceAdvice)
                {
                    // Example: records with Ids A, A and B under one provider form the groups A:2
                    // and B:1. Group A survives the filter, so the list is not empty and the
                    // method returns false. The same Id under two different providers forms two
                    // groups and is not counted as a duplicate. Records with blank Ids are grouped
                    // together but filtered out.
                    return dohPostOfficeTransaction.RootObjects
                        .GroupBy(x => new { Id = x.Id.Value, ProviderId = x.ProviderId.Value })
                        .Select(obj => new { Data = obj.Key, Count = obj.Count() })
                        .Where(obj => obj.Count > 1 && !string.IsNullOrWhiteSpace(obj.Data.Id)).ToList().IsNullOrEmpty();                    
                }
                else if (transaction.TransactionType == Galvelin.Connect.TransactionTypeEnum.ActualClaimsData)
                {
                    // The key is only the member Id, so two records for the same member count as
                    // duplicates whatever their other fields hold. Blank member Ids are ignored.
                    return dohPostOfficeTransaction.RootObjects
                        .GroupBy(x => new { x.Member.Id.Value })
                        .Select(obj => new { Data = obj.Key, Count = obj.Count() })
                        .Where(obj => obj.Count > 1 && !string.IsNullOrWhiteSpace(obj.Data.Value)).ToList().IsNullOrEmpty();
                }
            }
            else if (transaction is Galvelin.Connect.Dha.Transactions.DhaPostOfficeTransaction dhaPostOfficeTransaction)
            {

                if (transaction.TransactionType == Galvelin.Connect.TransactionTypeEnum.Claim ||
                    transaction.TransactionType == Galvelin.Connect.TransactionTypeEnum.RemittanceAdvice)
                {
                    // Applies the same Id plus ProviderId rule as the DOH branch.
                    return dhaPostOfficeTransaction.RootObjects
                    .GroupBy(x => new { Id = x.Id.Value, ProviderId = x.ProviderId.Value })
                    .Select(obj => new { Data = obj.Key, Count = obj.Count() })
                    .Where(obj => obj.Count > 1 && !string.IsNullOrWhiteSpace(obj.Data.Id)).ToList().IsNullOrEmpty();
                }
                else if (transaction.TransactionType == Galvelin.Connect.TransactionTypeEnum.ActualClaimsData)
                {
                    return dhaPostOfficeTransaction.RootObjects
                        .GroupBy(x => new { x.Member.Id.Value })
                        .Select(obj => new { Data = obj.Key, Count = obj.Count() })
                        .Where(obj => obj.Count > 1 && !string.IsNullOrWhiteSpace(obj.Data.Value)).ToList().IsNullOrEmpty();
                }
            }
            // Also reached by DOH or DHA transactions whose type is none of the three checked
            // above.
            return true; 
        }
    }
}
