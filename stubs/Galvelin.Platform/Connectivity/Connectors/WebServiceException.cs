// Stand-in for the Galvelin.Connectivity.Core web service exception, raised when a service cannot be used.
using System;

namespace Galvelin.Connectivity.Core.Connectors.WebServices.Exceptions
{
    public class WebServiceException : Exception
    {
        public WebServiceException(string message) : base(message)
        {
        }

        public WebServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
