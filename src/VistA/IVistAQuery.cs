using System;
using System.Collections.Generic;
using BMS.VistaIntegration.Data;

namespace BMS.VistaIntegration.VistA
{
    public interface IVistAQuery
    {
        /// <summary>
        /// The admissions scheduled from start on; a null start is open.
        /// </summary>
        IList<ScheduledAdmission> GetScheduledAdmissions(DateTime? start);

        /// <summary>
        /// The admissions scheduled from start to before end; a null bound is open.
        /// </summary>
        IList<ScheduledAdmission> GetScheduledAdmissions(DateTime? start, DateTime? end);
    }
}
