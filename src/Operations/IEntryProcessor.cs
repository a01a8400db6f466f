using System;
using BMS.VistaWorker2.Writer;
using BMS.VistaWorker2.Writer.Implementation.Concrete;

namespace BMS.VistaIntegration.Operations
{
    /// <summary>
    /// Writes fetched VistA entries one at a time.
    /// </summary>
    public interface IEntryProcessor : IDisposable
    {
        DateTime? EntryFilterDateTime { get; }
        bool HasMoreEntries { get; }
        IWriterManager WriterManager { get; }
        int RetrievedEntries { get; }

        /// <summary>
        /// Writes the next entry; null when it was skipped as already integrated.
        /// </summary>
        string ProcessNextEntry();

        void InitLogCheck(IVistaIntegrationLogChecker logChecker);
    }
}
