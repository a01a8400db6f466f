/*
 * Makes the writer manager that one run of an operation uses for a site.
 */
using BMS.VistaIntegration.Data;

namespace BMS.VistaWorker2.Writer
{
    public interface IWriterManagerFactory
    {
        IWriterManager MakeWriterManager(VistASite site);
    }
}
