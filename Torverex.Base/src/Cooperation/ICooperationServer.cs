/*
 * Contract for a server that publishes ISynchronizationData changes and exposes its cooperation
 * flag and timestamp.
 */
namespace Torverex.Base.Cooperation
{
    public interface ICooperationServer
    {
        bool ShouldCooperate { get; }
        long Timestamp { get; }
        bool PublishChange(ISynchronizationData synchronizationData, bool allowMerge);
    }
}
