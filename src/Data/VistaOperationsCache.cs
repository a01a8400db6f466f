using System;
using System.Collections.Generic;
using System.Linq;
using BMS.DataContracts;
using BMS.Utils;

namespace BMS.VistaIntegration.Data
{
    /// <summary>
    /// Keeps in memory, per site, one VistaOperation for each data type.
    /// </summary>
    public class VistaOperationsCache
    {
        public static readonly VistaOperationsCache Instance = new VistaOperationsCache();

        private readonly Dictionary<string, List<VistaOperation>> operations = new Dictionary<string, List<VistaOperation>>();

        /// <summary>
        /// The site's operations; a site asked for the first time gets one never-run entry per type.
        /// </summary>
        public IList<VistaOperation> Get(string siteId)
        {
            lock (this.operations)
            {
                List<VistaOperation> list;
                if (!this.operations.TryGetValue(siteId, out list))
                {
                    list = Enum.GetValues<VistaDataType>().Where(t => t != VistaDataType.None)
                        .Select(t => new VistaOperation { DataType = t, VistaSiteId = siteId }).ToList();
                    this.operations[siteId] = list;
                }
                return list.ToList();
            }
        }

        public void Update(VistaOperation operation)
        {
            lock (this.operations)
            {
                Get(operation.VistaSiteId);
                var list = this.operations[operation.VistaSiteId];
                list[list.FindIndex(o => o.DataType == operation.DataType)] = operation;
            }
        }
    }
}
