using System;

namespace BMS.Utils
{
    /// <summary>
    /// Writes error lines, each with the time and the logger's prefix, to standard error.
    /// </summary>
    public class BmsLogger
    {
        private readonly string prefix;

        public BmsLogger(string prefix)
        {
            this.prefix = prefix;
        }

        public void LogError(string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, this.prefix, message);
        }
    }
}
