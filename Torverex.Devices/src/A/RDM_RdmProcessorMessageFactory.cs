/*
 * Builds the discovery and supported-parameters requests that the simulator sends, as more
 * subclasses of LightMessageFactory. Each override checks only the arguments it needs, then passes
 * the base's cached SourceId, the simulator's gg.get_H() value, its PortId twice and its
 * controller device's get_E() result into a new OXA. The three discovery factories use CFA.E, fix
 * the sub-device at 0 and pass a one-entry CFA array. The supported-parameters query uses CFA.K
 * with CFA.H and CFA.F, like the query factories built on the same base.
 */
using System;
using Torverex.Devices.Rdm.Structs;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
    /// <summary>
    /// The sub-device is always 0. Only uidDest is used.
    /// </summary>
    internal sealed class DiscoveryMuteMessageFactory : LightMessageFactory
    {
        public DiscoveryMuteMessageFactory(OYA simulator) : base(simulator)
        {
        }
        /// <summary>
        /// These defaults are the same as the other overrides': default gives null for the nullable
        /// and array parameters and 0 for subDeviceNumber.
        /// </summary>
        public override OXA CreateMessage(RdmUniqueId? uidDest = default, byte[] parameterData = default, ushort? parameterId = default, ushort subDeviceNumber = default)
        {
            if (!uidDest.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9256), KAE.H(9187));
            }
            // new CFA[1] holds a single default(CFA) entry. The data length 0 matches the empty
            // array.
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0, 0,
                CFA.E, RdmParameterId.DiscoveryMute, 0, new byte[0], gg.PortId,
                gg.PortId, new CFA[1], gg.RdmControllerDevice.get_E());
        }
    }
    /// <summary>
    /// Query for the SupportedParameters id. Only uidDest is required, parameterId and
    /// parameterData are ignored, and subDeviceNumber is passed through.
    /// </summary>
    internal sealed class SupportedParametersMessageFactory : LightMessageFactory
    {
        #region Constructors
        public SupportedParametersMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            if (!uidDest.HasValue)
            {
                throw new ArgumentNullException(KAE.H(9256), KAE.H(9187));
            }
            // The parameter id is fixed, so the data length is 0 with an empty array, as in
            // DeviceInfoMessageFactory.
            return new OXA(1, new RdmRawUniqueId(uidDest.Value), SourceId, gg.get_H(), 0,
                subDeviceNumber, CFA.K, RdmParameterId.SupportedParameters, 0, new byte[0],
                gg.PortId, gg.PortId, new[]
                {
                   CFA.H,
                   CFA.F
                }, gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
    /// <summary>
    /// The data must be exactly 12 bytes: the lower and upper UID bounds, 6 bytes each. Any other
    /// input throws, and uidDest is ignored.
    /// </summary>
    internal sealed class DiscoveryUniqueBranchMessageFactory : LightMessageFactory
    {
        #region Constructors
        public DiscoveryUniqueBranchMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            // A null array, or one of 11 or 13 bytes, skips this block and reaches the throw
            // below. The wrong-length case also throws ArgumentNullException.
            if (parameterData != null && parameterData.Length == 12)
            {
                // The caller's array is used directly, not copied.
                byte[] array = parameterData;

                // A UID of all 0xFF bytes is the RDM broadcast address.
                RdmRawUniqueId rdmRawUniqueId = new RdmRawUniqueId
                {
                    DeviceID = new byte[]
                    {
                        byte.MaxValue,
                        byte.MaxValue,
                        byte.MaxValue,
                        byte.MaxValue
                    },
                    ManufacturerID = new byte[]
                    {
                        byte.MaxValue,
                        byte.MaxValue
                    }
                };
                // The length argument 12 is only correct because the check above admits exactly
                // 12-byte arrays. Changing that check without changing this value would make the
                // two disagree.
                return new OXA(1, rdmRawUniqueId, SourceId, gg.get_H(), 0, 0, CFA.E,
                    RdmParameterId.DiscoveryUniqueBranch, 12, array, gg.PortId, gg.PortId,
                    new CFA[1], gg.RdmControllerDevice.get_E());
            }
            throw new ArgumentNullException(KAE.H(9423), KAE.H(9448));
        }
        #endregion
    }
    /// <summary>
    /// Always sent to the broadcast UID. Every argument is ignored.
    /// </summary>
    internal sealed class DiscoveryUnmuteMessageFactory : LightMessageFactory
    {
        #region Constructors
        public DiscoveryUnmuteMessageFactory(OYA simulator) : base(simulator)
        {
        }
        #endregion

        #region Overrides of LightMessageFactory

        public override OXA CreateMessage(RdmUniqueId? uidDest = null, byte[] parameterData = null,
            ushort? parameterId = null, ushort subDeviceNumber = 0)
        {
            // The broadcast UID is built anew on each call. It is not cached like SourceId, so no
            // two messages share these arrays.
            RdmRawUniqueId rdmRawUniqueId = new RdmRawUniqueId
            {
                DeviceID = new byte[]
                {
                    byte.MaxValue,
                    byte.MaxValue,
                    byte.MaxValue,
                    byte.MaxValue
                },
                ManufacturerID = new byte[]
                {
                    byte.MaxValue,
                    byte.MaxValue
                }
            };
            // No validation happens before this, so the call cannot throw ArgumentNullException
            // the way the other overrides can.
            return new OXA(1, rdmRawUniqueId, SourceId, gg.get_H(), 0, 0, CFA.E,
                RdmParameterId.DiscoveryUnmute, 0, new byte[0], gg.PortId, gg.PortId,
                new CFA[1], gg.RdmControllerDevice.get_E());
        }
        #endregion
    }
}
