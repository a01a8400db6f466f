using System;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete;

namespace BMS.VistaWorker2.Writer
{
    /// <summary>
    /// Writes a site's VistA entries to the server.
    /// </summary>
    public interface IWriterManager : IDisposable
    {
        VistASite Site { get; }

        /// <summary>
        /// Writes the entry unless the checker says it is already integrated; returns its IEN, or
        /// null when it was skipped. Throws WriterException when the server refuses it.
        /// </summary>
        string Write(object entry, IVistaIntegrationLogChecker logChecker);
    }
}
