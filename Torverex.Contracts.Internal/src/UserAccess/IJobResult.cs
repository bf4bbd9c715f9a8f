/*
 * Result of a job, holding a settable text message.
 */
namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IJobResult
    {
        string Message { get; set; }
    }
}
