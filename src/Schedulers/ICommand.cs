/*
 * The work a Scheduler runs on each tick, given that scheduler.
 */
namespace BMS.Schedulers
{
    public interface ICommand
    {
        void Run(Scheduler scheduler);
    }
}
