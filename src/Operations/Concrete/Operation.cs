/*
 * Runs the parameters one after another against one writer manager for the site and reports each
 * through TypeUpdating and TypeUpdated. A WriterException counts as one failed entry and the loop
 * continues. Any other exception ends that parameter as Failed, but the run goes on to the next
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BMS.Utils;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.Operations.Concrete.EntryProcessors;
using BMS.VistaIntegration.VistA;
using BMS.VistaWorker2.Writer;
using BMS.VistaWorker2.Writer.Exceptions;

namespace BMS.VistaIntegration.Operations.Concrete
{
    /// <summary>
    /// Runs each parameter in turn through its entry processor and the site's writer.
    /// </summary>
    public class Operation : BaseOperation
    {
        private const int MaxWriterExceptions = 10;

        private readonly VistASite site;

        public Operation(VistASite site, IList<Parameter> parameters)
            : base(parameters)
        {
            this.site = site;
        }

        public override void Run(IVistASession session, IWriterManagerFactory writerManagerFactory, CancellationToken cancellationToken)
        {
            // One writer manager serves every parameter and is disposed after the last one.
            using (var writerManager = writerManagerFactory.MakeWriterManager(this.site))
            {
                foreach (var param in Parameters)
                {
                    var e = new ParameterEventArgs(param);
                    OnTypeUpdating(e);
                    try
                    {
                        using (var processor = MakeEntryProcessor(param, writerManager, session))
                            Process(processor, e, cancellationToken);
                    }
                    catch (Exception ex)
                    {
                        // Cancellation arrives here as OperationCanceledException too, so it is
                        // reported as Failed and the loop goes on to the next parameter.
                        e.State = ParameterEventArgs.OperationState.Failed;
                        e.ErrorMessage = ex.Message;
                    }
                    OnTypeUpdated(e);
                }
            }
        }

        private static IEntryProcessor MakeEntryProcessor(Parameter param, IWriterManager writerManager, IVistASession session)
        {
            // Only a parameter whose type is exactly SA is supported, so a combined value such as
            // ADT, SA falls through to the exception.
            if (param.Type == VistaDataType.SA)
                return new ScheduledAdmissionProcessor(writerManager, param, session.MakeQuery());
            throw new NotSupportedException(string.Format("There is no entry processor for data type {0}.", Utilities.ToString(param.Type)));
        }

        private static void Process(IEntryProcessor processor, ParameterEventArgs e, CancellationToken cancellationToken)
        {
            var info = new EntryProcessingInfo();
            e.InfoDictionary[Utilities.ToString(e.Parameter.Type)] = info;
            while (processor.HasMoreEntries)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // A null result means the entry was skipped as already integrated, so it
                    // counts neither as a success nor as a failure.
                    if (processor.ProcessNextEntry() != null)
                        info.ProcessedWithSuccesEntries++;
                }
                catch (WriterException ex)
                {
                    info.ProcessedWithFaildEntries++;
                    // Only the first ten writer exceptions are kept, while the failure count keeps
                    // growing.
                    if (e.WriterExceptions.Count < MaxWriterExceptions)
                        e.WriterExceptions.Add(ex);
                }
            }
            e.RetrievedEntries = processor.RetrievedEntries;
            // For example, 2 failures among 12 retrieved entries give PartiallySucceeded with the
            // message "2 of 12 entries could not be written."
            if (info.ProcessedWithFaildEntries == 0)
                e.State = ParameterEventArgs.OperationState.Succeeded;
            else
            {
                e.State = ParameterEventArgs.OperationState.PartiallySucceeded;
                e.ErrorMessage = string.Format("{0} of {1} entries could not be written.", info.ProcessedWithFaildEntries, e.RetrievedEntries);
            }
        }
    }
}
