using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BMS.Utils;

namespace BMS.VistaIntegration.Operations
{
    /// <summary>
    /// Starts the runs' tasks and remembers each under "types_siteId" until it ends.
    /// </summary>
    public class OperationManager
    {
        private readonly Dictionary<string, Task> tasks = new Dictionary<string, Task>();

        public void RunOperation(string siteId, Task task, VistaDataType types)
        {
            lock (this.tasks)
                this.tasks[types + "_" + siteId] = task;
            task.Start();
        }

        /// <summary>
        /// Forgets the site's task and returns its id, or VistaDataType.None's name when it holds no such task.
        /// </summary>
        public string EndRunTask(string siteId, Task task)
        {
            lock (this.tasks)
            {
                var id = this.tasks.Where(t => t.Value == task && t.Key.EndsWith("_" + siteId)).Select(t => t.Key).FirstOrDefault();
                if (id == null)
                    return VistaDataType.None.ToString();
                this.tasks.Remove(id);
                return id;
            }
        }
    }
}
