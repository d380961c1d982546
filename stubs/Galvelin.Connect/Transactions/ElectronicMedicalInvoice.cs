// Stand-in for the Galvelin.Connect transaction model: ElectronicMedicalInvoice, the invoice
// details a claim may carry (sent to the invoice API and removed from the uploaded file).
namespace Galvelin.Connect.Entities
{
    public class ElectronicMedicalInvoice
    {
        public string ClaimId { get; set; }

        public string Provider { get; set; }

        public string PatientName { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        public string VatTrn { get; set; }
    }
}
