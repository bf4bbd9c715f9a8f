/*
 * Pairs a string element identifier with a topology element id.
 */
namespace Torverex.Contracts.Internal.Rdm
{
    public interface IRdmElementId
    {
        string ElementIdentifier { get; }

        IRdmTopologyElementId TopologyElementId { get; }
    }
}
