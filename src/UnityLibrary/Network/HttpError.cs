/*
 * Holds the outcome of a failed HTTP call: a status code, an error text and an optional message.
 * It can be built from a WebException, from any other exception, from a plain string or from
 * explicit values. ToString returns only the error text.
 */
namespace UnityLibrary.Network
{
    using System.Net;

    public class HttpError : IHttpError
    {
        /// <summary>
        /// This is the zero status given by the string-only constructor, which is outside the
        /// defined HttpStatusCode names.
        /// </summary>
        public const HttpStatusCode UnknownCode = 0;

        public HttpError()
        {
        }

        public HttpError(WebException ex)
        {
            // This casts the WebExceptionStatus value straight to HttpStatusCode, so Status holds
            // the transport status number rather than a server response code.
            Status = (HttpStatusCode)ex.Status;
            Error = ex.ToString();
        }

        public HttpError(System.Exception ex)
        {
            // Any exception that is not given a status is reported as SeeOther.
            Status = HttpStatusCode.SeeOther;
            Error = ex.ToString();
        }

        public HttpError(HttpStatusCode statusCode, System.Exception ex)
        {
            Status = statusCode;
            Error = ex.ToString();
        }

        public HttpError(string error)
        {
            Status = HttpError.UnknownCode;
            Error = error;
        }

        public HttpError(HttpStatusCode statusCode, string error, string message = null)
        {
            Status = statusCode;
            Error = error;
            Message = message;
        }

        public HttpStatusCode Status { get; private set; }

        public string Error { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            return Error;
        }
    }
}
