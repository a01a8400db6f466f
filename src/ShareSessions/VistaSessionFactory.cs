using System.Collections.Generic;
using BMS.Utils;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.ShareSessions
{
    /// <summary>
    /// Makes sessions that share one open VistA session per site among the runs that use it at the
    /// same time: the first Open opens it, the last Close closes it.
    /// </summary>
    public class VistaSessionFactory : IVistASessionFactory
    {
        #region Members

        private readonly IVistASessionFactory concreteFactory;
        private readonly Dictionary<string, IVistASession> openSessions = new Dictionary<string, IVistASession>();
        private readonly Dictionary<string, int> users = new Dictionary<string, int>();

        #endregion

        public VistaSessionFactory(IVistASessionFactory concreteFactory)
        {
            this.concreteFactory = concreteFactory;
        }

        public DataRetrievalMethod RetrievalMethod
        {
            get { return this.concreteFactory.RetrievalMethod; }
        }

        public IVistASession MakeVistASession(VistASite site)
        {
            return new SharedVistASession(this, site);
        }

        /// <summary>
        /// The site's open session, opened first when no one uses it.
        /// </summary>
        internal IVistASession Acquire(VistASite site, VistAConnectionInfo connectionInfo)
        {
            lock (this.openSessions)
            {
                IVistASession session;
                if (!this.openSessions.TryGetValue(site.Id, out session))
                {
                    session = this.concreteFactory.MakeVistASession(site);
                    session.Open(connectionInfo);
                    this.openSessions[site.Id] = session;
                    this.users[site.Id] = 0;
                }
                this.users[site.Id]++;
                return session;
            }
        }

        /// <summary>
        /// Closes the site's session when its last user releases it.
        /// </summary>
        internal void Release(VistASite site)
        {
            lock (this.openSessions)
            {
                if (--this.users[site.Id] > 0)
                    return;
                this.openSessions[site.Id].Dispose();
                this.openSessions.Remove(site.Id);
                this.users.Remove(site.Id);
            }
        }
    }
}
