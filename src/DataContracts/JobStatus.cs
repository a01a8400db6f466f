/*
 * The states a job log run can be in, from running to failed.
 */
namespace BMS.DataContracts
{
    public enum JobStatus
    {
        Running,
        Completed,
        PartialComplete,
        Failed
    }
}
