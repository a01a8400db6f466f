// STAND-IN for a VistA session (see FileVistASessionFactory.cs): reads the site data file named by
// the connection string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BMS.VistaIntegration.Data;
using BMS.VistaIntegration.Exceptions;
using BMS.VistaIntegration.VistA;

namespace BMS.VistaIntegration.Stubs
{
    public class FileVistASession : IVistASession, IVistAQuery
    {
        private readonly VistASite site;
        private string path;

        public FileVistASession(VistASite site)
        {
            this.site = site;
        }

        public void Open(VistAConnectionInfo connectionInfo)
        {
            if (!File.Exists(connectionInfo.ConnectionString))
                throw new VistAConnectionException(string.Format("The connection to VistA site {0} failed.", this.site.Name),
                    new IOException("A connection attempt failed: there is no site data file " + connectionInfo.ConnectionString));
            var codes = File.ReadLines(connectionInfo.ConnectionString).First().Trim().Split('^');
            if (codes.Length != 2 || codes[0] != connectionInfo.AccessCode || codes[1] != connectionInfo.VerifyCode)
                throw new VistAConnectionException(string.Format("VistA site {0} refused the sign-on: wrong access or verify code.", this.site.Name));
            this.path = connectionInfo.ConnectionString;
        }

        public void Close()
        {
            this.path = null;
        }

        public void Dispose()
        {
            Close();
        }

        public IVistAQuery MakeQuery()
        {
            return this;
        }

        public IList<ScheduledAdmission> GetScheduledAdmissions(DateTime? start)
        {
            return GetScheduledAdmissions(start, null);
        }

        public IList<ScheduledAdmission> GetScheduledAdmissions(DateTime? start, DateTime? end)
        {
            return File.ReadLines(this.path).Skip(1).Where(l => l.Trim().Length > 0)
                .Select(l => l.Split('^'))
                .Select(f => new ScheduledAdmission { IEN = f[0].Trim(), PatientName = f[1].Trim(), ScheduledDate = DateTime.Parse(f[2], CultureInfo.InvariantCulture) })
                .Where(a => (start == null || a.ScheduledDate >= start) && (end == null || a.ScheduledDate < end))
                .ToList();
        }
    }
}
