/*
 * Gives each VistA site a new WriterManager of its own for writing what is pulled from it.
 */
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    public class WriterManagerFactory : IWriterManagerFactory
    {
        public IWriterManager MakeWriterManager(VistASite site)
        {
            return new WriterManager(site);
        }
    }
}
