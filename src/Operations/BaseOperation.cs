using System;
using System.Collections.Generic;
using System.Threading;
using BMS.VistaIntegration.VistA;
using BMS.VistaWorker2.Writer;

namespace BMS.VistaIntegration.Operations
{
    /// <summary>
    /// Pulls the data of its parameters from a VistA session, raising TypeUpdating when a type
    /// starts and TypeUpdated when it ends.
    /// </summary>
    public abstract class BaseOperation
    {
        protected BaseOperation(IList<Parameter> parameters)
        {
            this.Parameters = parameters;
        }

        public IList<Parameter> Parameters { get; private set; }

        public event EventHandler<ParameterEventArgs> TypeUpdating;
        public event EventHandler<ParameterEventArgs> TypeUpdated;

        public abstract void Run(IVistASession session, IWriterManagerFactory writerManagerFactory, CancellationToken cancellationToken);

        protected void OnTypeUpdating(ParameterEventArgs e)
        {
            if (TypeUpdating != null)
                TypeUpdating(this, e);
        }

        protected void OnTypeUpdated(ParameterEventArgs e)
        {
            if (TypeUpdated != null)
                TypeUpdated(this, e);
        }
    }
}
