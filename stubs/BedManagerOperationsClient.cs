// STAND-IN for the BMS server and its service client (BMS.ServicesWrapper.BMService), which cannot
// be had here. It keeps job logs, scheduled admissions and integration logs in memory, refuses an
// admission without a patient name as the server's required field would, and prints one line per call.
using System;
using System.Collections.Generic;
using System.Linq;
using BMS.DataContracts;
using BMS.VistaIntegration;
using BMS.VistaIntegration.Data;

namespace BMS.ServicesWrapper.BMService
{
    public class BedManagerOperationsClient
    {
        private readonly object syncLock = new object();
        private readonly SortedDictionary<int, JobLogInfo> jobLogs = new SortedDictionary<int, JobLogInfo>();
        private readonly List<KeyValuePair<string, ScheduledAdmission>> admissions = new List<KeyValuePair<string, ScheduledAdmission>>();
        private readonly HashSet<string> integrationLogs = new HashSet<string>();

        public int AddLogEntry(JobLogInfo jobLog)
        {
            lock (this.syncLock)
            {
                int id = this.jobLogs.Count + 1;
                this.jobLogs[id] = jobLog;
                Print("AddLogEntry", id, jobLog);
                return id;
            }
        }

        public void UpdateLogEntry(JobLogInfo jobLog)
        {
            lock (this.syncLock)
            {
                this.jobLogs[jobLog.Id] = jobLog;
                Print("UpdateLogEntry", jobLog.Id, jobLog);
            }
        }

        public void InsertScheduledAdmission(ScheduledAdmission admission, string vistaCode)
        {
            Console.WriteLine("[server] InsertScheduledAdmission {0} IEN={1} patient={2} date={3:yyyy-MM-dd HH:mm}", vistaCode, admission.IEN, admission.PatientName, admission.ScheduledDate);
            if (string.IsNullOrEmpty(admission.PatientName))
                throw new ArgumentException("The scheduled admission's patient name is required.");
            lock (this.syncLock)
                this.admissions.Add(new KeyValuePair<string, ScheduledAdmission>(vistaCode, admission));
        }

        public void InsertVistaIntegrationLog(VistaIntegrationLog log, string vistaCode)
        {
            Console.WriteLine("[server] InsertVistaIntegrationLog {0} {1} {2}", vistaCode, log.File, log.Ien);
            lock (this.syncLock)
                this.integrationLogs.Add(vistaCode + "^" + log.File + "^" + log.Ien);
        }

        /// <summary>
        /// The given logs that the server already holds for the site's code.
        /// </summary>
        public IList<VistaIntegrationLog> FilterExistingVistaIntegrationLogs(IEnumerable<VistaIntegrationLog> logs, string vistaCode)
        {
            lock (this.syncLock)
            {
                var existing = logs.Where(l => this.integrationLogs.Contains(vistaCode + "^" + l.File + "^" + l.Ien)).ToList();
                Console.WriteLine("[server] FilterExistingVistaIntegrationLogs {0}: {1} held", vistaCode, existing.Count);
                return existing;
            }
        }

        /// <summary>
        /// What the server holds, for tests to read: the job logs of a site, by id.
        /// </summary>
        public IList<JobLogInfo> GetJobLogs(string vistaId)
        {
            lock (this.syncLock)
                return this.jobLogs.Values.Where(j => j.VistaId == vistaId).ToList();
        }

        /// <summary>
        /// What the server holds, for tests to read: the admissions of a site's code, in the order received.
        /// </summary>
        public IList<ScheduledAdmission> GetScheduledAdmissions(string vistaCode)
        {
            lock (this.syncLock)
                return this.admissions.Where(a => a.Key == vistaCode).Select(a => a.Value).ToList();
        }

        private static void Print(string call, int id, JobLogInfo j)
        {
            Console.WriteLine("[server] {0} #{1} site={2} type={3} status={4} window=[{5:yyyy-MM-dd HH:mm} .. {6:yyyy-MM-dd HH:mm}) entries={7} error={8} details={9}",
                call, id, j.VistaName, Utilities.ToString(j.RetrievedDataType), j.Status, j.QueryStartDate, j.QueryEndDate, j.RetrievedEntriesNumber,
                OneLine(j.ErrorMessage), OneLine(j.Details));
        }

        private static string OneLine(string text)
        {
            return text == null ? "" : string.Join(" | ", text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
