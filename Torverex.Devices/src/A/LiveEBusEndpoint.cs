/*
 * Represents one EBus endpoint as a live device. The constructor subscribes to its interface's
 * data events, and OnEBusDataReceived keeps only frames for this endpoint's timeslot, turning them
 * into key, jog and infrared events. Two 32-bit LED masks, one static and one animated, are kept
 * in fields and written to DeviceValue1 and DeviceValue3. Turning device notification on
 * overwrites both with all-ones, and turning it off writes the stored masks back. Every bus write
 * and received frame is logged only when EBus debugging is enabled in the configuration.
 */
using log4net;
using System;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Configuration.Types;

namespace A
{
    internal sealed class LiveEBusEndpoint : MJD<ulong>, ILiveEBusEndpoint
    {
        private readonly log4net.ILog log = LogManager.GetLogger(LFD.K(5051), LFD.K(60702));

        #region General

        /// <summary>
        /// The associated EBus interface.
        /// </summary>
        private readonly IEBusInterface eBusInterface;

        /// <summary>
        /// The Sympholight configuration.
        /// </summary>
        private readonly ISympholightConfigurationInternal sympholightConfiguration;

        /// <summary>
        /// The associated system device.
        /// </summary>
        private ISystemDevice systemDevice;

        /// <inheritdoc />
        public override bool IsOnline => true;

        /// <inheritdoc />
        public override bool IsAvailable => true;

        #endregion

        #region Device Notifications

        /// <summary>
        /// Indicates whether device notifications are enabled.
        /// </summary>
        private bool deviceNotificationEnabled;

        /// <summary>
        /// The LED state.
        /// </summary>
        private uint staticLedState, animatedLedState;

        /// <inheritdoc />
        public override bool IsDeviceNotificationEnabled
        {
            get => deviceNotificationEnabled;
            set
            {
                // Only a real change writes to the bus, so setting the same value again sends
                // nothing.
                if (value != deviceNotificationEnabled)
                {
                    deviceNotificationEnabled = value;
                    if (value)
                    {
                        // uint.MaxValue sets all 32 bits in both masks. The stored staticLedState
                        // and animatedLedState are left unchanged, so turning notification off can
                        // restore them.
                        eBusInterface.WriteEBusData(true,
                            new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.DeviceValue1,
                                uint.MaxValue),
                            new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.DeviceValue3,
                                uint.MaxValue));

                        if (sympholightConfiguration.IsEbusDebuggingEnabled)
                            log.Info(string.Format(LFD.K(60047), Name, Identifier, uint.MaxValue, uint.MaxValue));
                    }
                    else
                    {
                        // Writes back the masks last built by SetLedState, or zero if it was never
                        // called.
                        eBusInterface.WriteEBusData(true,
                            new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.DeviceValue1, staticLedState),
                            new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.DeviceValue3, animatedLedState));

                        if (sympholightConfiguration.IsEbusDebuggingEnabled)
                            log.Info(string.Format(LFD.K(60189), Name, Identifier, staticLedState, animatedLedState));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The configuration.
        /// </summary>
        private Torverex.Contracts.Internal.Devices.IDeviceConfiguration deviceConfiguration;
        public override Torverex.Contracts.Internal.Devices.IDeviceConfiguration DeviceConfiguration
        {
            get => this.deviceConfiguration;
            protected set => this.deviceConfiguration = value;
        }

        /// <summary>
        /// The device type.
        /// </summary>
        private readonly ISystemDeviceType systemDeviceType;

        /// <summary>
        /// The device info.
        /// </summary>
        private readonly IEBusDeviceInfo deviceInfo;

        #region Properties

        /// <summary>
        /// The associated system device type.
        /// </summary>
        public ISystemDeviceType SystemDeviceType
        {
            get => systemDeviceType;
        }

        /// <summary>
        /// The associated EBus device info.
        /// </summary>
        public IEBusDeviceInfo DeviceInfo
        {
            get => deviceInfo;
        }

        #endregion

        /// <summary>
        /// The base class is generic over ulong, which matches the ulong endpoint UID used as
        /// Identifier.
        /// </summary>
        public LiveEBusEndpoint(IDevicesManager manager, IEBusDeviceInfo eBusDeviceInfo, IEBusInterface eBusInterface, ISystemDeviceType systemDeviceType, ISympholightConfigurationInternal sympholightConfiguration)
            : base(manager, LiveDeviceType.EntertainmentAndSupport)
        {
            deviceInfo = eBusDeviceInfo;
            this.eBusInterface = eBusInterface;
            this.sympholightConfiguration = sympholightConfiguration;
            this.systemDeviceType = systemDeviceType;
            
            Identifier = eBusDeviceInfo.Uid;
            
            // The configuration starts from the default name property, and that name is then set
            // to the system device type's name.
            DeviceConfiguration = new EXY(this, Torverex.Base.Devices.DeviceConfiguration.GetDefaultNameProperty());
            DeviceConfiguration.SetPropertyValue((PropertyDescriptor<string>)DeviceConfiguration.NameProperty, SystemDeviceType.Name);

            // Every frame on the shared interface reaches OnEBusDataReceived, which filters by
            // this endpoint's timeslot.
            eBusInterface.EBusDataReceived += OnEBusDataReceived;
            MY(new[] { new KJD(this, EBusEndpointBusInterface.Type) });
        }

        #region Button, Slider & Infrared Events

