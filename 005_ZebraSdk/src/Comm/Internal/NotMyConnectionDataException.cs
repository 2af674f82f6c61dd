/*
 * Exception type that carries only a message for its base Exception.
 */
using System;

namespace Zebra.Sdk.Comm.Internal
{
    class NotMyConnectionDataException : Exception
    {
        public NotMyConnectionDataException(String message)
            : base(message)
        {
        }
    }
}
