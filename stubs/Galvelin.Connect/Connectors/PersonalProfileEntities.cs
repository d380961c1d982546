// Stand-in for the DoH personal profile service entities: what the service answers for a person
// register transaction, member by member.
using System.Collections.Generic;
using Galvelin.Connect.Transactions;
using Galvelin.Connectivity.Core.Connectors.WebServices.Entities;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.Entities
{
    public class PersonalProfileResponse : BaseResponse
    {
    }

    /// <summary>
    /// The answer for one member of the transaction.
    /// </summary>
    public class PersonalProfileData
    {
        public string MemberId { get; set; }

        public PersonalProfileResponse PersonalProfileResponse { get; set; }
    }

    public class PersonalProfileDataBatch
    {
        public IList<PersonalProfileData> PersonalProfileDataList { get; set; } = new List<PersonalProfileData>();

        public IList<PersonalProfileData> FailedPersonalProfileDataList { get; set; } = new List<PersonalProfileData>();
    }

    public class PersonalProfileTransactionData
    {
        public bool IsSuccess { get; set; }

        public bool IsAnyChangeFound { get; set; }

        /// <summary>The transaction with the service's changes; null when nothing changed.</summary>
        public PostOfficeTransaction ModifiedPostOfficeTransaction { get; set; }

        /// <summary>The records the service accepted as a transaction of their own; null when there is no split.</summary>
        public PostOfficeTransaction ValidPostOfficeTransaction { get; set; }

        /// <summary>The records the service refused as a transaction of their own; null when none was refused.</summary>
        public PostOfficeTransaction FailedPostOfficeTransaction { get; set; }

        public PersonalProfileDataBatch PersonalProfileDataBatch { get; set; } = new PersonalProfileDataBatch();

        public IList<string> ErrorMessages { get; set; } = new List<string>();
    }
}
