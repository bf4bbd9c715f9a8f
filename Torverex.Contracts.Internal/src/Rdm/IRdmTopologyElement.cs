/*
 * A topology node with an id and a Parent of the same type, so nodes can be linked upward.
 */
namespace Torverex.Contracts.Internal.Rdm
{
    public interface IRdmTopologyElement
    {
        IRdmTopologyElementId Id { get; }

        IRdmTopologyElement Parent { get; }
    }
}
