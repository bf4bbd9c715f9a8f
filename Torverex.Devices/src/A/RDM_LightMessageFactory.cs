/*
 * Factories that build OXA request messages on behalf of an OYA simulator. The abstract base
 * stores the simulator, derives a raw source unique id once from its device and manufacturer ids,
 * and defines one CreateMessage signature. Each subclass checks only the arguments it needs,
 * throws ArgumentNullException when they are missing or out of range, and ignores the rest.
 * Get-style and Set-style factories differ in the CFA values they pass. The data-carrying variants
 * copy the caller's payload and its length into the message, while the others send an empty
 * payload. The DeviceInfo and ParameterDescription factories fix the parameter id themselves.
 */
using System;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
    internal abstract class LightMessageFactory
    {
        #region Fields

        /// <summary>
        /// Subclasses read gg.get_H(), gg.PortId and gg.RdmControllerDevice on every CreateMessage
        /// call, so those values are taken when the message is built rather than at construction.
        /// </summary>
        protected readonly OYA gg;
        private readonly RdmRawUniqueId sourceId;
        #endregion

        #region Constructors

        /// <summary>
        /// The source id bytes are computed once here, so every message from this factory carries
        /// the same SourceId even if the simulator's UniqueId changes later. The buffers are 4
        /// bytes for the device id and 2 for the manufacturer id, and both are filled through
        /// MYA.H.
        /// </summary>
        protected LightMessageFactory(OYA simulator)
        {
            gg = simulator;
            byte[] destination = new byte[4];
            byte[] array = new byte[2];

            MYA.H(gg.UniqueId.DeviceId, destination, 4);
            MYA.H(gg.UniqueId.ManufacturerId, array, 2);

            sourceId = new RdmRawUniqueId
            {
                DeviceID = destination,
                ManufacturerID = array
            };
        }
        #endregion

        #region Abstract Members

        /// <summary>
        /// Implementations treat the optional parameters differently. Some require uidDest and
        /// parameterId, some require a payload of a given size, and some ignore parameterId
        /// entirely, so callers must supply whatever the chosen factory checks.
        /// </summary>
        public abstract OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0);
        #endregion

        #region Non-public Properties

        protected RdmRawUniqueId SourceId => sourceId;
        #endregion
    }
    internal sealed class GetMessageFactory : LightMessageFactory
    {
        #region Constructors
        public GetMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        /// <summary>
        /// Requires uidDest and parameterId; any parameterData passed in is ignored, and the
        /// message carries a zero length with an empty array.
        /// </summary>
        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            if (!uidDest.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9234), KAE.H(9187));
            }
            if (!parameterId.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9156), KAE.H(9187));
            }
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0,
                subDeviceNumber, CFA.K, (RdmParameterId)parameterId.Value, 0, new byte[0], gg.PortId,
                gg.PortId, new[]
                {
                    CFA.H,
                    CFA.F
                }, gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
    internal sealed class GetWithDataMessageFactory : LightMessageFactory
    {
        #region Constructors
        public GetWithDataMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            if (!uidDest.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9234), KAE.H(9187));
            }
            if (!parameterId.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9156), KAE.H(9187));
            }
            // The payload must be 1 to 231 bytes. For example, 231 bytes pass and the length is
            // cast to the byte 231, while an empty or 232-byte array is rejected. Out-of-range
            // lengths also raise ArgumentNullException, not ArgumentOutOfRangeException.
            if (parameterData == null || parameterData.Length < 1 || parameterData.Length > 231)
            {
                throw new ArgumentNullException(KAE.H(9241), KAE.H(9187));
            }
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0,
                subDeviceNumber, CFA.K, (RdmParameterId)parameterId.Value,
                (byte)parameterData.Length, parameterData, gg.PortId, gg.PortId,
                new[]
                {
                    CFA.H,
                    CFA.F
                }, gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
    internal sealed class SetMessageFactory : LightMessageFactory
    {
        #region Constructors
        public SetMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            if (!uidDest.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9234), KAE.H(9187));
            }
            if (!parameterId.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9156), KAE.H(9187));
            }
            if (parameterData == null || parameterData.Length < 1 || parameterData.Length > 231)
            {
                throw new ArgumentNullException(KAE.H(9241), KAE.H(9187));
            }
            // Same layout as GetWithDataMessageFactory except that CFA.U replaces CFA.K and CFA.T
            // replaces CFA.F.
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0,
                subDeviceNumber, CFA.U, (RdmParameterId)parameterId.Value,
                (byte)parameterData.Length, parameterData, gg.PortId, gg.PortId,
                new[]
                {
                    CFA.H,
                    CFA.T
                }, gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
    internal sealed class SetWithoutDataMessageFactory : LightMessageFactory
    {
        #region Constructors
        public SetWithoutDataMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            if (!uidDest.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9234), KAE.H(9187));
            }
            if (!parameterId.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9156), KAE.H(9187));
            }
            // Set counterpart of GetMessageFactory: it sends no payload and uses CFA.U and CFA.T
            // in place of CFA.K and CFA.F.
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0,
                subDeviceNumber, CFA.U, (RdmParameterId)parameterId.Value, 0, new byte[0],
                gg.PortId, gg.PortId, new[]
                {
                    CFA.H,
                    CFA.T
                }, gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
    internal sealed class DeviceInfoMessageFactory : LightMessageFactory
    {
        #region Constructors
        public DeviceInfoMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        /// <summary>
        /// Only uidDest is checked; parameterId and parameterData are ignored because the parameter
        /// id is fixed to DeviceInfo and the payload is always empty.
        /// </summary>
        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            if (!uidDest.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9256), KAE.H(9187));
            }
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0,
                subDeviceNumber, CFA.K, RdmParameterId.DeviceInfo, 0, new byte[0], gg.PortId,
                gg.PortId, new[]
                {
                   CFA.H,
                   CFA.F
                }, gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
    internal sealed class ParameterDescriptionMessageFactory : LightMessageFactory
    {
        #region Constructors
        public ParameterDescriptionMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            // One check covers both conditions, so a missing destination and any payload not
            // exactly 2 bytes throw the same exception. parameterId is ignored because the id is
            // fixed to ParameterDescription, and the length field is the literal 2 to match the
            // checked size.
            if (!uidDest.HasValue || parameterData == null || parameterData.Length != 2)
            {
                throw new ArgumentNullException(KAE.H(9256), KAE.H(9283));
            }
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0,
                subDeviceNumber, CFA.K, RdmParameterId.ParameterDescription, 2,
                parameterData, gg.PortId, gg.PortId,
                new[]
                {
                    CFA.H,
                    CFA.F
                }, gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
}
