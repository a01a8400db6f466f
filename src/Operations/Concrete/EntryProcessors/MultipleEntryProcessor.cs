/*
 * Presents an ordered list of entry processors as one processor, drawing each entry from the first
 * inner processor that still has entries and moving forward through the list. InitEntriesProcessor
 * has to be called before any other member except the constructor and EntryFilterDateTime, because
 * the list stays null until then. The HasMoreEntries answer is cached and cleared on every
 * ProcessNextEntry call.
 */
using System;
using System.Collections.Generic;
using BMS.VistaWorker2.Writer;
using BMS.Schedulers;
using BMS.Utils;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
namespace BMS.VistaIntegration.Operations.Concrete.EntryProcessors
{
    public class MultipleEntryProcessor : IEntryProcessor
    {
        #region Fields

        /// <summary>
        /// Cached answer of GetHasMoreEntries; null means it must be recomputed, since processing
        /// an entry can exhaust an inner processor.
        /// </summary>
        private bool? hasMoreEntries;
        private IList<IEntryProcessor> entriesProcessor;
        #endregion

        #region Properties

        public DateTime? EntryFilterDateTime { get { return null; } }
        public bool HasMoreEntries
        {
            get
            {
                if (!hasMoreEntries.HasValue)
                    hasMoreEntries = GetHasMoreEntries();
                return hasMoreEntries.Value;
            }
        }

        public IWriterManager WriterManager { get; private set; }

        public int RetrievedEntries
        {
            get
            {
                var result = 0;
                for (var i = 0; i < entriesProcessor.Count; i++)
                {
                    result += entriesProcessor[i].RetrievedEntries;
                }
                return result;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true as soon as any inner processor reports more entries; an empty list yields
        /// false.
        /// </summary>
        private bool GetHasMoreEntries()
        {
            for (var i = 0; i < entriesProcessor.Count; i++)
            {
                if (entriesProcessor[i].HasMoreEntries)
                    return true;
            }
            return false;
        }

        public void InitEntriesProcessor(IList<IEntryProcessor> entriesProcessor)
        {
            this.entriesProcessor = entriesProcessor;
        }

        /// <summary>
        /// Position of the current inner processor; it only moves forward and is never reset, so
        /// exhausted processors are not checked again.
        /// </summary>
        private int index = 0;

        #endregion

        #region c'tor

        public MultipleEntryProcessor(IWriterManager writerManager)
        {
            this.WriterManager = writerManager;
        }

        #endregion


        public string ProcessNextEntry()
        {
            if (!this.HasMoreEntries)
                throw new InvalidOperationException();
            hasMoreEntries = null;
            // Stops at the last processor so index stays in range; with three processors where the
            // first two are exhausted, index goes 0, 1, 2.
            while (index < entriesProcessor.Count - 1 && !entriesProcessor[index].HasMoreEntries)
                index++;
            return entriesProcessor[index].ProcessNextEntry();
        }

        public void Dispose()
        {
            // Disposes every inner processor.
            entriesProcessor.ForEach(s => s.Dispose());
        }

        public void InitLogCheck(IVistaIntegrationLogChecker logChecker)
        {
            // Hands the same log checker to every inner processor.
            entriesProcessor.ForEach(s => s.InitLogCheck(logChecker));
        }
    }
}
