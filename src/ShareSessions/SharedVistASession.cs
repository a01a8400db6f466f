/*
 * Acquires the factory's shared session on Open and releases it on Close, so the factory can count
 * users per site.
 */
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.ShareSessions
{
    /// <summary>
    /// One user of a site's shared VistA session.
    /// </summary>
    public class SharedVistASession : IVistASession
    {
        private readonly VistaSessionFactory factory;
        private readonly VistASite site;
        private IVistASession session;

        public SharedVistASession(VistaSessionFactory factory, VistASite site)
        {
            this.factory = factory;
            this.site = site;
        }

        public void Open(VistAConnectionInfo connectionInfo)
        {
            // A second Open on the same instance does not acquire again, which keeps this
            // instance's share of the count at one.
            if (this.session == null)
                this.session = this.factory.Acquire(this.site, connectionInfo);
        }

        public void Close()
        {
            if (this.session == null)
                return;
            // Clearing the field before Release makes a second Close or Dispose do nothing, so the
            // count is not lowered twice.
            this.session = null;
            this.factory.Release(this.site);
        }

        public void Dispose()
        {
            Close();
        }

        public IVistAQuery MakeQuery()
        {
            return this.session.MakeQuery();
        }
    }
}
