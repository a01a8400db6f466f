using System;
using System.Collections.Generic;
using BMS.VistaWorker2.Writer.Exceptions;

namespace BMS.VistaIntegration.Operations
{
    /// <summary>
    /// The progress of one parameter's run. One instance is raised for Running and again when the
    /// run ends, so it carries the job log row's id and start between the two.
    /// </summary>
    public class ParameterEventArgs : EventArgs
    {
        public enum OperationState
        {
            Running,
            Succeeded,
            PartiallySucceeded,
            Failed
        }

        public ParameterEventArgs(Parameter parameter)
        {
            this.Parameter = parameter;
            this.State = OperationState.Running;
            this.InfoDictionary = new Dictionary<string, EntryProcessingInfo>();
            this.WriterExceptions = new List<WriterException>();
        }

        public Parameter Parameter { get; private set; }
        public OperationState State { get; internal set; }
        public string ErrorMessage { get; set; }
        public int RetrievedEntries { get; internal set; }
        public IDictionary<string, EntryProcessingInfo> InfoDictionary { get; private set; }
        public IList<WriterException> WriterExceptions { get; private set; }
        public int JobLogId { get; set; }
        public DateTime? JobLogStartDate { get; set; }
    }
}
