using System;
using BMS.Utils;

namespace BMS.DataContracts
{
    /// <summary>
    /// One audited run of a data type for a site, as the server stores it.
    /// </summary>
    public class JobLogInfo
    {
        public int Id { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public VistaDataType RetrievedDataType { get; set; }
        public JobStatus Status { get; set; }
        public string VistaId { get; set; }
        public string VistaName { get; set; }
        public DataRetrievalMethod RetrievalMethod { get; set; }
        public DateTime? QueryStartDate { get; set; }
        public DateTime? QueryEndDate { get; set; }
        public JobLaunchType LaunchType { get; set; }
        public string Details { get; set; }
        public string ErrorMessage { get; set; }
        public int RetrievedEntriesNumber { get; set; }
    }
}
