// Part of the document-server stand-in (stubs/WorkServer): an error answered as status + error JSON.
using System;

namespace WorkServer
{
    /// <summary>
    /// Thrown by a route to answer with an HTTP status and the body
    /// <c>{"error":{"code":…,"message":…}}</c>.
    /// </summary>
    public sealed class ApiException : Exception
    {
        public ApiException(int status, string code, string message)
            : base(message)
        {
            Status = status;
            Code = code;
        }

        public int Status { get; }

        public string Code { get; }

        public static ApiException NotFound(string what) => new ApiException(404, "not_found", what + " not found");

        public static ApiException BadRequest(string message) => new ApiException(400, "bad_request", message);

        public static ApiException Conflict(string message) => new ApiException(409, "conflict", message);
    }
}
