/*
 * Three exception types that only pass a message to Exception, with no other constructor or field.
 */
using System;

namespace PelroTo.Exceptions
{
    public class ParameterException : Exception
    {
        public ParameterException(string message) : base(message) { }
    }

    public class RequestException : Exception
    {
        public RequestException(string message) : base(message) { }
    }

    public class VolumeException : Exception
    {
        public VolumeException(string message) : base(message) { }
    }
}
