/*
 * Picks the VistA session factory for a data retrieval method.
 */
using BMS.Utils;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.ShareSessions
{
    public interface ISessionFactory
    {
        IVistASessionFactory MakeSession(DataRetrievalMethod dataRetrivalMethod);
    }
}
