/*
 * Describes an HTTP failure by its status code, error text and message.
 */
using System.Net;

namespace UnityLibrary.Network
{
    public interface IHttpError
    {
        HttpStatusCode Status { get; }
        string Error { get; }
        string Message { get; }
    }
}
