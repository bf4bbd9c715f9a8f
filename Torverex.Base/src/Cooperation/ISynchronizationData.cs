/*
 * Timestamped data that converts to and from a string; Deserialize returns success.
 */
namespace Torverex.Base.Cooperation
{
    public interface ISynchronizationData
    {
        long Timestamp { get; }
        string Serialize();
        bool Deserialize(string stringData);
    }
}
