/*
 * Declares a two-step invoice sender: first get an access token, then pass that token with the
 * invoice list to the send call.
 */
using Galvelin.Connect.Entities;
using System.Collections.Generic;

namespace VelriTia.BusinessLayer.Services.Contracts
{
    public interface IElectronicMedicalInvoiceApiInvoker
    {
        string GetToken();
        void SendElectronicMedicalInvoices(string accessToken, IList<ElectronicMedicalInvoice> electronicMedicalInvoices);
    }
}
