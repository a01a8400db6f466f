using System;

namespace BMS.VistaIntegration.Data
{
    public class ScheduledAdmission
    {
        public string IEN { get; set; }
        public string PatientName { get; set; }
        /// <summary>
        /// In the site's time.
        /// </summary>
        public DateTime? ScheduledDate { get; set; }
    }
}
