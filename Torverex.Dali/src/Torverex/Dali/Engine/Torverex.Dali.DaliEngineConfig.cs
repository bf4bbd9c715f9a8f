/*
 * Two device configuration types built on DaliDeviceConfig. BallastInputDeviceData is a
 * DynamicDali config that declares typed button, PIR and light sensor properties in its
 * constructor. InputDeviceData is a DaliInput config whose instance numbers, types and ids are
 * held in a DaliInputInstanceManager. DaliDeviceConfigManager reads that manager when creating a
 * DaliInputDevice and when clearing instances. Each property is built against the inherited
 * Properties collection with an id from DaliDevicePropertyIds, and
 * DaliDeviceConfigManager.UpdateProperty later looks properties up in that collection by id.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Config for a DynamicDali device of the given device type. Its property fields are assigned
    /// once in the constructor and read by the rest of the engine.
    /// </summary>
    internal sealed class BallastInputDeviceData : DaliDeviceConfig
    {
        /// <summary>
        /// PropIsPlugAndPlay is the only property here placed in the Factory memory bank; all
        /// others use FirstOem.
        /// </summary>
        internal ByteProperty PropIsPlugAndPlay;
        internal ByteProperty PropBtnShortPress;
        internal ByteProperty PropBtnLongPress;
        internal ByteProperty PropBtnDoublePress;
        internal ByteProperty PropBtnSwitch;
        internal ByteProperty PropPirBlockTimeMin;
        internal ByteProperty PropPirBlockTimeMax;
        internal IntProperty PropLsLuxMin;
        internal IntProperty PropLsLuxMax;
        internal ByteProperty PropLsDelta;
        internal DoubleProperty PropLsSendTimeMin;
        internal ByteProperty PropLsSendTimeMax;
        internal ByteProperty PropLsHighResolution;

        public BallastInputDeviceData(byte shortAddress, Guid deviceId, DaliDeviceType deviceType) : 
            base(DaliProtocolType.DynamicDali, shortAddress, 255, deviceId, deviceType)
        {
            // button settings
            PropIsPlugAndPlay = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdIsPlugAndPlay, Property.DaliActions.QuerySingle,
                PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 1, 0, 255, Property.DaliMemoryBankId.Factory, 0, false, 255, null);

            PropBtnShortPress = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnShortPress,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 1, 0, 1, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            PropBtnLongPress = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnLongPress,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 1, 0, 1, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            PropBtnDoublePress = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnDoublePress,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 1, 0, 1, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            PropBtnSwitch = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdBtnSwitch,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 0, 1, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            // pir settings
            PropPirBlockTimeMin = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 0, 255, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            PropPirBlockTimeMax = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 0, 255, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            // light sensor settings
            PropLsLuxMin = new IntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMin,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 0, int.MaxValue, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            PropLsLuxMax = new IntProperty(Properties, DaliDevicePropertyIds.PropIdLsLuxMax,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 800, 1, int.MaxValue, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            PropLsDelta = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdLsDelta,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 3, 24, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            // The only floating-point property here. The casts make its last argument a floating
            // division, 1/100000 = 0.00001; without them, integer division would give 0.
            PropLsSendTimeMin = new DoubleProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 0, 15.75, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null, (double) 1 / (double) 100000);

            // The upper argument is written as 255-100, which evaluates to 155.
            PropLsSendTimeMax = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 0, 255-100, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            PropLsHighResolution = new ByteProperty(Properties, DaliDevicePropertyIds.PropIdLsHighResolution,
                Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None, PropertyBase.PropertyAccessType.None, 0, 0, 1, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

        }
    }

    /// <summary>
    /// Config for a DALI input device. The protocol type is fixed to DaliInput and the device type
    /// to InputDevice, whatever device the caller has in mind.
    /// </summary>
    internal sealed class InputDeviceData : DaliDeviceConfig
    {
        /// <summary>
        /// Owns the instance set of this input device. DaliDeviceConfigManager uses it for
        /// GetInstances, GetDeviceId, GetCount and SerializeIds, and it is disposed together with
        /// the config.
        /// </summary>
        internal readonly DaliInputInstanceManager ObjManager;
        private ObjectProperty propObjClearInstanceId;


        /// <summary>
        /// Instances are keyed by a byte instance number, each mapped to its instance type and
        /// device id.
        /// </summary>
        public InputDeviceData(byte shortAddress, Guid deviceId, Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances) :
            base(DaliProtocolType.DaliInput, shortAddress, 255, deviceId, DaliDeviceType.InputDevice)
        {
            PropObjClearInstanceId = new ObjectProperty(Properties,
                DaliDevicePropertyIds.PropIdInpClearInstanceIds, Property.DaliActions.QuerySingle, PropertyBase.PropertyAccessType.None,
                PropertyBase.PropertyAccessType.None, 0, 0, uint.MaxValue, Property.DaliMemoryBankId.FirstOem, 0, false, 255, null);

            // The manager receives this config before it is filled from instances, which happens
            // after the clear-instance property already exists.
            ObjManager = new DaliInputInstanceManager(this);
            ObjManager.Set(instances);

        }

        public ObjectProperty PropObjClearInstanceId
        {
            get
            {
                return propObjClearInstanceId;
            }

            protected set
            {
                propObjClearInstanceId = value;
            }
        }

        /// <summary>
        /// Replaces the manager's instance set through the same Set call the constructor uses.
        /// </summary>
        public void UpdateInstances(Dictionary<byte, Tuple<DaliInputInstanceType, Guid>> instances)
        {
            ObjManager.Set(instances);
        }

        /// <summary>
        /// Disposes the instance manager before the base config.
        /// </summary>
        public override void Dispose()
        {
            ObjManager.Dispose();

            base.Dispose();
        }
    }
}
