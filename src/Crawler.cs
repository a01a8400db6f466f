using System.Threading;
using BMS.VistaIntegration.Operations;
using BMS.VistaWorker2.Writer;

namespace BMS.VistaIntegration
{
    /// <summary>
    /// What the scheduled runs share: the running tasks, the writers and the token that stops them.
    /// </summary>
    public class Crawler
    {
        public Crawler(IWriterManagerFactory writerManagerFactory)
        {
            this.OperationManager = new OperationManager();
            this.WriterManagerFactory = writerManagerFactory;
            this.CancellationTokenSource = new CancellationTokenSource();
        }

        public OperationManager OperationManager { get; private set; }
        public IWriterManagerFactory WriterManagerFactory { get; private set; }
        public CancellationTokenSource CancellationTokenSource { get; private set; }
    }
}
