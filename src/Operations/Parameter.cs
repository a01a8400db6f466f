/*
 * Immutable carrier of the data type and optional start and end dates for one integration run;
 * only JobLaunchType can change after construction.
 */
using System;
using BMS.Utils;


namespace BMS.VistaIntegration.Operations
{
    public class Parameter
    {
        public Parameter(VistaDataType type, DateTime? startDate, DateTime? endDate)
        {
            Type = type;
            StartDateParam = startDate;
            EndDateParam = endDate;

        }
        public VistaDataType Type { get; private set; }
        public DateTime? StartDateParam { get; private set; }
        public DateTime? EndDateParam { get; private set; }

        /// <summary>
        /// ScheduledAdmissionProcessor reads this to decide whether EndDateParam is sent to the
        /// query.
        /// </summary>
        public JobLaunchType JobLaunchType { get; set; }
    }
}
