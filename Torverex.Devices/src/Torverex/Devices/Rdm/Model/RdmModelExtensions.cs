/*
 * Converts between the identifiers used for RDM devices: unique ids (manufacturer plus device id),
 * their raw form, fixture identifiers (unique id plus sub-device index) and model element ids,
 * which also carry the controller Guid, port and target kind. Public overloads take the controller
 * Guid and port id explicitly; internal ones read both from an RdmPortDevice and forward.
 * IsTreeElement treats an id with unset fields as a pattern that matches ids below it. The Is*
 * predicates classify ids by target kind and by which fields are set.
 */
using System;

using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model
{
    public static class RdmModelExtensions
    {
        #region Class public

        #region Methods public

        /// <summary>
        /// Returns <see cref="RdmIdentifier"/> or <see langword="null"/> if this instance isn't a root device or sub device.
        /// </summary>
        /// <param name="id">The <see cref="RdmModelElementId"/> for which <see cref="RdmIdentifier"/> is retrieved.</param>
        /// <returns>The <code>RdmIdentifier</code> for the specified instance. </returns>
        /// <value>The value of the property is <code>null</code> if this instance isn't a root device or sub device.</value>
        public static RdmIdentifier? ToFixtureIdentifier(this IRdmTopologyElementId id)
        {
            // Only device targets carry a unique id, so other targets, such as controllers and
            // ports, yield null.
            if ((id.TargetModelElement == RdmModelElementTarget.RootDevice || id.TargetModelElement == RdmModelElementTarget.SubDevice))
            {
                // This interface overload does not check the target, so a sub-device id gets its
                // root's unique id here. A missing manufacturer or device id gives
                // RdmUniqueId.Empty, which then yields null.
                var uid = id.ToUniqueId();
                if (uid != RdmUniqueId.Empty)
                    return new RdmIdentifier(uid, id.SubDeviceIndex);
            }

            return null;
        }

        public static RdmModelElementId ToModelElementId(this RdmIdentifier identifier, Guid controllerGuid, byte portId)
        {
            // The target follows identifier.IsRootDevice, while a sub-device index of 0 is stored
            // as null. For example, an identifier with index 4 on port 1 gives PortId 1 and
            // SubDeviceIndex 4.
            return new RdmModelElementId(controllerGuid, identifier.IsRootDevice ? RdmModelElementTarget.RootDevice : RdmModelElementTarget.SubDevice) {
                PortId = portId,
                ManufacturerId = identifier.RdmUniqueId.ManufacturerId,
                DeviceId = identifier.RdmUniqueId.DeviceId,
                SubDeviceIndex = (identifier.SubDeviceIndex == 0) ? null : identifier.SubDeviceIndex
            };
        }

        public static RdmModelElementId ToRootDeviceModelElementId(this RdmIdentifier identifier, Guid controllerGuid, byte portId)
        {
            // Drops any sub-device index, giving the id of the root device that hosts the
            // identifier.
            return new RdmModelElementId(controllerGuid, RdmModelElementTarget.RootDevice) {
                PortId = portId,
                ManufacturerId = identifier.RdmUniqueId.ManufacturerId,
                DeviceId = identifier.RdmUniqueId.DeviceId
            };
        }

        public static RdmIdentifier ToFixtureIdentifier(this RdmUniqueId uid, ushort? subDeviceIndex = null)
        {
            return new RdmIdentifier(uid, subDeviceIndex);
        }

        public static RdmIdentifier ToFixtureIdentifier(this RdmRawUniqueId uid, ushort? subDeviceIndex = null)
        {
            // Goes through RdmUniqueId so both forms of unique id give the same fixture
            // identifier.
            return ToFixtureIdentifier(ToUniqueId(uid), subDeviceIndex);
        }

        /// <summary>
        /// Both ids must be set; otherwise RdmUniqueId.Empty is returned rather than null, so
        /// callers compare against Empty.
        /// </summary>
        public static RdmUniqueId ToUniqueId(this IRdmTopologyElementId elementId)
        {
            if (elementId.ManufacturerId != null && elementId.DeviceId != null)
                return new RdmUniqueId(elementId.ManufacturerId.Value, elementId.DeviceId.Value);

            return RdmUniqueId.Empty;
        }

        public static RdmUniqueId ToUniqueId(this RdmRawUniqueId rawId)
        {
            return new RdmUniqueId(rawId);
        }

        public static RdmRawUniqueId ToRawUniqueId(this RdmUniqueId id)
        {
            return new RdmRawUniqueId(id);
        }

        public static bool IsBroadcast(this RdmUniqueId id)
        {
            // Only the device part is tested: any manufacturer id combined with a device id of
            // uint.MaxValue counts as broadcast.
            return id.DeviceId == uint.MaxValue;
        }

        public static bool IsBroadcast(this RdmRawUniqueId id)
        {
            return ToUniqueId(id).IsBroadcast();
        }

        public static bool IsTreeElement(this RdmModelElementId lhs, RdmModelElementId elementId)
        {
            // elementId is the pattern and lhs the candidate. Controller Guids must always match,
            // while port, manufacturer, device and sub-device must each match only when set in
            // elementId. For example, a pattern with just controller G and port 2 accepts every
            // device and sub-device id on port 2 of G, and a root-device pattern without a
            // sub-device index also accepts its sub-devices. Target kinds are not compared.
            if (elementId.ControllerGuid != lhs.ControllerGuid)
                return false;

            // A field set in the pattern but null in lhs counts as a mismatch, because a nullable
            // comparison of a value with null is unequal.
            if (elementId.PortId.HasValue && (elementId.PortId != lhs.PortId))
                return false;

            if (elementId.ManufacturerId.HasValue && (elementId.ManufacturerId != lhs.ManufacturerId))
                return false;

            if (elementId.DeviceId.HasValue && elementId.DeviceId != lhs.DeviceId)
                return false;

            return !(elementId.SubDeviceIndex.HasValue && (elementId.SubDeviceIndex != lhs.SubDeviceIndex));
        }

        public static bool IsDevice(this RdmModelElementId elementId)
        {
            // Unlike IsRootDevice and IsSubDevice this accepts both device kinds, and it still
            // needs both ids set.
            return (elementId.DeviceId != null &&
                    elementId.ManufacturerId != null &&
                    (elementId.TargetModelElement == RdmModelElementTarget.RootDevice ||
                    elementId.TargetModelElement == RdmModelElementTarget.SubDevice));
        }

        public static RdmModelElementId ToRootDeviceId(this RdmModelElementId id)
        {
            // A root id is returned as it is. A sub-device id is rebuilt without its
            // SubDeviceIndex, keeping controller, port and both device ids. Any other target
            // throws ArgumentException.
            if (id.IsRootDevice())
                return id;

            if (id.IsSubDevice())
            {
                return new RdmModelElementId(id.ControllerGuid, RdmModelElementTarget.RootDevice) {
                    ManufacturerId = id.ManufacturerId,
                    DeviceId = id.DeviceId,
                    PortId = id.PortId
                };
            }

            throw new ArgumentException("Input RDM ModelElementId must be a root device or subdevice!", "id");
        }

        #region IRdmTopologyElementId

        public static bool IsPort(this IRdmTopologyElementId elementId)
        {
            // A port id needs both the Port target and a PortId.
            return (elementId.PortId != null && elementId.TargetModelElement == RdmModelElementTarget.Port);
        }

        public static bool IsController(this IRdmTopologyElementId elementId)
        {
            // An empty Guid never counts as a controller, whatever the target.
            return (elementId.ControllerGuid != Guid.Empty && elementId.TargetModelElement == RdmModelElementTarget.Controller);
        }

        public static bool IsRootDevice(this IRdmTopologyElementId elementId)
        {
            return (elementId.DeviceId != null
                    && elementId.ManufacturerId != null
                    && elementId.TargetModelElement == RdmModelElementTarget.RootDevice);
        }

        public static bool IsSubDevice(this IRdmTopologyElementId elementId)
        {
            return (elementId.DeviceId != null
                    && elementId.ManufacturerId != null
                    && elementId.TargetModelElement == RdmModelElementTarget.SubDevice);
        }
        #endregion

        #endregion

        #region Class internal

        public static RdmModelElementId ToRootDeviceModelElementId(this RdmUniqueId id, Guid controllerGuid, byte portId)
        {
            return new RdmModelElementId(controllerGuid, RdmModelElementTarget.RootDevice) {
                PortId = portId,
                ManufacturerId = id.ManufacturerId,
                DeviceId = id.DeviceId
            };
        }

        public static RdmModelElementId ToModelElementId(this RdmUniqueId id,
                                                         Guid controllerGuid,
                                                         byte portId,
                                                         ushort subdeviceIndex)
        {
            // Index 0 means the root device: it gives the RootDevice target and a null
            // SubDeviceIndex, since the unsigned index cannot be below 0. For example, index 5
            // gives SubDevice with SubDeviceIndex 5.
            return new RdmModelElementId(controllerGuid,
                                         subdeviceIndex == 0 ? RdmModelElementTarget.RootDevice :
                                                               RdmModelElementTarget.SubDevice) {
                PortId = portId,
                ManufacturerId = id.ManufacturerId,
                DeviceId = id.DeviceId,
                SubDeviceIndex = subdeviceIndex <= 0 ? null : subdeviceIndex
            };
        }

        public static RdmModelElementId ToSubDeviceModelElementId(RdmUniqueId id,
                                                                  Guid controllerGuid,
                                                                  byte portId,
                                                                  ushort subdeviceIndex)
        {
            // Always targets SubDevice and stores the index as given, even 0. It is not an
            // extension method; the RdmPortDevice overload below calls it directly.
            return new RdmModelElementId(controllerGuid, RdmModelElementTarget.SubDevice) {
                PortId = portId,
                ManufacturerId = id.ManufacturerId,
                DeviceId = id.DeviceId,
                SubDeviceIndex = subdeviceIndex
            };
        }

        internal static RdmModelElementId ToPortModelElementId(this RdmPortDevice transport)
        {
            // Sets only the port id beyond the controller Guid, which comes from the transport's
            // controller device.
            return new RdmModelElementId(transport.RdmControllerDevice.Guid, RdmModelElementTarget.Port) {
                PortId = transport.PortId
            };
        }

        internal static RdmModelElementId ToModelElementId(this RdmIdentifier identifier, RdmPortDevice transport)
        {
            // The internal overloads take the controller Guid and port id from the transport and
            // forward to the public overloads with explicit values.
            return ToModelElementId(identifier,
                                    transport.RdmControllerDevice.Guid,
                                    transport.PortId);
        }

        internal static RdmModelElementId ToRootDeviceModelElementId(this RdmIdentifier identifier, RdmPortDevice transport)
        {
            return ToRootDeviceModelElementId(identifier,
                                              transport.RdmControllerDevice.Guid,
                                              transport.PortId);
        }

        internal static RdmModelElementId ToModelElementId(this RdmUniqueId id, RdmPortDevice transport, ushort subdeviceIndex)
        {
            return ToModelElementId(id,
                                    transport.RdmControllerDevice.Guid,
                                    transport.PortId,
                                    subdeviceIndex);
        }

        internal static RdmModelElementId GetModelIdFromMessage(this Structs.RdmMessage fr, RdmPortDevice transport)
        {
            var id = new RdmUniqueId(fr.Source);
            // The message holds the sub-device index in big-endian order, so a little-endian host
            // swaps its bytes. For example, bytes 00 02 read as 512 and become 2.
            var subdeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(fr.SubDeviceIndex) : fr.SubDeviceIndex;

            // The source uid first becomes a root-device id on this transport, and a nonzero
            // sub-device index then switches the target to SubDevice.
            var elementId = ToRootDeviceModelElementId(id, transport);

            if (subdeviceIndex != 0)
            {
                elementId.TargetModelElement = RdmModelElementTarget.SubDevice;
                elementId.SubDeviceIndex = subdeviceIndex;
            }

            return elementId;
        }

        internal static RdmModelElementId ToRootDeviceModelElementId(this RdmUniqueId id, RdmPortDevice transport)
        {
            return ToRootDeviceModelElementId(id,
                                              transport.RdmControllerDevice.Guid,
                                              transport.PortId);
        }

        internal static RdmModelElementId ToSubDeviceModelElementId(this RdmUniqueId id, RdmPortDevice transport, ushort subdeviceIndex)
        {
            return ToSubDeviceModelElementId(id,
                                             transport.RdmControllerDevice.Guid,
                                             transport.PortId,
                                             subdeviceIndex);
        }

        internal static RdmUniqueId? ToUniqueId(this RdmModelElementId id)
        {
            // Unlike the interface overload, this returns null for every target except RootDevice,
            // even for sub-device ids with both ids set. C# picks this overload over the interface
            // one for a variable of type RdmModelElementId.
            if (id.TargetModelElement == RdmModelElementTarget.RootDevice)
            {
                if (id.ManufacturerId != null && id.DeviceId != null)
                    return new RdmUniqueId(id.ManufacturerId.Value, id.DeviceId.Value);
            }

            return null;
        }
        #endregion

        #endregion
    }
}
