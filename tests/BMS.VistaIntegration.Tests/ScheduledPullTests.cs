/*
 * Tests scheduled admission (SA) pulls in two ways: whole scheduler ticks through Sites.Tick, and
 * ScheduledAdmissionProcessor built directly over a file query. The tests check the query window
 * of each tick and how the window moves to the next tick. They also check that a pair whose task
 * is still running is skipped, and that Labs and ADT get their own windows. Further tests cover
 * partial completion on a writer error, numeric IEN order, manual re-runs and entries the server
 * already logs. Admissions are read back from the stub server under site.Name, the code that the
 * writer files them under.
 */
using System;
using System.Linq;
using System.Threading;
using BMS.DataContracts;
using BMS.Utils;
using BMS.VistaIntegration.Commands;
using BMS.VistaIntegration.Operations;
using BMS.VistaIntegration.Operations.Concrete.EntryProcessors;
using BMS.VistaIntegration.VistA;
using BMS.VistaWorker2.Writer.Implementation.Concrete;
using Xunit;

namespace BMS.VistaIntegration.Tests
{
    public class ScheduledPullTests
    {
        [Fact]
        public void ATickPullsTheSitesAdmissionsAndTheNextStartsWhereItEnded()
        {
            VistAConnectionInfo connection;
            // The rows are out of IEN order. IEN 7 is dated far past now, so it falls after the
            // window's end and is not pulled.
            var site = Sites.Make(out connection, "10^B^2026-01-02 08:00", "9^A^2026-01-01 08:00", "100^C^2026-01-03 08:00", "7^LATER^2099-01-01 08:00");
            var data = Sites.Data(site, connection, VistaDataType.SA);

            var log = Sites.Tick(data, 1).Single();
            Assert.Equal(JobStatus.Completed, log.Status);
            // The site is new and has no LastRunning, so the first window has no start.
            Assert.Null(log.QueryStartDate);
            var siteNow = Utilities.ConvertToSiteDateTime(site, DateTime.UtcNow);
            Assert.InRange(siteNow - log.QueryEndDate.Value, TimeSpan.Zero, TimeSpan.FromMinutes(2));
            // The end is the site-local time of the run, cut to the whole minute.
            Assert.Equal(0, log.QueryEndDate.Value.Second);
            Assert.Equal(3, log.RetrievedEntriesNumber);
            Assert.Contains("SA:3 entries were processed with success.", log.Details);
            // The entries are written in numeric IEN order. This is neither file order nor string
            // order, which would give "10", "100", "9".
            Assert.Equal(new[] { "9", "10", "100" }, Sites.Server.GetScheduledAdmissions(site.Name).Select(a => a.IEN));

            // LastRunning is updated after the job log ends, so the test polls for it. It is held
            // in UTC and equals the log's end converted from site time.
            Assert.True(SpinWait.SpinUntil(() => Sites.Operation(site, VistaDataType.SA).LastRunning != null, 5000));
            Assert.Equal(Utilities.ConvertToUtcNullableDateTime(site, log.QueryEndDate), Sites.Operation(site, VistaDataType.SA).LastRunning);

            var second = Sites.Tick(data, 2).Last();
            // The next window starts where the last one ended. The admissions already pulled lie
            // before that start, so the server still holds 3.
            Assert.Equal(log.QueryEndDate, second.QueryStartDate);
            Assert.Equal(3, Sites.Server.GetScheduledAdmissions(site.Name).Count);
        }

        [Fact]
        public void APairWhoseTaskStillRunsIsSkipped()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            // The gate starts closed, so MakeVistASession blocks and the first tick's task stays
            // running.
            var factory = new CountingSessionFactory { Gate = new ManualResetEventSlim(false) };
            var command = new RunSchedulerCommand(Sites.Crawler, new[] { new SchedulerData(site, connection, factory, VistaDataType.SA) });

            command.Run(Sites.Scheduler);
            Assert.True(SpinWait.SpinUntil(() => factory.Made == 1, 5000));
            // This tick comes while the same site and type are still busy, so it must not start a
            // second task.
            command.Run(Sites.Scheduler);
            factory.Gate.Set();
            Assert.True(SpinWait.SpinUntil(() => Sites.Server.GetJobLogs(site.Id).Any(j => j.Status == JobStatus.Completed), 5000));
            // No second Make call comes even after the gate opens, so the second tick skipped the
            // pair rather than queuing it.
            Assert.False(SpinWait.SpinUntil(() => factory.Made > 1, 500));
        }

        [Fact]
        public void LabsAndAdtGetTheirWindowsAndFailForWantOfAnEntryProcessor()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            // ADT's LastRunning is stored in UTC from 14:37 site time on 2026-12-10. The check at
            // 462 expects ADT to start at midnight of that site date.
            Sites.Operation(site, VistaDataType.ADT, o => o.LastRunning = Utilities.ConvertToUtcNullableDateTime(site, new DateTime(2026, 12, 10, 14, 37, 0)));

