/*
 * Makes sessions for a site and reports the retrieval method they use.
 */
using BMS.Utils;
using BMS.VistaIntegration.Data;

namespace BMS.VistaIntegration.VistA
{
    public interface IVistASessionFactory
    {
        DataRetrievalMethod RetrievalMethod { get; }

        IVistASession MakeVistASession(VistASite site);
    }
}
