/*
 * Writes each scheduled admission to the server and then logs it under file SA with its IEN. It
 * skips the admission when the checker already knows that log for the site's name.
 */
using System;
using BMS.DataContracts;
using BMS.ServicesWrapper.BMService;
using BMS.VistaIntegration.Data;
using BMS.VistaWorker2.Writer.Exceptions;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    /// <summary>
    /// Sends a site's scheduled admissions to the server and records each as integrated.
    /// </summary>
    public class WriterManager : IWriterManager
    {
        public WriterManager(VistASite site)
        {
            this.Site = site;
        }

        public VistASite Site { get; private set; }

        public string Write(object entry, IVistaIntegrationLogChecker logChecker)
        {
            // Any other entry type throws InvalidCastException here, outside the wrap, so
            // Operation reports the whole parameter as Failed instead of counting one failed
            // entry.
            var admission = (ScheduledAdmission)entry;
            var log = new VistaIntegrationLog { File = "SA", Ien = admission.IEN };
            if (logChecker.Exists(log, Site.Name))
                return null;
            try
            {
                BMSFactory.BedManagerOperationsClientWindows.InsertScheduledAdmission(admission, Site.Name);
                BMSFactory.BedManagerOperationsClientWindows.InsertVistaIntegrationLog(log, Site.Name);
            }
            catch (Exception e)
            {
                // Wrapping every error as WriterException lets Operation count the entry as failed
                // and go on with the next one.
                throw new WriterException(string.Format("The scheduled admission IEN {0} of site {1} could not be written.", admission.IEN, Site.Name), e);
            }
            return admission.IEN;
        }

        public void Dispose()
        {
        }
    }
}
