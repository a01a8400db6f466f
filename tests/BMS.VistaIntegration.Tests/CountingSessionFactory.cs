using System.Collections.Generic;
using System.Threading;
using BMS.Utils;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.Tests
{
    /// <summary>
    /// A VistA session factory that counts what is made, opened and closed, and can hold
    /// MakeVistASession until its gate is set; its query is always empty.
    /// </summary>
    internal class CountingSessionFactory : IVistASessionFactory, IVistASession, IVistAQuery
    {
        public ManualResetEventSlim Gate = new ManualResetEventSlim(true);
        public int Made, Opened, Closed;

        public DataRetrievalMethod RetrievalMethod { get { return DataRetrievalMethod.Odbc; } }

        public IVistASession MakeVistASession(VistASite site)
        {
            Interlocked.Increment(ref Made);
            Gate.Wait();
            return this;
        }

        public void Open(VistAConnectionInfo connectionInfo) { Opened++; }
        public void Close() { Closed++; }
        public void Dispose() { Close(); }
        public IVistAQuery MakeQuery() { return this; }
        public IList<ScheduledAdmission> GetScheduledAdmissions(System.DateTime? start) { return new List<ScheduledAdmission>(); }
        public IList<ScheduledAdmission> GetScheduledAdmissions(System.DateTime? start, System.DateTime? end) { return new List<ScheduledAdmission>(); }
    }
}
