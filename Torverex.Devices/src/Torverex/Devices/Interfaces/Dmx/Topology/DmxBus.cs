using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
namespace Torverex.Devices.Interfaces.Dmx.Topology
{
    using System;

    using Torverex.Contracts.Internal.Rdm;
    using Torverex.Devices.Configuration.Descriptors;
    using Torverex.Devices.Configuration.Types;
    using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

    /// <summary>
    /// Enumerates available Dmx Bus information.
    /// </summary>
    public static class DmxBus
    {
        /// <summary>
        /// Capacity from <see cref="AttributeChannels"/>.
        /// </summary>
        public static string DefaultDmxCapacityIdentifier;

        /// <summary>
        /// Capacity from <see cref="AttributeChannels"/>.
        /// </summary>
        public static string DefaultEpixCapacityIdentifier;

        /// <summary>
        /// Represents the maximum capacity of DMX.
        /// </summary>
        public static readonly int DmxMaxCapacity = 512;

        /// <summary>
        /// Represents the maximum capacity of Epix.
        /// </summary>
        public static readonly int EpixMaxCapacity = 2048;

        /// <summary>
        /// Represents the <see cref="BusRoleDescriptor"/> for the Master role.
        /// </summary>
        public static readonly BusRoleDescriptor MasterRole = new BusRoleDescriptor(
            Resources.BusTypeService_Role_Master,
            DmxMasterBusInterface.Type,
            Int32.MaxValue);

        /// <summary>
        /// Represents the <see cref="BusRoleDescriptor"/> for the Slave role.
        /// </summary>
        public static readonly BusRoleDescriptor SlaveRole = new BusRoleDescriptor(
            Resources.BusTypeService_Role_Slave,
            DmxSlaveBusInterface.Type,
            Int32.MaxValue);

        /// <summary>
        /// Represents the <see cref="IntegerAttributeDescriptor"/> for the <see cref="SystemModelDmxExtensionMethods.GetDmxChannel"/>.
        /// </summary>
        public static readonly IntegerAttributeDescriptor AttributeChannels
            = new IntegerAttributeDescriptor(
                @"DMX_Channels",
                AttributeDescriptions.Empty,
                DmxMaxCapacity,
                1,
                Int32.MaxValue);

        /// <summary>
        /// Represents the <see cref="BoolAttributeDescriptor"/> for the <see cref="SystemModelDmxExtensionMethods.TryGetDmxOutputMode(IDmxInterface,DmxOutputMode)"/>.
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeIsEpix
            = new BoolAttributeDescriptor(
                @"Port_Is_ePIX",
                AttributeDescriptions.DmxIsEpix,
                false);

        /// <summary>
        /// Represents the <see cref="BoolAttributeDescriptor"/> for the locked state.
        /// </summary>
        public static readonly BoolAttributeDescriptor AttributeIsLocked
            = new BoolAttributeDescriptor(
                @"Is_Locked",
                AttributeDescriptions.IsLocked,
                false);

        /// <summary>
        /// Represents the registered Dmx Bus type.
        /// </summary>
        public static readonly BusType Type = new BusType(
            Resources.BusTypeService_TypeName,
            new[] { MasterRole, SlaveRole },
            new AttributeDescriptorBase[] { AttributeChannels, AttributeIsEpix, AttributeIsLocked },
            null);
    }
}
