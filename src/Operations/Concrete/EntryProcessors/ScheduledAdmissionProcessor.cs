/*
 * Builds the entry processing for scheduled admissions (SA). It queries VistA for the admissions
 * in the parameter's date range, sorts them by numeric IEN and wraps them in one list processor.
 * It also records each fetched IEN in a log checker shared with that processor. All of this runs
 * inside the constructor.
 */
using BMS.VistaWorker2.Writer;
using System;
using System.Collections.Generic;
using System.Linq;
using BMS.VistaIntegration.VistA;
using BMS.DataContracts;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using BMS.VistaIntegration.LogCheckers;


using BMS.Utils;
namespace BMS.VistaIntegration.Operations.Concrete.EntryProcessors
{
    public class ScheduledAdmissionProcessor : MultipleEntryProcessor
    {
        public Parameter Parameter { get; private set; }
        public IVistAQuery Query { get; private set; }
        public ScheduledAdmissionProcessor(IWriterManager writerManager, Parameter parameter, IVistAQuery query)
            : base(writerManager)
        {
            // A parameter of any other data type is rejected before any query runs.
            if (parameter.Type != VistaDataType.SA)
                throw new System.InvalidOperationException();

            // Parameter and Query must be assigned before GetEntitiesProcessor runs, because its
            // fetch lambdas read both and are called at once.
            this.Parameter = parameter;
            this.Query = query;
            InitEntriesProcessor(GetEntitiesProcessor());
        }
        /// <summary>
        /// Calls fetchFunc straight away and hands the result, with filterDateTimeFunc, to a new
        /// ListEntryProcessor built on the base WriterManager.
        /// </summary>
        private ListEntryProcessor<T> GetEntitiesProcessor<T>(Func<IList<T>> fetchFunc, Comparison<T> comparison, Func<T, DateTime?> filterDateTimeFunc)
        {
            var allEntries = fetchFunc();
            if (allEntries != null && allEntries.Count > 0)
            {
                // IENs are parsed as Int64 so they sort numerically: "9" then "10", where a string
                // sort would give "10" then "9".
                allEntries = (allEntries as List<ScheduledAdmission>).OrderBy(a => Int64.Parse(a.IEN)).ToList() as List<T>;
            }
            return new ListEntryProcessor<T>(WriterManager, allEntries, filterDateTimeFunc);
        }
        public IVistaIntegrationLogChecker LogChecker { get; private set; }
        private IList<IEntryProcessor> GetEntitiesProcessor()
        {
            var singleEntryProcessorList = new List<IEntryProcessor>();
            var logs = new List<VistaIntegrationLog>();
            ListEntryProcessor<ScheduledAdmission> allEntities = null;
            // A manual re-run queries with the start date only; every other launch type passes
            // both start and end dates.
            if (Parameter.JobLaunchType == JobLaunchType.ManualReRun)
                allEntities = GetEntitiesProcessor(() => Query.GetScheduledAdmissions(Parameter.StartDateParam),
                    null, null);
            else
                allEntities = GetEntitiesProcessor(() => Query.GetScheduledAdmissions(Parameter.StartDateParam, Parameter.EndDateParam),
                    null, null);
            // Each fetched entry adds one log record with File "SA" and its IEN; these records
            // seed the HashSetLogChecker built below.
            allEntities.Entries.ForEach(i => 
                {
                    logs.Add(new VistaIntegrationLog { File = "SA", Ien = i.IEN });
                });
            singleEntryProcessorList.Add(allEntities);
            LogChecker = new HashSetLogChecker(logs,WriterManager.Site.Name);
            // The same LogChecker instance is given to every processor in the list, which here
            // holds only the SA list processor.
            singleEntryProcessorList.ForEach(s => s.InitLogCheck(LogChecker));
            return singleEntryProcessorList;
        }
    }
}
