// Stand-in for the Galvelin.Connect transaction model: the DOH (HAAD environments) transactions and
// their records: DohPostOfficeTransaction, ClaimSubmissionTransaction, Haad.PersonRegisterTransaction,
// DohRootObject with its Encounter, Activity, Member and Contract elements, and the claim's invoice
// details (an ElectronicMedicalInvoice element of the claim).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Galvelin.Common.Primitives;
using Galvelin.Connect.Entities;

namespace Galvelin.Connect.Transactions
{
    /// <summary>
    /// A DOH transaction (any type other than claim submission and person register).
    /// </summary>
    public class DohPostOfficeTransaction : PostOfficeTransaction<DohRootObject>
    {
        public DohPostOfficeTransaction(XElement root) : base(root, element => new DohRootObject(element))
        {
        }

        /// <summary>The invoice details of every claim that carries them.</summary>
        public IList<ElectronicMedicalInvoice> GetAllElectronicMedicalInvoices()
        {
            return RootObjects.Select(rootObject => rootObject.GetElectronicMedicalInvoice())
                              .Where(invoice => invoice != null)
                              .ToList();
        }

        /// <summary>Removes the invoice details from every claim.</summary>
        public void DeleteAllElectronicMedicalInvoices()
        {
            foreach (DohRootObject rootObject in RootObjects)
            {
                rootObject.DeleteElectronicMedicalInvoice();
            }
        }
    }

    /// <summary>
    /// A DOH Claim.Submission.
    /// </summary>
    public class ClaimSubmissionTransaction : DohPostOfficeTransaction
    {
        public ClaimSubmissionTransaction(XElement root) : base(root)
        {
        }
    }

    /// <summary>
    /// A DOH record: a Claim (with Encounter and Activity elements) or a Person (with a Member
    /// element holding Contract elements), and so on.
    /// </summary>
    public class DohRootObject : TransactionRootObject
    {
        public const string ELECTRONIC_MEDICAL_INVOICE_ELEMENT_NAME = "ElectronicMedicalInvoice";

        public DohRootObject(XElement element) : base(element)
        {
            Encounters = Children("Encounter").Select(e => new DohEncounter(e)).ToList();
            Activities = Children("Activity").Select(e => new DohActivity(e)).ToList();
            XElement member = Child("Member");
            Member = member == null ? null : new DohMember(member);
        }

        /// <summary>Gross.</summary>
        public Sourceable<string, decimal?> Gross
        {
            get => GetDecimal("Gross");
            set => SetDecimal("Gross", value);
        }

        /// <summary>PatientShare.</summary>
        public Sourceable<string, decimal?> PatientShare
        {
            get => GetDecimal("PatientShare");
            set => SetDecimal("PatientShare", value);
        }

        /// <summary>VAT.</summary>
        public Sourceable<string, decimal?> Vat
        {
            get => GetDecimal("VAT");
            set => SetDecimal("VAT", value);
        }

        /// <summary>
        /// The record's EffectiveDate element; without one, the Start of its first encounter.
        /// </summary>
        public Sourceable<string, DateTime?> EffectiveDate
        {
            get
            {
                if (Child("EffectiveDate") != null)
                {
                    return GetDateTime("EffectiveDate");
                }

                XElement encounter = Child("Encounter");
                return encounter == null ? default : XmlFields.GetDateTime(encounter, "Start");
            }
        }

        public IList<DohEncounter> Encounters { get; }

        public IList<DohActivity> Activities { get; }

        /// <summary>The Member element, or null.</summary>
        public DohMember Member { get; }

        public bool HasEncounter() => Encounters.Count > 0;

        /// <summary>
        /// Sets the claim's invoice details (replacing earlier ones).
        /// </summary>
        public void AddElectronicMedicalInvoice(string patientName, string email, string mobile, string vatTrn)
        {
            DeleteElectronicMedicalInvoice();
            XNamespace ns = Element.Name.Namespace;
            var invoice = new XElement(ns + ELECTRONIC_MEDICAL_INVOICE_ELEMENT_NAME);
            XmlFields.SetText(invoice, "PatientName", patientName);
            XmlFields.SetText(invoice, "Email", email);
            XmlFields.SetText(invoice, "Mobile", mobile);
            XmlFields.SetText(invoice, "VatTrn", vatTrn);
            Element.Add(invoice);
        }

