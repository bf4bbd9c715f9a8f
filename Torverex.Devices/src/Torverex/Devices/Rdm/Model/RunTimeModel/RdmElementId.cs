/*
 * An immutable pair naming an element by the topology element id it belongs to and its string
 * identifier, both fixed at construction.
 */
using Torverex.Contracts.Internal.Rdm;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
	public class RdmElementId : IRdmElementId
	{
		private readonly string _elementIdentifier;
		private readonly IRdmTopologyElementId _topologyElementId;

		public RdmElementId(IRdmTopologyElementId topologyElementId, string elementIdentifier)
		{
			_topologyElementId = topologyElementId;
			_elementIdentifier = elementIdentifier;
		}

		public string ElementIdentifier => _elementIdentifier;

		public IRdmTopologyElementId TopologyElementId => _topologyElementId;
	}
}
