using System.Collections.Generic;
using BMS.DataContracts;
using BMS.ServicesWrapper.BMService;
using BMS.VistaWorker2.Writer.Implementation.Concrete;

namespace BMS.VistaIntegration.LogCheckers
{
    /// <summary>
    /// Asks the server once which of the given logs it already holds for a site, then answers from that set.
    /// </summary>
    public class HashSetLogChecker : IVistaIntegrationLogChecker
    {
        private readonly HashSet<string> existingLogs = new HashSet<string>();

        public HashSetLogChecker(IEnumerable<VistaIntegrationLog> logs, string vistaCode)
        {
            foreach (var log in BMSFactory.BedManagerOperationsClientWindows.FilterExistingVistaIntegrationLogs(logs, vistaCode))
                this.existingLogs.Add(Key(log));
        }

        public bool Exists(VistaIntegrationLog log, string vistaCode)
        {
            return this.existingLogs.Contains(Key(log));
        }

        private static string Key(VistaIntegrationLog log)
        {
            return log.File + "^" + log.Ien;
        }
    }
}
