// Replaces the Element cluster's API client for this repository: the errors it raises.
using System;

namespace PelroTo.Core.Exceptions
{
    /// <summary>
    /// The cluster could not be reached, or refused the credentials.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// The cluster answered with a JSON-RPC error.
    /// </summary>
    public class ApiServerException : Exception
    {
        public ApiServerException(string name, int code, string message) : base(message)
        {
            Name = name ?? string.Empty;
            Code = code;
        }

        public string Name { get; }
        public int Code { get; }
    }
}
