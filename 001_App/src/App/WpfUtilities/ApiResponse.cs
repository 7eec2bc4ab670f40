using System.Net;

namespace App.WpfUtilities
{
    /// <summary>
    /// Body and status of a request made by LicenseManager.RequestWithRetries; a request that failed
    /// every try has the body LicenseManager.ErrorContent.
    /// </summary>
    public class ApiResponse
    {
        public ApiResponse(string body, HttpStatusCode statusCode)
        {
            ErrorMessage = body;
            HttpStatusCode = statusCode;
        }

        public string ErrorMessage { get; }

        public HttpStatusCode HttpStatusCode { get; }
    }
}
