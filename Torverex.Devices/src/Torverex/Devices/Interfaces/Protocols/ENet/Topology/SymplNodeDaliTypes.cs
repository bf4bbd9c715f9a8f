/*
 * Builds the DALI controller type for Sympl nodes and holds its two device-level attributes, the
 * bus power mode at start (default On) and the bus power off timeout (default 0). SymplNodeTypes
 * calls CreateSymplDaliControllerType to build its SymplDali field, and IsSupportedType here
 * accepts only that one instance.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Description;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Topology
{
    public static class SymplNodeDaliTypes
    {
        public static readonly EnumAttributeDescriptor<SymplDaliBusPower> AttributeBusPowerOnStartMode = new EnumAttributeDescriptor<SymplDaliBusPower>(Constants.DaliBusPowerOnStartAttributeName, AttributeDescriptions.DaliBusPowerOnStart, SymplDaliBusPower.On);
        public static readonly IntegerAttributeDescriptor AttributeBusPowerOffTimeout = new IntegerAttributeDescriptor(Constants.DaliBusPowerOffTimeoutAttributeName, AttributeDescriptions.DaliBusPowerOffTimeout, 0);

        /// <summary>
        /// This is a reference comparison against the single SymplDali field rather than a list
        /// lookup, so only that exact object is accepted.
        /// </summary>
        public static bool IsSupportedType(ISystemDeviceType type) => type == SymplNodeTypes.SymplDali;

        public static ISystemDeviceType CreateSymplDaliControllerType(string name, string identifier, string manufacturer, uint daliBusCount)
        {
            // These attributes are given to the device type itself rather than to a bus interface,
            // unlike the DMX attributes in the other factories.
            var attrs = new List<IAttributeDescriptorBase>()
            {
                AttributeBusPowerOnStartMode, AttributeBusPowerOffTimeout
            };

            var bd = new SystemDeviceType(manufacturer, null, name, null, identifier, false, attrs, AttributedElementType.SymplNameAttributeDescriptor, 0, null);
            bd.CreateBusInterface(SymplBusInterface.Type, Constants.SymplNodeBisBusInterfaceName);

            for (uint i = 0; i < daliBusCount; ++i)
            {
                // Lines are lettered rather than numbered: i 0 gives 'A' (65) and i 1 gives 'B';
                // SymplDali passes 1, so it has one line, A, whose letter feeds both the name and
                // description formats.
                var id = (char)(Convert.ToUInt16('A') + i);
                string suffix = string.Format(Constants.SymplDaliLineBusInterfaceSuffixFormatString, id);
                bd.CreateBusInterface(DaliLineOutputBusInterface.Type, string.Format(Constants.SymplDaliLineBusInterfaceNameFormatString, id), description: suffix);
            }

            return bd;
        }
    }
}
