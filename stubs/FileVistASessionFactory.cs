// STAND-IN for VistA, which cannot be had here: sessions read the site's data file named by the
// connection string. Its first line holds the access and verify codes that it accepts
// (ACCESS^VERIFY), each further line one scheduled admission (IEN^PATIENT NAME^yyyy-MM-dd HH:mm,
// site time).
using BMS.Utils;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.ShareSessions;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.Stubs
{
    /// <summary>
    /// Makes the session factory of each retrieval method; both read the same site data files.
    /// </summary>
    public class FileVistASessionFactory : ISessionFactory, IVistASessionFactory
    {
        public FileVistASessionFactory(DataRetrievalMethod retrievalMethod = DataRetrievalMethod.Odbc)
        {
            this.RetrievalMethod = retrievalMethod;
        }

        public DataRetrievalMethod RetrievalMethod { get; private set; }

        public IVistASessionFactory MakeSession(DataRetrievalMethod dataRetrivalMethod)
        {
            return new FileVistASessionFactory(dataRetrivalMethod);
        }

        public IVistASession MakeVistASession(VistASite site)
        {
            return new FileVistASession(site);
        }
    }
}
