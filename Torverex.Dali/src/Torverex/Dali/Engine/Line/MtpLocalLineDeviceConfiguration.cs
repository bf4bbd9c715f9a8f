using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Configuration of an IEC 62386-103 input device of the line, with the type and id of each
    /// configured instance.
    /// </summary>
    internal sealed class MtpLocalLineDeviceConfiguration : LocalLineDeviceConfiguration
    {
        #region Constructors

        public MtpLocalLineDeviceConfiguration(byte shortAddress, Guid deviceId, DaliDeviceType? deviceType)
            : base(DaliProtocolType.DaliInput, shortAddress, 0xFF, deviceId, deviceType ?? DaliDeviceType.StdInput)
        {
            InputRegister = new InputInstanceRegister();
        }

        #endregion

        #region Properties

        public InputInstanceRegister InputRegister { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds or replaces the given configured instances (instance number: type and id).
        /// </summary>
        public void SetInputInstanceInfo(Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> inputInstances)
        {
            InputRegister.Set(inputInstances);
        }

        #endregion

        #region Nested types

        /// <summary>
        /// The configured instances of the input device.
        /// </summary>
        internal sealed class InputInstanceRegister
        {
            private readonly Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> _instances = new Dictionary<byte, Tuple<DaliInputInstanceType, Guid>>();
            private uint _removedInstances;

            public IReadOnlyDictionary<byte, Tuple<DaliInputInstanceType, Guid>> Instances => _instances;

            /// <summary>
            /// The show assigns each instance on its own (and the input device with none), so the
            /// given instances are merged into the configured ones; a null map removes them all.
            /// </summary>
            public void Set(Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances)
            {
                _removedInstances = 0;
                if (instances == null)
                {
                    foreach (var instanceNo in _instances.Keys.Where(n => n < 32))
                        _removedInstances |= 1u << instanceNo;

                    _instances.Clear();
                    return;
                }

                foreach (var pair in instances)
                {
                    _instances[pair.Key] = pair.Value;
                }
            }

            /// <summary>
            /// Bit mask of the instances (0..31) that the last <see cref="Set"/> removed, so that their
            /// ids are cleared on the device side.
            /// </summary>
            public uint GetClearMask()
            {
                return _removedInstances;
            }
        }

        #endregion
    }
}
