/*
 * Builds scheduling data for every appSettings key that starts with "Site.". It then either tests
 * each site's connection and exits, or starts a scheduler that runs RunSchedulerCommand on the
 * crawler until SIGINT or SIGTERM arrives. Shutdown cancels the crawler's shared token and then
 * stops the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BMS.Schedulers;
using BMS.Utils;
using BMS.VistaIntegration.Commands;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.ShareSessions;
using BMS.VistaIntegration.Stubs;
using BMS.VistaIntegration.VistA;
using BMS.VistaWorker2.Writer.Implementation.Concrete;

namespace BMS.VistaIntegration
{
    /// <summary>
    /// Starts the scheduler over the sites of App.config, or with the argument "test" tests each site's connection.
    /// </summary>
    public static class Program
    {
        private const string SitePrefix = "Site.";

        public static void Main(string[] args)
        {
            var sessionFactory = new SessionFactory(new FileVistASessionFactory());
            var settings = ConfigurationManager.AppSettings;
            // The site id is the key without the prefix, so "Site.500" gives "500". ToList parses
            // every site at once, so one bad setting stops startup.
            var data = settings.AllKeys.Where(k => k.StartsWith(SitePrefix))
                .Select(k => MakeSchedulerData(k.Substring(SitePrefix.Length), settings[k], sessionFactory)).ToList();

            if (args.Length > 0 && args[0] == "test")
            {
                foreach (var d in data)
                {
                    var command = new TestConnectionCommand(d.SessionFactory);
                    command.Run(d.Site, d.ConnectionInfo);
                    Console.WriteLine("{0} ({1}): {2}", d.Site.Name, d.Site.Id, command.Succes ? "connection succeeded" : "connection failed: " + command.ErrorMessage);
                }
                return;
            }

            var crawler = new Crawler(new WriterManagerFactory());
            var scheduler = new Scheduler(settings["SchedulerName"], TimeSpan.FromSeconds(int.Parse(settings["SchedulerIntervalSeconds"])), new RunSchedulerCommand(crawler, data));
            var stop = new ManualResetEventSlim();
            // Setting Cancel keeps the runtime from ending the process on the signal, so Main
            // resumes after Wait and shuts down in order.
            Action<PosixSignalContext> onSignal = c => { c.Cancel = true; stop.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
            {
                scheduler.Start();
                stop.Wait();
            }
            // The token is cancelled before the timer is disposed, signalling work that holds the
            // crawler's token.
            crawler.CancellationTokenSource.Cancel();
            scheduler.Stop();
        }

        /// <summary>
        /// One site from its setting: Name, TimeZone, RetrievalMethod, Types, ConnectionString, AccessCode, VerifyCode.
        /// </summary>
        private static SchedulerData MakeSchedulerData(string id, string setting, ISessionFactory sessionFactory)
        {
            // The setting uses connection string syntax, key=value pairs separated by semicolons,
            // and reading a key that is absent throws.
            var s = new DbConnectionStringBuilder { ConnectionString = setting };
            var site = new VistASite(id, (string)s["Name"], TimeZoneInfo.FindSystemTimeZoneById((string)s["TimeZone"]));
            var connectionInfo = new VistAConnectionInfo((string)s["ConnectionString"], (string)s["AccessCode"], (string)s["VerifyCode"]);
            var method = Enum.Parse<DataRetrievalMethod>((string)s["RetrievalMethod"]);
            // Types may name several flags separated by commas, so "ADT, SA" parses to 5.
            return new SchedulerData(site, connectionInfo, sessionFactory.MakeSession(method), Enum.Parse<VistaDataType>((string)s["Types"]));
        }
    }
}
