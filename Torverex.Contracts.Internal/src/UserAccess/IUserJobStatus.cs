/*
 * Status view of a job. Its id and type are get-only, while progress, status and result are
 * settable.
 */
namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IUserJobStatus
    {
        int JobId { get; }

        UserJobTypeInternal Type { get; }

        double Progress { get; set; }

        UserJobStatusInternal Status { get; set; }

        IJobResult JobResult { get; set; }
    }
}
