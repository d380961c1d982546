/*
 * Gets a bearer token through an OAuth client-credentials request, then posts a list of electronic
 * medical invoices to a remote API using that token. The class keeps no token between calls, so
 * the caller passes the result of GetToken to SendElectronicMedicalInvoices. Each method creates
 * and disposes its own HttpClient and blocks on the asynchronous calls with .Result.
 */
using Galvelin.Common.Services.CryptoServices;
using Galvelin.Connect.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace VelriTia.BusinessLayer.Services
{
    public class ElectronicMedicalInvoiceApiInvoker : Contracts.IElectronicMedicalInvoiceApiInvoker
    {
        public ElectronicMedicalInvoiceApiInvoker(ICryptoProcessingService cryptoProcessingService )
        {
            _cryptoProcessingService = cryptoProcessingService;
        }
        private ICryptoProcessingService _cryptoProcessingService;
        /// <summary>
        /// Holds only ciphertext; GetToken hands it to the crypto service and puts the decrypted
        /// value in the request.
        /// </summary>
        private string CLIENT_SECRET_ENCRYPTED = "<encrypted-client-secret>";

        /// <summary>
        /// The client secret is decrypted on every call, so a token request always depends on the
        /// crypto service. An error status throws HttpRequestException.
        /// </summary>
        public string GetToken()
        {
            using var client = new HttpClient();
            // The anonymous object is serialized to JSON as the client-credentials request body,
            // with the secret decrypted inline while it is built.
            var auth0Response = client.PostAsync("https://auth.example/oauth/token",
            new StringContent(JsonConvert.SerializeObject(new
            {
                audience = "https://auth.example/api/v2/",
                grant_type = "client_credentials",
                client_id = "<client-id>",
                client_secret = _cryptoProcessingService.DecryptValue(CLIENT_SECRET_ENCRYPTED)                
            }), Encoding.UTF8, "application/json")).Result;
            auth0Response.EnsureSuccessStatusCode();

            var auth0ResultAsString = auth0Response.Content.ReadAsStringAsync().Result;
            dynamic auth0Result = JsonConvert.DeserializeObject(auth0ResultAsString);

            // The token is read from the "access_token" property of the untyped JSON response.
            return (string)auth0Result["access_token"];
        }

        /// <summary>
        /// An error status throws HttpRequestException; the response body is parsed but its
        /// content is not acted on.
        /// </summary>
        public void SendElectronicMedicalInvoices(string accessToken, IList<ElectronicMedicalInvoice> electronicMedicalInvoices)
        {
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer",accessToken );


            // NullValueHandling.Ignore leaves null properties of each invoice out of the JSON
            // instead of sending them as explicit nulls.
            var result = client.PostAsync("https://assist.example/api/ElectronicMedicalInvoices",
             new StringContent(JsonConvert.SerializeObject(electronicMedicalInvoices, new JsonSerializerSettings()
             {
                 NullValueHandling = NullValueHandling.Ignore
             }), Encoding.UTF8, "application/json")).Result;
            result.EnsureSuccessStatusCode();

            var resultAsString = result.Content.ReadAsStringAsync().Result;
            dynamic resultAsObject = JsonConvert.DeserializeObject(resultAsString);

        }
    }
}
