/*
 * Defines the "DeviceAccess" workflow block type and a design-time block that adds one output port
 * for each readable configuration property of the device behind its target. The static class
 * builds the shared type with Enable, IsEnabled and ResetDevice ports. Each design-time block
 * keeps a snapshot of those base ports. On construction and on every target id change,
 * UpdateInfoPorts asks the factory for the target's configuration type and reads its static
 * descriptor fields by reflection. It skips write-only and blacklisted properties, maps each value
 * type to an Int64, Double, Bool or String port, and reuses matching existing ports before
 * replacing the port list.
 */
using Torverex.Base.Devices;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    /// <summary>
    /// Holds the block type that every DeviceAccessDesignTimeBlock is built with, so all instances
    /// share one set of base port descriptors.
    /// </summary>
    internal static class DeviceAccessBlock
    {
        public static readonly IBlockType Type;
        /// <summary>
        /// Created once in the static constructor and also placed in the type's base ports, so the
        /// descriptor here and the one in the ports are the same object.
        /// </summary>
        public static readonly EventInPortDescriptor ResetDevice;

        static DeviceAccessBlock()
        {
            // Must be assigned before basePorts is built, because a static readonly field is still
            // null until then and the array would hold null.
            ResetDevice = new EventInPortDescriptor("ResetDevice", "Restart Device", null);
            var basePorts = new IPortDescriptor[]
            {
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled,
                ResetDevice,
            };

            // Only the three base ports are declared on the type. Property ports differ by target
            // and are added per instance by the design-time block.
            Type = new DeviceBasedBlockType(
                "DeviceAccess",
                "Observe Controller",
                false,
                basePorts,
                null,
                null);
        }
    }

    /// <summary>
    /// The port set depends on the current target: the base ports plus one output per readable,
    /// non-blacklisted configuration property.
    /// </summary>
    internal sealed class DeviceAccessDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// Configuration properties listed here never get an output port, even when readable.
        /// </summary>
        private static readonly List<PropertyDescriptorBase> _blacklistedProperties = new()
        {
             ENet1DeviceConfiguration.DeviceType,
             ENet1DeviceConfiguration.FileNameProperty,
             ENet1DeviceConfiguration.ExtraProperty,
             ENet2DeviceConfigurationLegacy.DeviceType,
             ENet2DeviceConfigurationLegacy.PortProperty,
             ENet2DeviceConfigurationLegacy.FanTypeProperty,
             ENet2DeviceConfigurationLegacy.FanRpmProperty,
             ENet2DeviceConfigurationLegacy.DateTimeProperty,
             ENet2DeviceConfigurationLegacy.DryContactStateProperty,
             ENet2DeviceConfigurationLegacy.ConnectedToMacAddressProperty,
             ENet2DeviceConfigurationLegacy.MacAddressProperty,
             ENet2DeviceConfigurationSympl.DeviceType,
             ENet2DeviceConfigurationSympl.PortProperty,
             ENet2DeviceConfigurationSympl.ProtocolVersionProperty,
             ENet2DeviceConfigurationSympl.DeviceGroupIdProperty,
             ENet2DeviceConfigurationSympl.HardwareTypeProperty,
             ENet2DeviceConfigurationSympl.ConnectedToMacAddressProperty,
             ENet2DeviceConfigurationSympl.MacAddressProperty,
             ENet2DeviceConfigurationSymplPro.MinFrameDistanceProperty,
             ENet2DeviceConfigurationSymplPro.BreakLengthProperty,
             ENet2DeviceConfigurationSymplPro.MabLengthProperty,
             ENet2DeviceConfigurationSymplPro.RdmBreakLengthProperty,
             ENet2DeviceConfigurationSymplPro.RdmMabLengthProperty,
             ENet2DeviceConfigurationSymplPro.RdmPacketSpaceProperty,
             ENet2DeviceConfigurationSymplPro.RdmDiscTimeoutProperty,
             ENet2DeviceConfigurationSymplPro.StartupBehaviorProperty,
             ENet2DeviceConfigurationSymplPro.OfflineBehaviorProperty,
        };

        /// <summary>
        /// Resolves a target id to its device configuration type. It is null while the base
        /// constructor runs.
        /// </summary>
        private readonly DeviceAccessDesignTimeBlockFactory _factory;
        /// <summary>
        /// Read-only so that rebuilding ports can never change the snapshot.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<IDesignTimePort> _basePorts;

        public DeviceAccessDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            string hardwareId,
            DeviceAccessDesignTimeBlockFactory factory,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, DeviceAccessBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
            // Assigned before UpdateInfoPorts runs, because that method dereferences the factory
            // without a null check.
            this._factory = factory;
            // Snapshot of the type's base ports, taken before any property ports are added, so
            // every rebuild starts from them.
            this._basePorts = new List<IDesignTimePort>(Ports).AsReadOnly();
            // Builds the first set of property ports for the target given at construction.
            UpdateInfoPorts(targetId);
        }

        protected override void OnTargetIdChanging(string oldTargetId, string newTargetId)
        {
            // The base handler runs first, then the ports are rebuilt for the new id.
            base.OnTargetIdChanging(oldTargetId, newTargetId);
            // The base constructor may raise this before the factory field is assigned, so the
            // null check skips the lookup then.
            if (this._factory != null)
            {
                UpdateInfoPorts(newTargetId);
            }
        }

        private void UpdateInfoPorts(string targetId)
        {
            // Each rebuild starts from the base ports only, so a previous target's property ports
            // survive only if they are matched again below.
            var newPorts = new List<IDesignTimePort>(this._basePorts);
            // A null result leaves only the base ports, since the reflection step is skipped.
            var deviceConfigurationType = this._factory.GetDeviceConfigurationTypeForTarget(targetId);

            var deviceConfigurationProperties = new List<PropertyDescriptorBase>();
            // Types that do not derive from DeviceConfiguration are ignored even when the factory
            // returns them.
            if (deviceConfigurationType != null && typeof(DeviceConfiguration).IsAssignableFrom(deviceConfigurationType))
            {
                // Collects the public static descriptor fields, including inherited ones, of the
                // configuration type; any other type yields no property ports.
                deviceConfigurationProperties.AddRange(
                    deviceConfigurationType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                    .Where(t => typeof(PropertyDescriptorBase).IsAssignableFrom(t.FieldType))
                    .Select(f => f.GetValue(null))
                    .OfType<PropertyDescriptorBase>());
            }

            // A natural sort by identifier gives a stable port order, e.g. one with 2 before one
            // with 10.
            deviceConfigurationProperties.Sort((PropertyDescriptorBase i1, PropertyDescriptorBase i2) => StringLogicalComparer.Compare(i1.Identifier, i2.Identifier));

            // Each descriptor yields at most one port. The blacklist check uses List.Contains,
            // which compares with Equals against the static descriptor instances.
            foreach (var property in deviceConfigurationProperties)
            {
                // Write-only values cannot be shown as outputs, so they get no port.
                if (property.PropertyAccess == PropertyAccess.WriteOnly || _blacklistedProperties.Contains(property))
                {
                    continue;
                }

                // Values that are not integer, floating, sensor or boolean types are output as
                // strings.
                IBlockDataType outputDataType = StringBlockProperty.Type;
                // Checks run in a fixed order. For example, an int property gets an Int64 port, a
                // double gets a Double port, a type deriving from ENetTemperature gets a Double
                // port, a bool gets a Bool port, and an enum or a DateTime gets a String port.
                if (IsIntType(property.ValueType))
                {
                    outputDataType = Int64BlockProperty.Type;
                }
                else if (IsFloatType(property.ValueType) || IsSensorType(property.ValueType))
                {
                    outputDataType = DoubleBlockProperty.Type;
                }
                else if (IsBoolType(property.ValueType))
                {
                    outputDataType = BoolBlockProperty.Type;
                }

                // Set when an old port can be carried over, which stops a duplicate from being
                // created.
                bool found = false;
                // Spaces are removed so the identifier is usable as a port id; the display name
                // keeps the original identifier.
                var propertyId = "Property_" + property.Identifier.Replace(" ", string.Empty);
                // Searches the ports that are still current from the previous target, not
                // newPorts, so old connections can be kept.
                foreach (var port in this.Ports)
                {
                    // An existing port is reused only if both id and data type still match, so
                    // connections survive a target change; a type change builds a new port.
                    if (port.PortDescriptor.Identifier == propertyId)
                    {
                        // Non-data ports give null here and are never reused.
                        var inputPortDesciptor = port.PortDescriptor as DataPortDescriptor;
                        if (inputPortDesciptor != null && inputPortDesciptor.DataType == outputDataType)
                        {
                            newPorts.Add(port);
                            found = true;
                            break;
                        }
                    }
                }

                // Without a reusable match, a new active output port is built, with the property
                // identifier as its display name.
                if (!found)
                {
                    // The descriptor class is chosen to match the data type picked above, so a
                    // later rebuild finds the same DataType and reuses the port.
                    if (outputDataType == Int64BlockProperty.Type)
                    {
                        newPorts.Add(new Int64PortDescriptor(
                            propertyId,
                            property.Identifier,
                            PortDirection.Out,
                            AllowedPortModes.Active,
                            null).CreateDesignTimePort(this));
                    }
                    else if (outputDataType == DoubleBlockProperty.Type)
                    {
                        newPorts.Add(new DoublePortDescriptor(
                            propertyId,
                            property.Identifier,
                            PortDirection.Out,
                            AllowedPortModes.Active,
                            null).CreateDesignTimePort(this));
                    }
                    else if (outputDataType == BoolBlockProperty.Type)
                    {
                        newPorts.Add(new BoolPortDescriptor(
                            propertyId,
                            property.Identifier,
                            PortDirection.Out,
                            AllowedPortModes.Active,
                            null).CreateDesignTimePort(this));
                    }
                    else
                    {
                        // Covers every value type that fell through the checks above, such as
                        // enums, DateTime and nullable numbers.
                        newPorts.Add(new StringPortDescriptor(
                            propertyId,
                            property.Identifier,
                            PortDirection.Out,
                            AllowedPortModes.Active,
                            null).CreateDesignTimePort(this));
                    }
                }            
            }

            // Ports not matched for the new target are dropped here.
            SetPorts(newPorts);
        }

        /// <summary>
        /// Example: ushort and decimal return true, while an enum backed by int returns false
        /// because of the enum check below.
        /// </summary>
        private static bool IsIntType(Type t)
        {
            // Enums are checked first because GetTypeCode returns their underlying integer code;
            // excluding them makes enums output as strings.
            if (t.IsEnum)
            {
                return false;
            }

            // Type.GetTypeCode returns Object for Nullable<T>, so an int? property is not treated
            // as an integer and gets a String port.
            var typeCode = System.Type.GetTypeCode(t);
            // Decimal counts as integer here, so its values are output through an Int64 port.
            if (typeCode is TypeCode.Int16 or 
                TypeCode.UInt16 or 
                TypeCode.Int32 or 
                TypeCode.UInt32 or 
                TypeCode.Int64 or 
                TypeCode.UInt64 or 
                TypeCode.Byte or 
                TypeCode.SByte or
                TypeCode.Decimal)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only float and double count here. Decimal never reaches this check because IsIntType
        /// runs first in UpdateInfoPorts and claims it.
        /// </summary>
        private static bool IsFloatType(Type t)
        {
            var typeCode = System.Type.GetTypeCode(t);
            if (typeCode is TypeCode.Single or TypeCode.Double)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the exact Boolean type code matches, so bool? falls through to a String port.
        /// </summary>
        private static bool IsBoolType(Type t)
        {
            return System.Type.GetTypeCode(t) == TypeCode.Boolean;
        }

        /// <summary>
        /// IsAssignableFrom also matches derived types. Sensor values share the Double branch with
        /// floating types, so they are read as numbers rather than strings.
        /// </summary>
        private static bool IsSensorType(Type t)
        {
            return typeof(ENetTemperature).IsAssignableFrom(t) || typeof(ENetECubeSensorValue).IsAssignableFrom(t);
        }
    }
}
