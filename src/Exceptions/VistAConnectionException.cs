/*
 * Serializable exception for connection failures, offering the usual exception constructors plus
 * one that wraps a cause under a fixed message.
 */
using System;
using System.Runtime.Serialization;

namespace BMS.VistaIntegration.Exceptions
{
    [Serializable]
    public class VistAConnectionException : Exception
    {
        public VistAConnectionException() 
        { 
        }

        public VistAConnectionException(string message) : base(message) 
        {
        }

        /// <summary>
        /// Wraps a lower-level error under a fixed generic message, keeping the original as
        /// InnerException.
        /// </summary>
        public VistAConnectionException(Exception innerException)
            : base("An connection error occurred. See bms service log for details.", innerException) 
        {
        }

        public VistAConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; the Serializable attribute relies on this
        /// constructor.
        /// </summary>
        public VistAConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
