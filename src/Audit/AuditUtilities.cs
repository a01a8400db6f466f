/*
 * Creates and stores job log records for VistA data retrieval runs through the bed manager
 * operations client. MakeJobLog builds a Running entry stamped in the site's local time.
 * OperationUpdated and OperationFailed later change that same object and then add it when its Id
 * is 0 or update it otherwise. OperationUpdated takes the id and start date from the
 * ParameterEventArgs and writes them back, so a later event for the same args updates the stored
 * row instead of adding a second one.
 */
#region Using Directives

using System;
using System.Text;

using BMS.ServicesWrapper.BMService;

using BMS.Utils;
using BMS.DataContracts;
using BMS.VistaWorker2.Writer.Exceptions;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.Operations;

#endregion

namespace BMS.VistaIntegration.Audit
{
    static class AuditUtilities
    {
        #region Constants and Data Members

        #endregion

        // audit utilities providing methods for logging vista integration operations in the database

        #region Construction and Finalization

        #endregion

        #region Operations

        public static JobLogInfo MakeJobLog(Parameter param, VistASite site, DataRetrievalMethod dataRetrievalMethod)
        {
            JobLogInfo jL = new JobLogInfo();
            // The current UTC time is converted to the site's clock, so stored dates are in site
            // time rather than UTC.
            jL.StartDate = Utilities.ConvertToSiteDateTime(site, DateTime.UtcNow);
            jL.EndDate = null;
            jL.RetrievedDataType = param.Type;
            jL.Status = JobStatus.Running;
            jL.VistaId = site.Id;
            jL.VistaName = site.Name;
            jL.RetrievalMethod = dataRetrievalMethod;
            // The query bounds keep their value and are only relabelled as UTC kind, with no
            // conversion; a missing bound stays null.
            jL.QueryStartDate = param.StartDateParam == null ? (DateTime?)null : DateTime.SpecifyKind(param.StartDateParam.Value, DateTimeKind.Utc);
            jL.QueryEndDate = param.EndDateParam == null ? (DateTime?)null : DateTime.SpecifyKind(param.EndDateParam.Value, DateTimeKind.Utc);
            return jL;
        }


        public static void OperationFailed(VistASite site, JobLogInfo jobLog, string errorMsg, string details)
        {
            // Captured before any field changes, because an Id of 0 means the entry has never been
            // stored.
            bool addJob = jobLog.Id == 0;
            jobLog.EndDate = Utilities.ConvertToSiteDateTime(site, DateTime.UtcNow);
            jobLog.Status = JobStatus.Failed;
            jobLog.ErrorMessage = errorMsg;
            jobLog.Details = details;

            if (addJob)
            {
                // The id returned by the service is kept on the object, so a later call on the
                // same log updates that row instead of adding another.
                jobLog.Id = BMSFactory.BedManagerOperationsClientWindows.AddLogEntry(jobLog);
            }
            else
                BMSFactory.BedManagerOperationsClientWindows.UpdateLogEntry(jobLog);
        }

        private static void SetDetails(JobLogInfo jobLog, BMS.VistaIntegration.Operations.ParameterEventArgs e)
        {
            var exceptions = e.WriterExceptions;

            StringBuilder sb = new StringBuilder();
            // Any text already in Details is kept and the new summary is appended below it.
            if (!string.IsNullOrEmpty(jobLog.Details))
            {
                // add the exception from executer job (if they are)
                sb.AppendLine(jobLog.Details);
            }

            string info = null;

            // With zero retrieved entries the per-key breakdown is skipped, even if InfoDictionary
            // has items.
            if (e.RetrievedEntries == 0)
            {
                sb.AppendLine("No entries were processed.");
            }
            else
            {
                info = null;

                foreach (var i in e.InfoDictionary)
                {
                    sb.Append(i.Key);
                    sb.Append(":");
                    if (i.Value.ProcessedWithSuccesEntries == 0 && i.Value.ProcessedWithFaildEntries == 0)
                        sb.AppendLine("No entries were processed.");
                    else
                    {
                        // The success and failure texts are appended with no separator: 5
                        // successes and 2 failures give "Key:5 entries were processed with
                        // success.2 entries were not processed due to errors."
                        info = i.Value.ProcessedWithSuccesEntries == 0 ? "No entries were processed with success." : string.Format("{0} entries were processed with success.", i.Value.ProcessedWithSuccesEntries);
                        sb.Append(info);
                    }

                    if (i.Value.ProcessedWithFaildEntries != 0)
                    {
                        info = string.Format("{0} entries were not processed due to errors.", i.Value.ProcessedWithFaildEntries);
                        sb.Append(info);
                    }

                    sb.AppendLine();

                }
            }

            if (exceptions != null && exceptions.Count > 0)
            {
                sb.AppendLine();
                info = string.Format("FIRST {0} WRITER ERRORS:", e.WriterExceptions.Count);
                sb.Append(info);

                // Exceptions are numbered from 0, each preceded by a blank line, and the inner
                // exception is written in full.
                for (int i = 0; i < exceptions.Count; i++)
                {
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.Append(i);
                    sb.Append(": ");
                    WriterException exc = exceptions[i];
                    sb.Append(exc.Message);
                    if (exc.InnerException != null)
                    {
                        sb.AppendLine();
                        sb.Append(exc.InnerException.ToString());
                    }

                }
            }

            jobLog.Details = sb.ToString();
        }

        public static void OperationUpdated(VistASite site, JobLogInfo jobLog, ParameterEventArgs e)
        {
            DateTime now = Utilities.ConvertToSiteDateTime(site, DateTime.UtcNow);

            jobLog.RetrievedEntriesNumber = e.RetrievedEntries;
            // The id and start date stored in the event args replace the log's own values.
            jobLog.Id = e.JobLogId;
            jobLog.StartDate = e.JobLogStartDate;

            // Taken from the args before the switch, so it reflects whether a row already existed
            // when this event arrived.
            bool addJob = e.JobLogId == 0;

            switch (e.State)
            {
                case ParameterEventArgs.OperationState.Running:
                    // Running only resets the start time; status, end date and details stay as
                    // they were.
                    jobLog.StartDate = now;
                    break;
                case ParameterEventArgs.OperationState.Succeeded:
                    jobLog.Status = JobStatus.Completed;
                    jobLog.EndDate = now;
                    SetDetails(jobLog, e);
                    break;
                case ParameterEventArgs.OperationState.PartiallySucceeded:
                    jobLog.Status = JobStatus.PartialComplete;
                    jobLog.ErrorMessage = e.ErrorMessage;
                    jobLog.EndDate = now;
                    SetDetails(jobLog, e);
                    break;
                case ParameterEventArgs.OperationState.Failed:
                    jobLog.Status = JobStatus.Failed;
                    jobLog.ErrorMessage = e.ErrorMessage;
                    jobLog.EndDate = now;
                    SetDetails(jobLog, e);
                    break;
            }

            // The start date is written back so the next event on these args restores it instead
            // of losing it.
            e.JobLogStartDate = jobLog.StartDate;

            if (addJob)
            {
                // The new id is stored on the args, so the next event takes the update branch.
                e.JobLogId = BMSFactory.BedManagerOperationsClientWindows.AddLogEntry(jobLog);
            }
            else
                BMSFactory.BedManagerOperationsClientWindows.UpdateLogEntry(jobLog);
        }

        #endregion

    }
}
