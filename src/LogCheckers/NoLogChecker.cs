/*
 * Implements the integration log checker so that every existence check reports no matching log.
 */
using BMS.DataContracts;
using BMS.VistaWorker2.Writer.Implementation.Concrete;

namespace BMS.VistaIntegration.LogCheckers
{
    public class NoLogChecker : IVistaIntegrationLogChecker
    {
        public bool Exists(VistaIntegrationLog log, string vistaCode)
        {
            // Neither argument is read, so null inputs also return false.
            return false;
        }
    }
}
