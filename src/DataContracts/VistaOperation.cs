using System;
using BMS.Utils;

namespace BMS.DataContracts
{
    /// <summary>
    /// The state of one data type's pulls for a site: the end of its last good run and its
    /// consecutive MDWS failures.
    /// </summary>
    public class VistaOperation
    {
        public VistaDataType DataType { get; set; }
        /// <summary>
        /// In UTC; null when the type has never run.
        /// </summary>
        public DateTime? LastRunning { get; set; }
        public string VistaSiteId { get; set; }
        public int CounterFailed { get; set; }
    }
}
