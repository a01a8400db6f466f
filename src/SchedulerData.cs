/*
 * Bundles a VistA site, its connection details, a session factory and a set of data types into one
 * object whose values are set only by the constructor.
 */
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.VistA;
using BMS.Utils;

namespace BMS.VistaIntegration
{
    public class SchedulerData
    {
        /// <summary>
        /// Stores each argument as given, without null checks.
        /// </summary>
        public SchedulerData(VistASite site, VistAConnectionInfo connectionInfo, IVistASessionFactory sessionFactory, VistaDataType types)
        {
            this.Site = site;
            this.Types = types;
            this.SessionFactory = sessionFactory;
            this.ConnectionInfo = connectionInfo;
        }

        /// <summary>
        /// The private setters mean outside code can read these values but not replace them.
        /// </summary>
        public VistaDataType Types { get; private set; }

        public IVistASessionFactory SessionFactory { get; private set; }
        public VistAConnectionInfo ConnectionInfo { get; private set; }
        public VistASite Site { get; private set; }
    }
}
