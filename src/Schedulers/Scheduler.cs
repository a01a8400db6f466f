/*
 * Wraps a System.Threading.Timer that calls the command on a thread-pool thread, first with no
 * delay and then every interval.
 */
using System;
using System.Threading;

namespace BMS.Schedulers
{
    /// <summary>
    /// Runs a command at once on Start and then every interval, until Stop.
    /// </summary>
    public class Scheduler
    {
        #region Members

        private readonly TimeSpan interval;
        private readonly ICommand command;
        private Timer timer;

        #endregion

        #region Constructors

        public Scheduler(string name, TimeSpan interval, ICommand command)
        {
            this.Name = name;
            this.interval = interval;
            this.command = command;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        #endregion

        #region Methods

        public void Start()
        {
            // The timer does not wait for a run to finish, so a run longer than the interval
            // overlaps the next one.
            this.timer = new Timer(s => this.command.Run(this), null, TimeSpan.Zero, this.interval);
        }

        public void Stop()
        {
            // Calling Stop before Start does nothing.
            if (this.timer != null)
                this.timer.Dispose();
        }

        #endregion
    }
}