            var logs = Sites.Tick(Sites.Data(site, connection, VistaDataType.ADT | VistaDataType.Labs), 2);
            // Labs takes the current site day, from midnight to the next midnight, whatever its
            // LastRunning is.
            var today = Utilities.ConvertToSiteDateTime(site, DateTime.UtcNow).Date;
            var labs = logs.Single(l => l.RetrievedDataType == VistaDataType.Labs);
            Assert.Equal(today, labs.QueryStartDate);
            Assert.Equal(today.AddDays(1), labs.QueryEndDate);
            Assert.Equal(new DateTime(2026, 12, 10), logs.Single(l => l.RetrievedDataType == VistaDataType.ADT).QueryStartDate);
            Assert.All(logs, l => Assert.Equal(JobStatus.Failed, l.Status));
            Assert.All(logs, l => Assert.Contains("no entry processor", l.ErrorMessage));
        }

        [Fact]
        public void AWriterErrorMakesThePullPartialComplete()
        {
            VistAConnectionInfo connection;
            // Row 2 has no patient name, so the stub server throws on that insert while rows 1 and
            // 3 are written.
            var site = Sites.Make(out connection, "1^A^2026-01-01 08:00", "2^^2026-01-01 09:00", "3^C^2026-01-01 10:00");

            var log = Sites.Tick(Sites.Data(site, connection, VistaDataType.SA), 1).Single();
            Assert.Equal(JobStatus.PartialComplete, log.Status);
            // The success count and the error count are joined without a separator.
            Assert.Contains("SA:2 entries were processed with success.1 entries were not processed due to errors.", log.Details);
            Assert.Contains("FIRST 1 WRITER ERRORS:", log.Details);
            Assert.Contains("IEN 2", log.Details);
            Assert.Equal(new[] { "1", "3" }, Sites.Server.GetScheduledAdmissions(site.Name).Select(a => a.IEN));
        }

        [Fact]
        public void EntriesAreWrittenInNumericIenOrderAndAnotherIenFails()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection, "10^B^2026-01-02 08:00", "9^A^2026-01-01 08:00", "100^C^2026-01-03 08:00");
            // With null dates the query takes every row. ProcessNextEntry returns the IEN of the
            // entry that it handled.
            var processor = new ScheduledAdmissionProcessor(new WriterManager(site), new Parameter(VistaDataType.SA, null, null), Sites.Query(site, connection));
            Assert.Equal(new[] { "9", "10", "100" }, new[] { processor.ProcessNextEntry(), processor.ProcessNextEntry(), processor.ProcessNextEntry() });

            site = Sites.Make(out connection, "10^B^2026-01-02 08:00", "9A^A^2026-01-01 08:00");
            // "9A" is not a number. The constructor already throws FormatException, so the IENs
            // are parsed when the processor is built.
            Assert.Throws<FormatException>(() => new ScheduledAdmissionProcessor(new WriterManager(site), new Parameter(VistaDataType.SA, null, null), Sites.Query(site, connection)));
        }

        [Fact]
        public void AManualReRunQueriesFromTheStartDateOnly()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection, "1^A^2026-01-01 08:00", "2^B^2026-01-02 08:00", "3^C^2026-01-03 08:00");
            // The stub query includes the start and excludes the end, so this window holds only
            // IEN 2.
            var parameter = new Parameter(VistaDataType.SA, new DateTime(2026, 1, 2), new DateTime(2026, 1, 3));
            var query = Sites.Query(site, connection);
            Assert.Equal(1, new ScheduledAdmissionProcessor(new WriterManager(site), parameter, query).RetrievedEntries);

            // A manual re-run ignores the end, so IENs 2 and 3 match.
            parameter.JobLaunchType = JobLaunchType.ManualReRun;
            Assert.Equal(2, new ScheduledAdmissionProcessor(new WriterManager(site), parameter, query).RetrievedEntries);
        }

        [Fact]
        public void EntriesTheServerHoldsAreSkippedUnlessNoLogChecker()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection, "9^A^2026-01-01 08:00", "10^B^2026-01-02 08:00");
            // Tells the server that it already holds the SA log for IEN 9, under the site's name.
            Sites.Server.InsertVistaIntegrationLog(new VistaIntegrationLog { File = "SA", Ien = "9" }, site.Name);
            var parameter = new Parameter(VistaDataType.SA, null, null);

            var processor = new ScheduledAdmissionProcessor(new WriterManager(site), parameter, Sites.Query(site, connection));
            // An entry whose log the server holds is skipped, and ProcessNextEntry returns null
            // for it.
            Assert.Null(processor.ProcessNextEntry());
            Assert.Equal("10", processor.ProcessNextEntry());

            processor = new ScheduledAdmissionProcessor(new WriterManager(site), parameter, Sites.Query(site, connection));
            // NoLogChecker turns that filter off, so IEN 9 is written after 10, in the order the
            // server received them.
            processor.InitLogCheck(new LogCheckers.NoLogChecker());
            Assert.Equal("9", processor.ProcessNextEntry());
            Assert.Equal(new[] { "10", "9" }, Sites.Server.GetScheduledAdmissions(site.Name).Select(a => a.IEN));
        }
    }
}