        internal ElectronicMedicalInvoice GetElectronicMedicalInvoice()
        {
            XElement invoice = Child(ELECTRONIC_MEDICAL_INVOICE_ELEMENT_NAME);
            if (invoice == null)
            {
                return null;
            }

            return new ElectronicMedicalInvoice
            {
                ClaimId = Id.Value,
                Provider = ProviderId.Value,
                PatientName = XmlFields.GetText(invoice, "PatientName"),
                Email = XmlFields.GetText(invoice, "Email"),
                Mobile = XmlFields.GetText(invoice, "Mobile"),
                VatTrn = XmlFields.GetText(invoice, "VatTrn")
            };
        }

        internal void DeleteElectronicMedicalInvoice()
        {
            foreach (XElement invoice in Children(ELECTRONIC_MEDICAL_INVOICE_ELEMENT_NAME).ToList())
            {
                invoice.Remove();
            }
        }
    }

    /// <summary>
    /// An Encounter element.
    /// </summary>
    public class DohEncounter : TransactionObjectBase
    {
        public DohEncounter(XElement element) : base(element)
        {
        }

        /// <summary>FacilityID.</summary>
        public Sourceable<string, string> FacilityId
        {
            get => GetString("FacilityID");
            set => SetString("FacilityID", value);
        }
    }

    /// <summary>
    /// An Activity element.
    /// </summary>
    public class DohActivity : TransactionObjectBase
    {
        public DohActivity(XElement element) : base(element)
        {
        }

        /// <summary>Net.</summary>
        public Sourceable<string, decimal?> Net
        {
            get => GetDecimal("Net");
            set => SetDecimal("Net", value);
        }

        /// <summary>VAT.</summary>
        public Sourceable<string, decimal?> Vat
        {
            get => GetDecimal("VAT");
            set => SetDecimal("VAT", value);
        }

        /// <summary>VATPercent.</summary>
        public Sourceable<string, decimal?> VatPercent
        {
            get => GetDecimal("VATPercent");
            set => SetDecimal("VATPercent", value);
        }
    }

    /// <summary>
    /// A Member element (of a person register record).
    /// </summary>
    public class DohMember : TransactionObjectBase
    {
        public DohMember(XElement element) : base(element)
        {
            Contracts = Children("Contract").Select(e => new DohContract(e)).ToList();
        }

        /// <summary>ID.</summary>
        public Sourceable<string, string> Id
        {
            get => GetString("ID");
            set => SetString("ID", value);
        }

        public IList<DohContract> Contracts { get; }
    }

    /// <summary>
    /// A Contract element of a member.
    /// </summary>
    public class DohContract : TransactionObjectBase
    {
        public DohContract(XElement element) : base(element)
        {
        }

        /// <summary>RenewalDate.</summary>
        public Sourceable<string, DateTime?> RenewalDate => GetDateTime("RenewalDate");

        /// <summary>ExpiryDate.</summary>
        public Sourceable<string, DateTime?> ExpiryDate => GetDateTime("ExpiryDate");

        /// <summary>GrossPremium.</summary>
        public Sourceable<string, decimal?> GrossPremium => GetDecimal("GrossPremium");

        /// <summary>CollectedPremium.</summary>
        public Sourceable<string, decimal?> CollectedPremium
        {
            get => GetDecimal("CollectedPremium");
            set => SetDecimal("CollectedPremium", value);
        }

        /// <summary>VAT.</summary>
        public Sourceable<string, decimal?> Vat
        {
            get => GetDecimal("VAT");
            set => SetDecimal("VAT", value);
        }

        /// <summary>VATPercent.</summary>
        public Sourceable<string, decimal?> VatPercent
        {
            get => GetDecimal("VATPercent");
            set => SetDecimal("VATPercent", value);
        }
    }
}

namespace Galvelin.Connect.Transactions.Haad
{
    /// <summary>
    /// A DOH Person.Register.
    /// </summary>
    public class PersonRegisterTransaction : DohPostOfficeTransaction
    {
        public PersonRegisterTransaction(XElement root) : base(root)
        {
        }
    }
}
