/*
 * Feeds an in-memory list of entries to a writer manager one at a time, using a single index to
 * track the next entry. Operation drives it by checking HasMoreEntries before each call to
 * ProcessNextEntry.
 */
using System;
using System.Collections.Generic;
using BMS.VistaWorker2.Writer;
using BMS.VistaWorker2.Writer.Implementation.Concrete;

namespace BMS.VistaIntegration.Operations.Concrete.EntryProcessors
{
    /// <summary>
    /// Writes a fetched list of entries in its order.
    /// </summary>
    public class ListEntryProcessor<T> : IEntryProcessor
    {
        #region Fields

        private readonly Func<T, DateTime?> filterDateTimeFunc;
        private IVistaIntegrationLogChecker logChecker;
        private int index = 0;

        #endregion

        public ListEntryProcessor(IWriterManager writerManager, IList<T> entries, Func<T, DateTime?> filterDateTimeFunc)
        {
            this.WriterManager = writerManager;
            // A null list is treated as empty, so HasMoreEntries is false at once and
            // RetrievedEntries is 0.
            this.Entries = entries ?? new List<T>();
            this.filterDateTimeFunc = filterDateTimeFunc;
        }

        #region Properties

        public IList<T> Entries { get; private set; }
        public IWriterManager WriterManager { get; private set; }
        public int RetrievedEntries { get { return Entries.Count; } }
        public bool HasMoreEntries { get { return index < Entries.Count; } }

        public DateTime? EntryFilterDateTime
        {
            // The filter date of the entry still to be written, or null when there is no filter
            // function or every entry has been processed.
            get { return filterDateTimeFunc == null || !HasMoreEntries ? null : filterDateTimeFunc(Entries[index]); }
        }

        #endregion

        public void InitLogCheck(IVistaIntegrationLogChecker logChecker)
        {
            this.logChecker = logChecker;
        }

        public string ProcessNextEntry()
        {
            // The index advances before Write runs, so an entry whose write throws is not retried
            // and the caller's loop moves on.
            return WriterManager.Write(Entries[index++], logChecker);
        }

        public void Dispose()
        {
        }
    }
}
