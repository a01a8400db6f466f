/*
 * Tests how the CounterFailed value of a site's cached MDWSQuery operation counts consecutive
 * failed MDWS runs, and when a job log's error message starts with the limit text. Each test sets
 * the limit through the app setting before it ticks the scheduler. Each test then reads the job
 * logs from the stub server and the counter from VistaOperationsCache. Each site is new, so its
 * counter starts at 0 unless the test presets it.
 */
using System.Configuration;
using System.Linq;
using BMS.DataContracts;
using BMS.Utils;
using BMS.VistaIntegration.VistA;
using Xunit;

namespace BMS.VistaIntegration.Tests
{
    public class FailedRunTests
    {
        /// <summary>
        /// Name of the app setting that holds the limit of consecutive failures.
        /// </summary>
        private const string MaxCount = "VistaIntegrationJobFailedMaxCount";
        /// <summary>
        /// Text that these tests expect at the start of the error once the limit is reached.
        /// </summary>
        private const string Prefix = "The MDWS query has failed already for the maximum consecutive number of trials.";

        [Fact]
        public void MdwsConnectionFailuresAreCountedToTheLimitThenFlagged()
        {
            ConfigurationManager.AppSettings.Set(MaxCount, "2");
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            // The ".missing" path makes every connect fail. SA | MDWSQuery runs two operations in
            // each tick, and each one writes its own job log.
            var data = Sites.Data(site, new VistAConnectionInfo(connection.ConnectionString + ".missing", "AC", "VC"), VistaDataType.SA | VistaDataType.MDWSQuery, DataRetrievalMethod.Mdws);

            // First tick: both logs fail with the connection error, but only MDWSQuery's counter
            // rises, to 1.
            var logs = Sites.Tick(data, 2);
            Assert.All(logs, l => Assert.Equal(JobStatus.Failed, l.Status));
            Assert.All(logs, l => Assert.Contains("connection", l.ErrorMessage));
            Assert.Equal(1, Sites.Operation(site, VistaDataType.MDWSQuery).CounterFailed);
            // The logs build up across ticks, so the wait is for 4 ended logs in all. The counter
            // now equals the limit of 2.
            Sites.Tick(data, 4);
            Assert.Equal(2, Sites.Operation(site, VistaDataType.MDWSQuery).CounterFailed);

            // The stub server gives ids that rise with each log and returns logs by id, so Skip(4)
            // leaves just this tick's two logs. At the limit the counter stays at 2, MDWSQuery's
            // error takes the prefix and SA's does not.
            logs = Sites.Tick(data, 6).Skip(4).ToList();
            Assert.Equal(2, Sites.Operation(site, VistaDataType.MDWSQuery).CounterFailed);
            Assert.StartsWith(Prefix, logs.Single(l => l.RetrievedDataType == VistaDataType.MDWSQuery).ErrorMessage);
            Assert.DoesNotContain(Prefix, logs.Single(l => l.RetrievedDataType == VistaDataType.SA).ErrorMessage);
        }

        [Fact]
        public void AFailureWithoutTheMarkerTextsIsNotCounted()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            // The path is right but the verify code is wrong, so the stub refuses the sign-on with
            // a message that does not contain the connection-failure text, and the counter stays
            // 0.
            var data = Sites.Data(site, new VistAConnectionInfo(connection.ConnectionString, "AC", "WRONG"), VistaDataType.MDWSQuery, DataRetrievalMethod.Mdws);

            Assert.Contains("refused the sign-on", Sites.Tick(data, 1).Single().ErrorMessage);
            Assert.Equal(0, Sites.Operation(site, VistaDataType.MDWSQuery).CounterFailed);
        }

        [Fact]
        public void AtTheLimitAnMdwsQueryTheOperationFailsIsFlaggedToo()
        {
            ConfigurationManager.AppSettings.Set(MaxCount, "2");
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            // The counter is preset to the limit and the connection is good. The MDWS run then
            // fails for want of an entry processor, and that failure gets the prefix as well.
            Sites.Operation(site, VistaDataType.MDWSQuery, o => o.CounterFailed = 2);

            var log = Sites.Tick(Sites.Data(site, connection, VistaDataType.MDWSQuery, DataRetrievalMethod.Mdws), 1).Single();
            Assert.Equal(JobStatus.Failed, log.Status);
            Assert.StartsWith(Prefix, log.ErrorMessage);
            Assert.Contains("no entry processor", log.ErrorMessage);
        }

        [Fact]
        public void ANonNumericMaxCountCountsToTen()
        {
            // The limit cannot be parsed as a number, and the test expects ten. From a preset of
            // 9, one failure takes the counter to 10 without the prefix, and the next run's log
            // has it.
            ConfigurationManager.AppSettings.Set(MaxCount, "many");
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            Sites.Operation(site, VistaDataType.MDWSQuery, o => o.CounterFailed = 9);
            var data = Sites.Data(site, new VistAConnectionInfo(connection.ConnectionString + ".missing", "AC", "VC"), VistaDataType.MDWSQuery, DataRetrievalMethod.Mdws);

            Assert.DoesNotContain(Prefix, Sites.Tick(data, 1).Single().ErrorMessage);
            Assert.Equal(10, Sites.Operation(site, VistaDataType.MDWSQuery).CounterFailed);
            Assert.StartsWith(Prefix, Sites.Tick(data, 2).Last().ErrorMessage);
        }
    }
}
