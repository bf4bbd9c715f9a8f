namespace Torverex.Devices.ENet.Management
{
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.ENet.Protocol;

    /// <summary>
    ///     Device configuration of a SYMPL ENet DMX-512 Pro Device
    /// </summary>
    public sealed class ENet2DeviceConfigurationSymplPro : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        ///     Creates a new instance of the ENet2DeviceConfigurationSymplPro class
        /// </summary>
        /// <param name="deviceInfo">Device Information about the corresponding device</param>
        /// <param name="nameProperty">Name property descriptor</param>
        public ENet2DeviceConfigurationSymplPro(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty) : base(deviceInfo, nameProperty)
        {
            // The nine writable settings registered first are the ones marked clean after saving;
            // the two sensor readings come last and are never marked clean.
            this.RegisterProperty<int>(MinFrameDistanceProperty);
            this.RegisterProperty<int>(BreakLengthProperty);
            this.RegisterProperty<int>(MabLengthProperty);
            this.RegisterProperty<int>(RdmBreakLengthProperty);
            this.RegisterProperty<int>(RdmMabLengthProperty);
            this.RegisterProperty<int>(RdmPacketSpaceProperty);
            this.RegisterProperty<int>(RdmDiscTimeoutProperty);
            this.RegisterProperty<SymplDmxStartupBehaviour>(StartupBehaviorProperty);
            this.RegisterProperty<SymplDmxOfflineBehaviour>(OfflineBehaviorProperty);
            // The sensor readings are read-only and have a null default, so a value has to be set
            // here before any reading arrives.
            this.RegisterProperty<ENetECubeSensorValue>(HumidityChassisProperty);
            this.RegisterProperty<ENetECubeSensorValue>(TemperatureChassisProperty);

            // Initialize with default humidity/temperature sensor
            this.SetPropertyValueInternal(HumidityChassisProperty, new ENetECubeSensorValue(ECubeSensorType.Humidity, ECubeSensorUnit.Percent));
            // Each sensor starts with its type and unit set, so both readings carry a kind and
            // unit even before the device sends data.
            this.SetPropertyValueInternal(TemperatureChassisProperty, new ENetECubeSensorValue(ECubeSensorType.Temperature, ECubeSensorUnit.Celcius));
        }

        /// <summary>
        ///     Gets the minimum amount of time in microseconds between two frames. A value of zero means there is no minimum time
        /// </summary>
        public static readonly PropertyDescriptor<int> MinFrameDistanceProperty = new PropertyDescriptor<int>(StringTable.Get(79762), PropertyAccess.ReadWrite, true, StringTable.Get(79795), 0);


        /// <summary>
        ///     Gets the duration of the break packet in micro seconds, the default value is 100
        /// </summary>
        public static readonly PropertyDescriptor<int> BreakLengthProperty = new PropertyDescriptor<int>(StringTable.Get(79850), PropertyAccess.ReadWrite, true, StringTable.Get(48967), 100);

        /// <summary>
        ///     Gets the duration of the mark-after-break packet in micro seconds, the default value is 17
        /// </summary>
        public static readonly PropertyDescriptor<int> MabLengthProperty = new PropertyDescriptor<int>(StringTable.Get(79873), PropertyAccess.ReadWrite, true, StringTable.Get(49010), 17);

        /// <summary>
        ///     Gets the SYMPL PRO SPECIAL RDM break length value
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmBreakLengthProperty = new PropertyDescriptor<int>(StringTable.Get(81479), PropertyAccess.ReadWrite, true, StringTable.Get(49049), 180);

        /// <summary>
        ///     Gets the SYMPL PRO SPECIAL RDM mark-after-breaklength value
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmMabLengthProperty = new PropertyDescriptor<int>(StringTable.Get(81508), PropertyAccess.ReadWrite, true, StringTable.Get(49092), 17);

        /// <summary>
        ///     Gets the SYMPL PRO SPECIAL RDM outgoing packet spacing value
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmPacketSpaceProperty = new PropertyDescriptor<int>(StringTable.Get(81533), PropertyAccess.ReadWrite, true, StringTable.Get(49267), 176);

        /// <summary>
        ///     Gets the SYMPL PRO SPECIAL RDM discovery inter-frame timeout in micro seconds, the default value is 2800
        /// </summary>
        public static readonly PropertyDescriptor<int> RdmDiscTimeoutProperty = new PropertyDescriptor<int>(StringTable.Get(81562), PropertyAccess.ReadWrite, true, StringTable.Get(49310), 2800);

        /// <summary>
        ///     Gets the SYMPL-specific DMX startup behavior, which is used to configure the startup behavior of the SYMPL DMX512 outputs
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehaviorProperty = new PropertyDescriptor<SymplDmxStartupBehaviour>(StringTable.Get(79892), PropertyAccess.ReadWrite, true, StringTable.Get(49131), SymplDmxStartupBehaviour.HighImpedance);

        /// <summary>
        ///     Gets the SYMPL-specific DMX offline behavior, which is used to configure the offline behavior of the SYMPL DMX512 outputs
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehaviorProperty = new PropertyDescriptor<SymplDmxOfflineBehaviour>(StringTable.Get(79923), PropertyAccess.ReadWrite, true, StringTable.Get(49164), SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        ///     Gets the humidity sensor on the ECUBE chassis
        /// </summary>
        public static readonly PropertyDescriptor<ENetECubeSensorValue> HumidityChassisProperty = new PropertyDescriptor<ENetECubeSensorValue>(StringTable.Get(79954), PropertyAccess.Read, false, StringTable.Get(79971), null);

        /// <summary>
        ///     Gets the temperature sensor on the ECUBE chassis
        /// </summary>
        public static readonly PropertyDescriptor<ENetECubeSensorValue> TemperatureChassisProperty = new PropertyDescriptor<ENetECubeSensorValue>(StringTable.Get(80032), PropertyAccess.Read, false, StringTable.Get(80075), null);

        /// <summary>
        ///     Saves the part of the configuration which is handled directly by the device configuration manager
        /// </summary>
        protected override void OnAfterSaveConfiguration()
        {
            // The base class is marked clean first, then the nine writable settings registered in
            // the constructor.
            base.OnAfterSaveConfiguration();
            // The sensor readings are left out, since they are read-only and come from the device
            // rather than from a save.
            this.SetPropertyDirtyFlag(MinFrameDistanceProperty, isDirty: false);
            this.SetPropertyDirtyFlag(BreakLengthProperty, isDirty: false);
            this.SetPropertyDirtyFlag(MabLengthProperty, isDirty: false);
            this.SetPropertyDirtyFlag(RdmBreakLengthProperty, isDirty: false);
            this.SetPropertyDirtyFlag(RdmMabLengthProperty, isDirty: false);
            this.SetPropertyDirtyFlag(RdmPacketSpaceProperty, isDirty: false);
            this.SetPropertyDirtyFlag(RdmDiscTimeoutProperty, isDirty: false);
            this.SetPropertyDirtyFlag(StartupBehaviorProperty, isDirty: false);
            this.SetPropertyDirtyFlag(OfflineBehaviorProperty, isDirty: false);
        }

        /// <summary>
        ///     Called when sensor data have arrived from the ECube device
        /// </summary>
        /// <param name="value">The sensor data from the Ecube device</param>
        internal void OnSensorData(ENetECubeSensorData value)
        {
            // Only humidity and temperature readings are kept; data of any other sensor type is
            // ignored without an error.
            if (value.SensorType == ECubeSensorType.Humidity)
            {
                // A new sensor value is built from the incoming data each time rather than
                // changing the stored one.
                this.SetPropertyValueInternal(HumidityChassisProperty, new ENetECubeSensorValue(value));
            }
            else if (value.SensorType == ECubeSensorType.Temperature)
            {
                this.SetPropertyValueInternal(TemperatureChassisProperty, new ENetECubeSensorValue(value));
            }
        }
    }
}
