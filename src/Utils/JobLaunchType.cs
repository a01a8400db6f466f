/*
 * How a job run was started: by the scheduler or by hand.
 */
namespace BMS.Utils
{
    public enum JobLaunchType
    {
        FromScheduler,
        ManualReRun
    }
}
