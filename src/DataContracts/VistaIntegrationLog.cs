namespace BMS.DataContracts
{
    /// <summary>
    /// Marks one VistA entry, by file and IEN, as integrated.
    /// </summary>
    public class VistaIntegrationLog
    {
        public string File { get; set; }
        public string Ien { get; set; }
    }
}
