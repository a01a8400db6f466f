using BMS.DataContracts;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    /// <summary>
    /// Tells whether an entry is already integrated for a site's code.
    /// </summary>
    public interface IVistaIntegrationLogChecker
    {
        bool Exists(VistaIntegrationLog log, string vistaCode);
    }
}
