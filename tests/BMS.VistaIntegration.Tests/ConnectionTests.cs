/*
 * Tests the connection pieces against site data files written by Sites.Make. TestConnectionCommand
 * must tell a file that opens from one that does not exist, and the shared SessionFactory must
 * hand back one factory per retrieval method and refuse any other method. VistaSessionFactory must
 * let a site's open sessions share one underlying session. CountingSessionFactory stands in for
 * that underlying session, so its counters show which Open and Close calls really reach it.
 */
using System;
using BMS.Utils;
using BMS.VistaIntegration.Commands;
using BMS.VistaIntegration.ShareSessions;
using BMS.VistaIntegration.VistA;
using Xunit;

namespace BMS.VistaIntegration.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void TestConnectionTellsAGoodSiteFromAMissingOne()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            // The Odbc factory builds FileVistASession sessions, so the command opens the file and
            // checks the codes that Sites.Make wrote.
            var command = new TestConnectionCommand(Sites.SessionFactory.MakeSession(DataRetrievalMethod.Odbc));

            command.Run(site, connection);
            Assert.True(command.Succes);
            // The codes still match what Sites.Make wrote and only the path differs. The file does
            // not exist, so the stub's Open throws VistAConnectionException, whose message starts
            // "The connection to VistA site".
            command.Run(site, new VistAConnectionInfo(connection.ConnectionString + ".missing", "AC", "VC"));
            Assert.False(command.Succes);
            Assert.Contains("connection", command.ErrorMessage);
        }

        [Fact]
        public void SessionFactoryKeepsOneFactoryPerMethodAndRefusesOthers()
        {
            Assert.Same(Sites.SessionFactory.MakeSession(DataRetrievalMethod.Mdws), Sites.SessionFactory.MakeSession(DataRetrievalMethod.Mdws));
            Assert.Same(Sites.SessionFactory.MakeSession(DataRetrievalMethod.Odbc), Sites.SessionFactory.MakeSession(DataRetrievalMethod.Odbc));
            Assert.Equal(DataRetrievalMethod.Mdws, Sites.SessionFactory.MakeSession(DataRetrievalMethod.Mdws).RetrievalMethod);
            Assert.Equal(DataRetrievalMethod.Odbc, Sites.SessionFactory.MakeSession(DataRetrievalMethod.Odbc).RetrievalMethod);
            // A cast integer gives a method that the factory has no entry for, and the test
            // expects InvalidOperationException for it.
            var e = Assert.Throws<InvalidOperationException>(() => Sites.SessionFactory.MakeSession((DataRetrievalMethod)7));
            Assert.StartsWith("Unknown vista session factory for", e.Message);
        }

        [Fact]
        public void ASitesOpenSessionsShareOneUntilTheLastCloses()
        {
            VistAConnectionInfo connection;
            var site = Sites.Make(out connection);
            var real = new CountingSessionFactory();
            // CountingSessionFactory returns itself as every session, so Opened and Closed count
            // every call that gets past the wrapper.
            var factory = new VistaSessionFactory(real);
            var first = factory.MakeVistASession(site);
            var second = factory.MakeVistASession(site);

            // A session that is closed without ever being opened must not close the real one:
            // Closed is still 0 at the check after first.Close.
            factory.MakeVistASession(site).Close();
            first.Open(connection);
            second.Open(connection);
            // Both sessions are for the same site, so the second Open shares the first and the
            // real session opens once.
            Assert.Equal(1, real.Opened);
            first.Close();
            Assert.Equal(0, real.Closed);
            // Dispose on the last open session is what reaches the real Close.
            second.Dispose();
            Assert.Equal(1, real.Closed);
        }
    }
}
