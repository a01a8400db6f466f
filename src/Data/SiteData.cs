/*
 * Looks up a site's VistaOperation by data type in a list that is copied when the object is built.
 */
using System.Collections.Generic;
using System.Linq;
using BMS.DataContracts;
using BMS.Utils;

namespace BMS.VistaIntegration.Data
{
    /// <summary>
    /// A site's operations, by data type.
    /// </summary>
    public class SiteData
    {
        private readonly IList<VistaOperation> operations;

        public SiteData(VistASite site, IEnumerable<VistaOperation> operations)
        {
            this.operations = operations.ToList();
        }

        public VistaOperation this[VistaDataType type]
        {
            // First throws InvalidOperationException when no operation has the type, and returns
            // the earliest match when several do.
            get { return this.operations.First(o => o.DataType == type); }
        }
    }
}
