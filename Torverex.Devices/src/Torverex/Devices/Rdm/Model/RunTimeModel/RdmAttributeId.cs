using System;
using Torverex.Contracts.Internal.Rdm;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    /// <summary>
    /// Combines all attributes necessary to uniquely identify a single RDM attribute within the runtime topology.
    /// </summary>
    public class RdmAttributeId : IRdmAttributeId
    {
        /// <summary>
        /// Together the three parts identify one attribute: the attribute within its element, the
        /// element within its topology element, and the topology element within the whole topology.
        /// </summary>
        private readonly string _attributeIdentifier;
        private readonly string _elementIdentifier;
        private readonly IRdmTopologyElementId _topologyElementId;

        /// <summary>
        /// Creates a new instance of a unique attribute identifier.
        /// </summary>
        /// <param name="attributeIdentifier">Attribute identifier to uniquely identify attribute within its RDM element.</param>
        /// <param name="elementIdentifier">Element identifier to uniquely identify element within its RDM topology element.</param>
        /// <param name="topologyElementId">Topology element identifier to uniquely identify topology element within the whole topology.</param>
        public RdmAttributeId(string attributeIdentifier, string elementIdentifier, IRdmTopologyElementId topologyElementId)
        {
            _attributeIdentifier = attributeIdentifier;
            _elementIdentifier = elementIdentifier;
            _topologyElementId = topologyElementId;
        }

        /// <summary>
        /// Attribute identifier to uniquely identify attribute within its RDM element.
        /// </summary>
        public string AttributeIdentifier
        {
            get
            {
                return _attributeIdentifier;
            }
        }

        /// <summary>
        /// Element identifier to uniquely identify element within its RDM element.
        /// </summary>
        public string ElementIdentifier
        {
            get
            {
                return _elementIdentifier;
            }
        }

        /// <summary>
        /// Topology element identifier to uniquely identify topology element within the whole topology.
        /// </summary>
        public IRdmTopologyElementId TopologyElementId
        {
            get
            {
                return _topologyElementId;
            }
        }
    }
}
