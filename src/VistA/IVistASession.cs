using System;

namespace BMS.VistaIntegration.VistA
{
    /// <summary>
    /// A connection to a VistA site; Dispose closes it.
    /// </summary>
    public interface IVistASession : IDisposable
    {
        /// <summary>
        /// Connects and signs on; throws VistAConnectionException when either fails.
        /// </summary>
        void Open(VistAConnectionInfo connectionInfo);

        /// <summary>
        /// Harmless on a session that never opened.
        /// </summary>
        void Close();

        IVistAQuery MakeQuery();
    }
}
