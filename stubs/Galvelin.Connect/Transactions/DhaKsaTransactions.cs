// Stand-in for the Galvelin.Connect transaction model: the DHA transactions
// (Dha.Transactions: DhaPostOfficeTransaction, PersonRegisterTransaction, MemberRegisterTransaction,
// DhaRootObject with its Member) and the KSA ones (Aladdin.Transactions: KsaPostOfficeTransaction,
// KsaRootObject), all of the one XML shape.
using System.Xml.Linq;
using Galvelin.Common.Primitives;
using Galvelin.Connect.Transactions;

namespace Galvelin.Connect.Dha.Transactions
{
    /// <summary>
    /// A DHA transaction (any type other than person and member register).
    /// </summary>
    public class DhaPostOfficeTransaction : PostOfficeTransaction<DhaRootObject>
    {
        public DhaPostOfficeTransaction(XElement root) : base(root, element => new DhaRootObject(element))
        {
        }
    }

    /// <summary>
    /// A DHA Person.Register.
    /// </summary>
    public class PersonRegisterTransaction : DhaPostOfficeTransaction
    {
        public PersonRegisterTransaction(XElement root) : base(root)
        {
        }
    }

    /// <summary>
    /// A DHA Member.Register.
    /// </summary>
    public class MemberRegisterTransaction : DhaPostOfficeTransaction
    {
        public MemberRegisterTransaction(XElement root) : base(root)
        {
        }
    }

    /// <summary>
    /// A DHA record.
    /// </summary>
    public class DhaRootObject : TransactionRootObject
    {
        public DhaRootObject(XElement element) : base(element)
        {
            XElement member = Child("Member");
            Member = member == null ? null : new DhaMember(member);
        }

        /// <summary>The Member element, or null.</summary>
        public DhaMember Member { get; }
    }

    /// <summary>
    /// A Member element of a DHA record.
    /// </summary>
    public class DhaMember : TransactionObjectBase
    {
        public DhaMember(XElement element) : base(element)
        {
        }

        /// <summary>ID.</summary>
        public Sourceable<string, string> Id
        {
            get => GetString("ID");
            set => SetString("ID", value);
        }
    }
}

namespace Galvelin.Connect.Aladdin.Transactions
{
    /// <summary>
    /// A KSA transaction.
    /// </summary>
    public class KsaPostOfficeTransaction : PostOfficeTransaction<KsaRootObject>
    {
        public KsaPostOfficeTransaction(XElement root) : base(root, element => new KsaRootObject(element))
        {
        }
    }

    /// <summary>
    /// A KSA record.
    /// </summary>
    public class KsaRootObject : TransactionRootObject
    {
        public KsaRootObject(XElement element) : base(element)
        {
        }
    }
}
