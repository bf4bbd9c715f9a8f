/*
 * Names one role a bus offers, bound to a bus interface type and a cardinality. It also publishes
 * a shared enum attribute descriptor for a DALI line input type setting.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class BusRoleDescriptor : IBusRoleDescriptor
    {
        private readonly string _name;
        private readonly Torverex.Devices.Contracts.Internal.Configuration.Types.IBusInterfaceType _interfaceType;
        private readonly int _cardinality;

        /// <summary>
        /// When cardinality is omitted it is Int32.MaxValue; no range check is made here.
        /// </summary>
        public BusRoleDescriptor(string name, Torverex.Devices.Contracts.Internal.Configuration.Types.IBusInterfaceType interfaceType, int cardinality = Int32.MaxValue)
        {
            _name = name;
            _interfaceType = interfaceType;
            _cardinality = cardinality;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public Torverex.Devices.Contracts.Internal.Configuration.Types.IBusInterfaceType InterfaceType
        {
            get
            {
                return _interfaceType;
            }
        }

        public int Cardinality
        {
            get { return _cardinality; }
        }

        /// <summary>
        /// Static initializers run in text order, so this string is set before the next line reads
        /// it; moving it below would pass null as the identifier. Reassigning it later does not
        /// change the identifier already stored in the descriptor.
        /// </summary>
        public static string IdentifierLineInputType = "LINEINPUTTYPE";
        public static readonly EnumAttributeDescriptor<DaliLineInputType> AttributeLineInputType = new EnumAttributeDescriptor<DaliLineInputType>(IdentifierLineInputType, AttributeDescriptions.DaliLineInputType, DaliLineInputType.SingleLine, false);
    }
}
