/*
 * A persisted model with an integer version and a text description.
 */
namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{
    public interface IPersistentModel
    {
        int Version { get; }

        string ModelDescription { get; }
    }
}
