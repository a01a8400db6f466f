/*
 * Turns each scheduler tick into background tasks, one per site and VistA data type, that open a
 * VistA session and run an Operation over a computed date window. Run checks a shared runningTasks
 * map under _syncLock, so a site/type pair is not started again while its previous task is
 * unfinished. A continuation removes the map entry when the task ends. While the operation runs,
 * its TypeUpdating and TypeUpdated events feed audit job logs and the cached VistaOperation
 * record, which holds the last run end date and a failure counter. MDWS query failures whose
 * messages match known connection texts raise that counter up to a configured maximum, after which
 * an email notification is sent.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BMS.DataContracts;
using BMS.Schedulers;
using BMS.Utils;
using BMS.VistaIntegration.Audit;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.Operations;
using BMS.VistaIntegration.Operations.Concrete;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.Commands
{
  /// <summary>
  /// The data snapshot and the running-task map live as long as the instance, so overlap detection
  /// works across separate Run calls.
  /// </summary>
  public class RunSchedulerCommand : ICommand
  {
      #region Members

      private static readonly BmsLogger Logger = new BmsLogger("VistaIntegration RunSchedulerCommand Message: ");

      /// <summary>
      /// Fragments searched for in MDWS query error messages; only failures containing one of them
      /// count toward the consecutive-failure limit.
      /// </summary>
      private const string Mdws_Query_Exception_Text_1 = "A connection attempt failed";
      private const string Mdws_Query_Exception_Text_2 = "[MAP]";
      /// <summary>
      /// Prefixed to the error message once the failure counter has reached the configured maximum.
      /// </summary>
      private const string MaxCounterFailed_CustomMessage = "The MDWS query has failed already for the maximum consecutive number of trials. The process is incrementing the start date.";
      #endregion

      #region Constructors

      public RunSchedulerCommand(Crawler crawler, IEnumerable<SchedulerData> data)
      {
          this.crawler = crawler;

          // Copied into an array, so every Run call iterates the same fixed set of scheduler
          // entries.
          this.data = data.ToArray();
          
          // Keys have the form "<type>_<siteId>" and are compared ignoring case.
          runningTasks = new Dictionary<string, Task>(StringComparer.InvariantCultureIgnoreCase);

          _syncLock = new object();

      }

      #endregion

      #region public methods

      public void Run(Scheduler scheduler)
      {

          for (int index = 0; index < data.Length; index++)
          {
              var schedulerData = data[index];

              // Each type returned here gets its own SchedulerData and task, so the types of one
              // entry are tracked and run independently.
              var types = Utilities.GetVistaTypes(schedulerData.Types).ToList();
              foreach (var type in types)
              {

                  var _schedulerData = new SchedulerData(schedulerData.Site, schedulerData.ConnectionInfo, schedulerData.SessionFactory, type);

                  // Example: type ADT at site 5 gives the key "ADT_5", which is shared with any
                  // earlier tick's task for the same pair.
                  var runTaskId = type + "_" + schedulerData.Site.Id;

                  // The task is not started here; it is passed to OperationManager.RunOperation at
                  // the end of the loop body.
                  var task =
                      new Task(() =>
                                   {
                                       StartRunSchedulerTask(_schedulerData, scheduler);
                                   });

                  // Check if there is job that is already running
                  lock (_syncLock)
                  {
                      // A null or completed entry counts as free and is overwritten; an unfinished
                      // one makes this type skip the tick, so the new task is never registered or
                      // handed on.
                      if (runningTasks.ContainsKey(runTaskId) && runningTasks[runTaskId] != null && !runningTasks[runTaskId].IsCompleted)
                          continue;

                      // Previous operation is not running. The entry is registered in the same lock
                      // as the check and before the task is handed to the operation manager, so a
                      // tick that overlaps this one sees it as running.
                      runningTasks[runTaskId] = task;
                  }

                  // The continuation is attached before the task is handed on, and with default
                  // options it runs however the task ends, including on fault or cancellation.
                  task.ContinueWith((t =>
                                         {
                                             // Get stored running task runTaskId
                                             string _runTaskId = crawler.OperationManager.EndRunTask(_schedulerData.Site.Id, t);
                                             // EndRunTask returns the key to remove; when it
                                             // returns the name of VistaDataType.None, the entry
                                             // holding this exact task is looked up by value
                                             // instead.
                                             lock (_syncLock)
                                             {
                                                 // If not default (which means that a task was begin run) just remove it
                                                 if (_runTaskId != VistaDataType.None.ToString())
                                                     runningTasks.Remove(_runTaskId);
                                                 else if (runningTasks.ContainsValue(t))
                                                 {
                                                     // ContainsValue has just confirmed a match, so the
                                                     // pair found is a real entry and its Key is not the
                                                     // default.
                                                     _runTaskId = runningTasks.Where(a => a.Value == t).FirstOrDefault().Key;
                                                     runningTasks.Remove(_runTaskId);
                                                 }
                                             }

                                             _schedulerData = null;
                                             // The antecedent has completed by the time a
                                             // continuation runs, so it can be disposed here.
                                             t.Dispose();
                                         }
                  ));


                  // Passes the site id and the single type of this task along with the unstarted
                  // task.
                  crawler.OperationManager.RunOperation(schedulerData.Site.Id, task, _schedulerData.Types);
              }
          }
      }

      #endregion

      #region private methods

      /// <summary>
      /// Builds the one-line description used in error logs, in the form "site=X , scheduler=Y ,
      /// types=Z".
      /// </summary>
      private string GetSchedulerInfo(SchedulerData data, Scheduler scheduler)
      {
        return string.Format("site={0} , scheduler={1} , types={2}", data.Site.Name, scheduler.Name, Utilities.ToString(data.Types));
      }

      /// <summary>
      /// The session is opened with the stored connection info and disposed whether the operation
      /// returns or throws; cancellation uses the crawler's shared token.
      /// </summary>
      private void RunOperation(BaseOperation operation, SchedulerData data, Scheduler scheduler)
      {
          using (var session = data.SessionFactory.MakeVistASession(data.Site))
          {
              session.Open(data.ConnectionInfo);
              operation.Run(session, crawler.WriterManagerFactory, crawler.CancellationTokenSource.Token);
          }
      }
    
    /// <summary>
    /// Builds one Parameter per type, with a window that runs from the type's last recorded run to
    /// now, both in site time.
    /// </summary>
    private IList<Parameter> GetParameters(VistASite site, SchedulerData data)
    {
      // Seconds are dropped before conversion, so 14:37:52 UTC becomes 14:37:00 and is then
      // shifted to site time.
      var now = DateTime.UtcNow;

      // Use rounded time
      now = Utilities.ConvertToSiteDateTime(site, new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0));

      // LastRunning is read per type from this cache; it is stored in UTC by
      // UpdateVistAOperationData and converted back to site time below.
      var operations = VistaOperationsCache.Instance.Get(data.Site.Id);
      var siteData = new SiteData(site, operations);

      var parameters = Utilities.GetVistaTypes(data.Types)
        .Select(s => new Parameter(s, Utilities.ConvertToSiteNullableDateTime(site, siteData[s].LastRunning), now))
        .ToList();
      // Labs ignores the last run and always queries the whole current site day: a now of 14:37
      // gives a start at midnight and an end at the next midnight.
      var index = parameters.FindIndex(p => p.Type == VistaDataType.Labs);
      if (index >= 0)
        parameters[index] = new Parameter(VistaDataType.Labs, now.Date, now.Date.AddDays(1));
      // The ADT start is truncated to midnight of its last run date and the end stays at now; a
      // null start is left unchanged.
      index = parameters.FindIndex(p => p.Type == VistaDataType.ADT);
      if (index >= 0)
      {
        var param = parameters[index];
        if (param.StartDateParam.HasValue)
          parameters[index] = new Parameter(VistaDataType.ADT, param.StartDateParam.Value.Date, param.EndDateParam);
      }
      return parameters;
    }
      /// <summary>
      /// Marks the log as launched by the scheduler and records the scheduler name in Details.
      /// </summary>
      private JobLogInfo MakeJobLog(Parameter param, VistASite site, Scheduler schedule, DataRetrievalMethod dataRetrievalMethod)
      {
          JobLogInfo jobLog = AuditUtilities.MakeJobLog(param, site, dataRetrievalMethod);
          jobLog.LaunchType = JobLaunchType.FromScheduler;
          jobLog.Details = "Scheduler=" + schedule.Name;
          return jobLog;
      }
      /// <summary>
      /// Called for job logs still Running after StartRunSchedulerTask caught an exception; errors
      /// here are logged, not rethrown, so each remaining log is still processed.
      /// </summary>
      private void OnJobLogFailed(VistASite site, JobLogInfo jobLog, Exception e)
      {

          try
          {
                  string errorMessage = e.Message;
                  if (jobLog.RetrievedDataType == VistaDataType.MDWSQuery)
                  {
                      // Matches either text in the exception's own message or in its direct inner
                      // exception only.
                      if (e != null &&
                          ((!string.IsNullOrEmpty(e.Message) && (e.Message.Contains(Mdws_Query_Exception_Text_1) || e.Message.Contains(Mdws_Query_Exception_Text_2))) || (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message) && (e.InnerException.Message.Contains(Mdws_Query_Exception_Text_1) || e.InnerException.Message.Contains(Mdws_Query_Exception_Text_2)))))
                      {
                          // A missing or non-numeric VistaIntegrationJobFailedMaxCount setting
                          // falls back to 10.
                          int maxFailedCount = 0;
                          try
                          {
                              maxFailedCount = int.Parse(ConfigurationManager.AppSettings["VistaIntegrationJobFailedMaxCount"]);
                          }
                          catch
                          {
                              maxFailedCount = 10;
                          }

                          var vistaOperations = VistaOperationsCache.Instance.Get(site.Id);
                          var vistaOperation = vistaOperations.FirstOrDefault(s => s.DataType == jobLog.RetrievedDataType);

                          // Below the limit the counter is incremented; at or above it the counter
                          // stays and the limit message is prepended before an email is sent. With
                          // the default of 10, a counter at 9 becomes 10, and each later matching
                          // failure sends an email.
                          if (vistaOperation != null && vistaOperation.CounterFailed < maxFailedCount)
                          {
                              vistaOperation.CounterFailed += 1;
                              VistaOperationsCache.Instance.Update(vistaOperation);
                          }
                          else if (vistaOperation != null && vistaOperation.CounterFailed >= maxFailedCount)
                          {
                              var sb = new StringBuilder();
                              sb.AppendLine(MaxCounterFailed_CustomMessage);
                              sb.AppendLine(e.Message);
                              errorMessage = sb.ToString();
                              SendEmailNotification(jobLog);
                          }
                      }
                  }

                  // The audit entry gets the possibly extended message together with the full
                  // exception text.
                  AuditUtilities.OperationFailed(site, jobLog, errorMessage, e.ToString());

          }
          catch (Exception ex)
          {
            Logger.LogError(string.Format("Exception on update log faild for jobid {0} :\n{1}", jobLog.Id, ex));
          }
      }

      /// <summary>
      /// Success or partial success stores the parameter's end date, converted to UTC, as
      /// LastRunning and resets the counter to 0, so the next window starts where this one ended.
      /// </summary>
      private void UpdateVistAOperationData(VistASite site, ParameterEventArgs eventArgs)
      {

          if (eventArgs.State == ParameterEventArgs.OperationState.Succeeded || eventArgs.State == ParameterEventArgs.OperationState.PartiallySucceeded)
          {

              var endDateParam = Utilities.ConvertToUtcNullableDateTime(site, eventArgs.Parameter.EndDateParam);
              VistaOperation vistaOperation = new VistaOperation() { DataType = eventArgs.Parameter.Type, LastRunning = endDateParam, VistaSiteId = site.Id, CounterFailed = 0 };
              VistaOperationsCache.Instance.Update(vistaOperation);
          }
          else if (eventArgs.State == ParameterEventArgs.OperationState.Failed)
          {
              // on MDWS Query operation it increment the counter
              if (eventArgs.Parameter.Type == VistaDataType.MDWSQuery)
              {
                  // Only messages containing a known connection text count; the counter is capped
                  // at the maximum and is reset only on success.
                  if (!string.IsNullOrEmpty(eventArgs.ErrorMessage) &&
                      (eventArgs.ErrorMessage.Contains(Mdws_Query_Exception_Text_1) || eventArgs.ErrorMessage.Contains(Mdws_Query_Exception_Text_2)))
                  {
                      int maxFailedCount = 0;
                      try
                      {
                          maxFailedCount = int.Parse(ConfigurationManager.AppSettings["VistaIntegrationJobFailedMaxCount"]);
                      }
                      catch
                      {
                          maxFailedCount = 10;
                      }

                      var vistaOperations = VistaOperationsCache.Instance.Get(site.Id);
                      var vistaOperation = vistaOperations.FirstOrDefault(s => s.DataType == eventArgs.Parameter.Type);

                      if (vistaOperation != null && vistaOperation.CounterFailed < maxFailedCount)
                      {
                          vistaOperation.CounterFailed += 1;
                          VistaOperationsCache.Instance.Update(vistaOperation);
                      }
                  }
              }
          }
      }

      /// <summary>
      /// Handles both TypeUpdating and TypeUpdated events. For a failed MDWS query whose counter is
      /// already at the maximum, it prepends the limit message to eventArgs.ErrorMessage before the
      /// audit update and sends an email.
      /// </summary>
      private void UpdateAuditData(VistASite site, Scheduler scheduler, DataRetrievalMethod retrievalMethod, ParameterEventArgs eventArgs)
      {
          JobLogInfo jobLog = null;

          if (eventArgs.State == ParameterEventArgs.OperationState.Failed && eventArgs.Parameter.Type == VistaDataType.MDWSQuery)
          {
              int maxFailedCount = 0;
              try
              {
                  maxFailedCount = int.Parse(ConfigurationManager.AppSettings["VistaIntegrationJobFailedMaxCount"]);
              }
              catch
              {
                  maxFailedCount = 10;
              }

              var vistaOperations = VistaOperationsCache.Instance.Get(site.Id);
              var vistaOperation = vistaOperations.FirstOrDefault(s => s.DataType == eventArgs.Parameter.Type);

              if (vistaOperation != null && vistaOperation.CounterFailed >= maxFailedCount)
              {
                  StringBuilder sb = new StringBuilder();
                  sb.AppendLine(MaxCounterFailed_CustomMessage);
                  sb.AppendLine(eventArgs.ErrorMessage);
                  eventArgs.ErrorMessage = sb.ToString();

                  jobLog = MakeJobLog(eventArgs.Parameter, site, scheduler, retrievalMethod);

                  SendEmailNotification(jobLog);

              }
          }

          // For every other case the job log is built here, so each event produces exactly one
          // audit update.
          if (jobLog == null)
            jobLog = MakeJobLog(eventArgs.Parameter, site, scheduler, retrievalMethod);

          // update log
          AuditUtilities.OperationUpdated(site, jobLog, eventArgs);

      }

      /// <summary>
      /// Compares by count and type only; the window dates of the parameters are not compared.
      /// </summary>
      private static bool SameParameters(IList<Parameter> first, IList<Parameter> second)
      {
          if (first.Count != second.Count) return false;
          foreach (var par in first)
              if (second.FirstOrDefault(s => s.Type == par.Type) == null) return false;
          return true;
      }
      /// <summary>
      /// Runs inside the task created by Run. It builds the parameter windows, wires the event
      /// handlers, and then runs the operation synchronously; exceptions are handled here and do
      /// not leave this method.
      /// </summary>
      private void StartRunSchedulerTask(SchedulerData data, Scheduler scheduler)
      {
        BaseOperation operation = null;
        var site = data.Site;
        try
        {
          var parameters = GetParameters(site, data);
          foreach (var param in parameters) param.JobLaunchType = JobLaunchType.FromScheduler;
          operation = new Operation(site, parameters);
          // Handlers run in subscription order, so on TypeUpdated the audit check reads the
          // failure counter before UpdateVistAOperationData increments it for this failure.
          operation.TypeUpdating += (s, e) => UpdateAuditData(site, scheduler, data.SessionFactory.RetrievalMethod, e);
          operation.TypeUpdated += (s, e) => UpdateAuditData(site, scheduler, data.SessionFactory.RetrievalMethod, e);
          operation.TypeUpdated += (s, e) => UpdateVistAOperationData(site, e);

          RunOperation(operation, data, scheduler);

        }
        catch (Exception e)
        {
          // If the exception came before the Operation was built, only the error is logged.
          // Otherwise a job log is rebuilt for each parameter, and those still marked Running are
          // recorded as failed.
          var jobLogs = operation != null ? operation.Parameters.ToDictionary(p => p, p => MakeJobLog(p, site, scheduler, data.SessionFactory.RetrievalMethod)) : null;
          Logger.LogError(string.Format("Run on scheduler task exception for {0}:\n{1}", GetSchedulerInfo(data, scheduler), e));
          if (jobLogs != null)
            jobLogs.Values.Where(s => s.Status == JobStatus.Running).ForEach(j => OnJobLogFailed(site, j, e));
        }
      }

      /// <summary>
      /// Both address settings must be non-empty, or the method logs an error and returns without
      /// sending; a send error is logged, not thrown.
      /// </summary>
      private void SendEmailNotification(JobLogInfo jobLog)
      {
          string emailFrom = string.Empty;
          string emailTo = string.Empty;
          string emailSubject = string.Empty;
          string emailBody = string.Empty;
          try
          {
              emailTo = ConfigurationManager.AppSettings["VistaIntegrationJobFailedNotificationEmailTo"];
              if (string.IsNullOrEmpty(emailTo))
              {
                  Logger.LogError("The destination email address used to notify in case of repeated job failing is empty");
                  return;
              }
          }
          catch (Exception ex)
          {
              Logger.LogError(string.Format("The destination email address used to notify in case of repeated job failing is not specified. {0}", ex));
              return;
          }

          try
          {
              emailFrom = ConfigurationManager.AppSettings["VistaIntegrationJobFailedNotificationEmailFrom"];
              if (string.IsNullOrEmpty(emailFrom))
              {
                  Logger.LogError("The source email address used to notify in case of repeated job failing is empty");
                  return;
              }
          }
          catch (Exception ex)
          {
              Logger.LogError(string.Format("The source email address used to notify in case of repeated job failing is not specified. {0}", ex));
              return;
          }

          emailSubject = string.Format("The Background Processor for operation {0} and site {1} has repeatedly failed to succeed", Utilities.ToString(jobLog.RetrievedDataType), jobLog.VistaName);
          emailBody = string.Format("The Background Processor for operation {0} and site {1} has repeatedly failed to succeed. The DateTime interval used was between {2} and {3}", Utilities.ToString(jobLog.RetrievedDataType), jobLog.VistaName, jobLog.QueryStartDate, jobLog.QueryEndDate);
          try
          {
              // The SMTP port is fixed at 25; the host comes from the SmtpHost setting.
              SendMail.Execute(emailFrom, emailTo, emailSubject, emailBody, ConfigurationManager.AppSettings["SmtpHost"], 25, null);
          }
          catch (Exception ex)
          {
              Logger.LogError(string.Format("The job failing email could not be sent. {0}", ex));

          }
      }
        
      #endregion

      #region Members

      private readonly Crawler crawler;
      private SchedulerData[] data;
      /// <summary>
      /// Shared between Run and the task continuations, which may run on other threads; every
      /// access is made under _syncLock.
      /// </summary>
      private Dictionary<string, Task> runningTasks;

        private object _syncLock;

        #endregion
    }
}
