using System;

namespace BMS.VistaIntegration.Data
{
    public class VistASite
    {
        public VistASite(string id, string name, TimeZoneInfo timeZone)
        {
            this.Id = id;
            this.Name = name;
            this.TimeZone = timeZone;
        }

        public string Id { get; private set; }
        /// <summary>
        /// Also the site's code in the integration logs.
        /// </summary>
        public string Name { get; private set; }
        public TimeZoneInfo TimeZone { get; private set; }
    }
}
