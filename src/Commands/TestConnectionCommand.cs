/*
 * Checks whether a VistA site can be reached by opening a session with the given connection info
 * and then closing it. The result is left in Succes and ErrorMessage for the caller to read after
 * Run returns.
 */
using BMS.Utils;
using BMS.VistaIntegration.Exceptions;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.Commands
{
    public class TestConnectionCommand
    {
        private readonly IVistASessionFactory sessionFactory;

        private static readonly BmsLogger Logger = new BmsLogger("VistaIntegration TestConnectionCommand Message: ");

        public bool Succes { get; private set; }
        public string ErrorMessage { get; private set; }

        public TestConnectionCommand(IVistASessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        public void Run(VistASite site, VistAConnectionInfo connection)
        {
            // Declared outside the try so the finally block can close a session that was created
            // even if Open then failed.
            IVistASession session = null;
            try
            {                
                session = sessionFactory.MakeVistASession(site);
                session.Open(connection);
                Succes = true;
            } catch (VistAConnectionException e)
            {
                Succes = false;
                ErrorMessage = e.Message;
                // The full exception text is logged only when it wraps an inner cause; otherwise
                // only ErrorMessage keeps the message.
                if (e.InnerException != null)
                {
                    Logger.LogError(e.ToString());
                } 
            }
            finally
            {
                // Session is still null when MakeVistASession itself threw, so there is nothing to
                // close. Exceptions other than VistAConnectionException still pass through here
                // and propagate.
                if (session != null)
                    session.Close();
            }
        }
    }
}
