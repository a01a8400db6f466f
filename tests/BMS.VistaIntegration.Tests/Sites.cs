/*
 * Holds the fixtures that every test shares: the stub server, a session factory over file
 * sessions, one crawler and one scheduler. It also makes sites, runs ticks and reaches into
 * VistaOperationsCache. Each site gets a new GUID, which gives it its own data file, job logs and
 * cached operations, so one test's counters and logs do not mix with another's. The fields and the
 * cache are shared across the whole run, so tests in the assembly do not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BMS.DataContracts;
using BMS.Schedulers;
using BMS.ServicesWrapper.BMService;
using BMS.Utils;
using BMS.VistaIntegration.Commands;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.ShareSessions;
using BMS.VistaIntegration.Stubs;
using BMS.VistaIntegration.VistA;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BMS.VistaIntegration.Tests
{
    /// <summary>
    /// Builds sites over data files the tests write, joined as the program joins them, and runs scheduler ticks.
    /// </summary>
    internal static class Sites
    {
        /// <summary>
        /// This is the client the program's writers reach through BMSFactory, so the tests read
        /// what was really sent.
        /// </summary>
        public static readonly BedManagerOperationsClient Server = BMSFactory.BedManagerOperationsClientWindows;
        public static readonly SessionFactory SessionFactory = new SessionFactory(new FileVistASessionFactory());
        public static readonly Crawler Crawler = new Crawler(new WriterManagerFactory());
        public static readonly Scheduler Scheduler = new Scheduler("test", TimeSpan.FromMinutes(1), null);

        /// <summary>
        /// A new site in Denver time; each row is IEN^PATIENT^yyyy-MM-dd HH:mm.
        /// </summary>
        public static VistASite Make(out VistAConnectionInfo connection, params string[] rows)
        {
            var id = Guid.NewGuid().ToString("N");
            var path = Path.Combine(Path.GetTempPath(), id + ".txt");
            // The first line holds the access and verify codes that FileVistASession.Open checks
            // against the connection.
            File.WriteAllLines(path, new[] { "AC^VC" }.Concat(rows));
            connection = new VistAConnectionInfo(path, "AC", "VC");
            // The site's name is the code that the server files admissions and integration logs
            // under.
            return new VistASite(id, "SITE" + id, TimeZoneInfo.FindSystemTimeZoneById("America/Denver"));
        }

        public static SchedulerData Data(VistASite site, VistAConnectionInfo connection, VistaDataType types, DataRetrievalMethod method = DataRetrievalMethod.Odbc)
        {
            return new SchedulerData(site, connection, SessionFactory.MakeSession(method), types);
        }

        /// <summary>
        /// One scheduler tick; returns the site's job logs once the given number of them have ended.
        /// </summary>
        public static IList<JobLogInfo> Tick(SchedulerData data, int endedLogs)
        {
            // Run returns before the work ends. The wait polls for up to 10 seconds and counts
            // every ended log the site has, from earlier ticks as well, so callers pass running
            // totals such as 2 and then 4.
            new RunSchedulerCommand(Crawler, new[] { data }).Run(Scheduler);
            Assert.True(SpinWait.SpinUntil(() => Server.GetJobLogs(data.Site.Id).Count(j => j.Status != JobStatus.Running) >= endedLogs, 10000));
            return Server.GetJobLogs(data.Site.Id);
        }

        public static VistaOperation Operation(VistASite site, VistaDataType type)
        {
            // First throws if the site's cached operations hold none of this type.
            return VistaOperationsCache.Instance.Get(site.Id).First(o => o.DataType == type);
        }

        public static void Operation(VistASite site, VistaDataType type, Action<VistaOperation> change)
        {
            var operation = Operation(site, type);
            change(operation);
            // Writes the changed operation back to the cache so that the next run sees it.
            VistaOperationsCache.Instance.Update(operation);
        }

        public static IVistAQuery Query(VistASite site, VistAConnectionInfo connection)
        {
            // Opens an Odbc file session directly, without the scheduler. The query it returns
            // reads the data file again on each call.
            var session = SessionFactory.MakeSession(DataRetrievalMethod.Odbc).MakeVistASession(site);
            session.Open(connection);
            return session.MakeQuery();
        }
    }
}
