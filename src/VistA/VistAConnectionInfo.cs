/*
 * Holds the connection string and the access and verify codes used to open a VistA session; the
 * values are set once in the constructor and are read-only afterwards.
 */
namespace BMS.VistaIntegration.VistA
{
  public class VistAConnectionInfo
  {
    #region Constructors

    public VistAConnectionInfo(string connectionString, string accessCode, string verifyCode)
    {
      ConnectionString = connectionString;
      AccessCode = accessCode;
      VerifyCode = verifyCode;
    }

    #endregion

    #region Properties

    public string ConnectionString { get; private set; }
    public string AccessCode { get; private set; }
    public string VerifyCode { get; private set; }

    #endregion
  }
}
