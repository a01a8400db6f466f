using System;

namespace BMS.VistaWorker2.Writer.Exceptions
{
    /// <summary>
    /// An entry could not be written to the server.
    /// </summary>
    public class WriterException : Exception
    {
        public WriterException(string message) : base(message)
        {
        }

        public WriterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
