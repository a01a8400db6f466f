namespace BMS.VistaIntegration.Operations
{
    /// <summary>
    /// How many entries of one kind were written, and how many failed.
    /// </summary>
    public class EntryProcessingInfo
    {
        public int ProcessedWithSuccesEntries { get; internal set; }
        public int ProcessedWithFaildEntries { get; internal set; }
    }
}
