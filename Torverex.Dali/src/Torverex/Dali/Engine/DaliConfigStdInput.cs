/*
 * Describes a configured DALI standard input, fixed to the DaliInput protocol, instance number 255
 * and the InpStdInput device type. It holds a set of input instances, keyed by instance number,
 * and a property carrying the ids of cleared instances. Instances are loaded when the object is
 * built and can be replaced later.
 */
using System;
using System.Collections.Generic;

using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Dali.Engine.Instances;


namespace Torverex.Dali.Engine {
    internal class DaliConfigStdInput : DaliConfigDevice {
        internal readonly InpConfigInstances Instances;

        public DaliUIntProperty PropObjClearInstanceId { get; protected set; }

        public DaliConfigStdInput(byte shortAddress, Guid deviceId, Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances) : base(DaliProtocolType.DaliInput, shortAddress, 255, deviceId, DaliDeviceType.InpStdInput) {
            // Created before Instances, which receives this config.
            PropObjClearInstanceId = new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdInpClearInstanceIds, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, uint.MaxValue, DaliBaseProperty.UpdatePriority.None);
            Instances = new InpConfigInstances(this);
            Instances.UpdateInstances(instances);
        }

        /// <summary>
        /// Replaces the instances from the given map keyed by instance number.
        /// </summary>
        public void UpdateInstances(Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances) {
            Instances.UpdateInstances(instances);
        }

        /// <summary>
        /// Instances are disposed before the base class releases its properties.
        /// </summary>
        public override void Dispose() {
            Instances.Dispose();
            base.Dispose();
        }
    }
}