        public event EventHandler<EBusEndpointEventArgs> KeyPressed;

        public event EventHandler<EBusEndpointEventArgs> KeyReleased;

        public event EventHandler<EBusEndpointEventArgs> JogModified;

        public event EventHandler<EBusEndpointEventArgs> InfraredReceived;

        #endregion

        #region ILiveEBusEndpoint

        /// <inheritdoc />
        public void SetLedState(EBusLedState[] states)
        {
            // Bit i of each mask mirrors states[i], and only the first 32 entries are used.
            // Example: states {Static, Static|Animated, none} gives a static mask of 0b011 and an
            // animated mask of 0b010. Bits at or beyond states.Length keep their earlier values.
            for (int i = 0, length = Math.Min(states.Length, 32); i < length; i++)
            {
                if ((states[i] & EBusLedState.Static) != 0) staticLedState |= (uint)(1 << i);
                else staticLedState &= (uint)~(1 << i);

                if ((states[i] & EBusLedState.Animated) != 0) animatedLedState |= (uint)(1 << i);
                else animatedLedState &= (uint)~(1 << i);
            }

            // Both masks go out in one call, so the static and animated patterns are updated
            // together.
            eBusInterface.WriteEBusData(false, new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.DeviceValue1, staticLedState),
                new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.DeviceValue3, animatedLedState));

            if (sympholightConfiguration.IsEbusDebuggingEnabled)
                log.Info(string.Format(LFD.K(60333), Name, Identifier, staticLedState, animatedLedState));
        }

        #endregion

        /// <inheritdoc />
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // The UID is written into the endpoint bus interface's attribute. If the device has no
            // such interface, the null-conditional skips the write.
            systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type)?.SetAttributeValue(
                EBusEndpointBusInterface.AttributeUid, DeviceInfo.Uid);

            this.systemDevice = systemDevice;
            
            // The change is passed with null as the old value and the system device's name as the
            // new one.
            MY(new Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string>(null, this.systemDevice.Name));
        }

        /// <inheritdoc />
        public override void RemoveSystemDevice()
        {
            // Only the reference is cleared; the UID attribute written in AssignSystemDevice stays
            // on the system device.
            systemDevice = null;
        }

        /// <summary>
        /// These two fields hold the last accepted infrared value and its time in microseconds, and
        /// are used to drop repeats.
        /// </summary>
        private uint lastInfraredData;
        private long lastInfraredTimestamp;
        
        /// <summary>
        /// Invoked when EBus data has been received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The data.</param>
        private void OnEBusDataReceived(object sender, EBusDataReceivedEventArgs args)
        {
            EventHandler<EBusEndpointEventArgs> handler = null;
            bool notify = false;
            IEBusPnvData data = args.Data;

            // Frames for other timeslots leave handler null and notify false, so they raise
            // nothing.
            if (args.Data.Timeslot == DeviceInfo.Timeslot)
            {
                switch (args.Data.NetworkVariable)
                {
                    // Only key presses and accepted infrared codes set notify; key releases and
                    // jog changes raise just their own event.
                    case EBusPnv.DeviceValue0:
                        notify = true;
                        handler = KeyPressed;
                        
                        if (sympholightConfiguration.IsEbusDebuggingEnabled)
                            log.Info(string.Format(LFD.K(60426), Name, Identifier, data.Data));
                        break;

                    case EBusPnv.DeviceValue2:
                        handler = KeyReleased;

                        if (sympholightConfiguration.IsEbusDebuggingEnabled)
                            log.Info(string.Format(LFD.K(60487), Name, Identifier, data.Data));
                        break;

                    case EBusPnv.DeviceValue4:
                        handler = JogModified;

                        if (sympholightConfiguration.IsEbusDebuggingEnabled)
                            log.Info(string.Format(LFD.K(60554), Name, Identifier, data.Data));
                        break;

                    case EBusPnv.DeviceValue5:
                    {
                        notify = true;
                        handler = InfraredReceived;
                        // Data2 is ANDed with 0x37, which clears bits 3, 6 and 7. Codes that
                        // differ only in those bits therefore compare as equal and carry the same
                        // value in the event.
                        data = new EBusPnvData(args.Data.Timeslot, args.Data.NetworkVariable, args.Data.Data1, (byte)(args.Data.Data2 & 0x37), args.Data.Data3, args.Data.Data4);

                        // A code equal to the last accepted one is dropped if it arrives within
                        // 500,000 microseconds of it. Only accepted codes refresh the timestamp.
                        // Example: if a code is accepted at 0 and repeats every 100,000 µs, the
                        // repeats up to 400,000 are dropped and the one at 500,000 is accepted.
                        if (data.Data == lastInfraredData && lastInfraredTimestamp > HighResolutionCounter.Microseconds - 500000)
                            return;

                        lastInfraredData = data.Data;
                        lastInfraredTimestamp = HighResolutionCounter.Microseconds;

                        if (sympholightConfiguration.IsEbusDebuggingEnabled)
                            log.Info(string.Format(LFD.K(60613), Name, Identifier, data.Data));
                        break;
                    }
                }
            }

            // MY is called here, before any subscriber sees the event.
            if (notify)
                MY();

            // Subscribers receive data.Data, which for infrared is the value built from the masked
            // Data2.
            handler?.Invoke(this, new EBusEndpointEventArgs(data.Data));
        }
    }
}
