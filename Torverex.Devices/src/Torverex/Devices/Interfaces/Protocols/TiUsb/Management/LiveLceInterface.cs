/*
 * Represents one LCE unit, identified by its serial number, to the device manager. It holds the
 * unit's configuration, online state and handle, its assigned system device, and the digital input
 * interface that receives input values. The TiUsbManager driver supplies the communication
 * interface used for alerts, the logger, and the input state pushed into a newly set digital input
 * interface. In this class only SetOnline changes the online flag and the handle. The
 * AddBusInterface overloads grow the bus interface list by handing an extended copy to
 * AssignBusInterfaces.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using A;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Sympholight LCE representation for the device management system.
    /// </summary>
    public sealed class LiveLceInterface : LiveInterface<string>
    {
        /// <summary>
        /// Source of the communication interface, the logger and the current input state read by
        /// this class.
        /// </summary>
        private readonly TiUsbManager driver;
        /// <summary>
        /// Built once in the constructor and never replaced, because the DeviceConfiguration setter
        /// discards values.
        /// </summary>
        private readonly LceDeviceConfiguration configuration;

        /// <summary>
        /// Product type given at construction; a value of 1 also decided the configuration name.
        /// </summary>
        public readonly uint ProductType;
        private bool isOnline;
        private bool isNotificationEnabled;
        private TiUsbDigitalInputInterface digitalInputInterface;
        private ISystemDevice device;
        /// <summary>
        /// Handle received with the most recent SetOnline call.
        /// </summary>
        private ulong handle;

        internal LiveLceInterface(DevicesManager manager, TiUsbManager driver, string serialNo, uint productType, StringPropertyDescriptor propertyDescriptor, int posIndex)
            : base(manager, LiveDeviceType.Lce)
        {
            this.driver = driver;
            this.Identifier = serialNo;
            this.ProductType = productType;
            // Product type 1 selects one configuration name; any other value selects the other.
            this.configuration = new LceDeviceConfiguration(productType == 1U ? KAE.H(52679) : KAE.H(52658), serialNo, propertyDescriptor, posIndex);
        }

        public override bool IsOnline => this.isOnline;

        /// <summary>
        /// Reported as available whatever the online state is.
        /// </summary>
        public override bool IsAvailable => true;

        public override IDeviceConfiguration DeviceConfiguration
        {
            get => (IDeviceConfiguration)this.configuration;
            // Assignments are ignored, so the configuration built in the constructor stays in
            // place.
            protected set
            {
            }
        }

        public override bool IsDeviceNotificationEnabled
        {
            get => this.isNotificationEnabled;
            set
            {
                // Assigning the current value again returns here, so the alert is not repeated
                // while notification stays on.
                if (value == this.isNotificationEnabled)
                {
                    return;
                }
                this.isNotificationEnabled = value;
                if (!this.isNotificationEnabled)
                {
                    return;
                }
                // The alert is shown only when notification turns on, never when it turns off.
                this.DisplayAlert(KAE.H(52427), 5000);
            }
        }

        public ISystemDevice Device
        {
            get => this.device;
            private set => this.device = value;
        }

        public TiUsbDigitalInputInterface CurrentDigitalInputInterface
        {
            get => this.digitalInputInterface;
            internal set
            {
                this.digitalInputInterface = value;
                // Initial input values are pushed only when the driver already holds a non-zero
                // handle, so a new interface starts with the current state.
                if (this.driver == null || this.digitalInputInterface == null || this.driver.afx.H == 0UL)
                {
                    return;
                }
                // The values come from the same driver object whose H field was checked just
                // above.
                this.digitalInputInterface.SetDigitalInputValues(this.driver.afx.bub, (int)this.driver.afx.buc);
            }
        }

        internal ulong Handle
        {
            get => this.handle;
            private set => this.handle = value;
        }

        public void SetOnline(bool isOnline, ulong handle)
        {
            // Both values are overwritten on every call, so going offline also replaces the stored
            // handle.
            this.Handle = handle;
            this.isOnline = isOnline;
        }

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            this.Device = systemDevice;
            // Writes this unit's serial number to the device's sole TiUsb bus interface; if
            // FindSoleInterface returns null, nothing is written.
            systemDevice.FindSoleInterface(TiUsbBusInterface.Type)?.SetAttributeValue<string>(TiUsbBusInterface.AttributeSerialNo, this.Identifier);
        }

        /// <summary>
        /// Only clears the reference; the serial number written by AssignSystemDevice stays on the
        /// device.
        /// </summary>
        public override void RemoveSystemDevice() => this.Device = (ISystemDevice)null;

        public void DisplayAlert(string message, int timeout)
        {
            // A local copy is needed because DspShowAlert takes the message by ref.
            var text = message;
            if (text == null)
            {
                return;
            }
            try
            {
                // Failures are logged and never reach the caller; a missing ComInterface skips the
                // alert.
                this.driver.ComInterface?.DspShowAlert(ref text, (uint)timeout);
            }
            catch (Exception ex)
            {
                this.driver.Log.Error(KAE.H(52504), ex);
            }
        }

        /// <summary>
        /// The functional interface is only null-checked; only the bus interface is stored,
        /// appended to a copy of the current list.
        /// </summary>
        public void AddBusInterface(LiveBusInterface busInterface, TiUsbDigitalInputInterface functionalInterface)
        {
            if (functionalInterface == null)
            {
                throw new ArgumentNullException(KAE.H(52619));
            }

            // Builds a new list from the current BusInterfaces plus the new entry and passes it to
            // AssignBusInterfaces instead of changing the existing collection.
            this.AssignBusInterfaces(new List<LiveBusInterface>(this.BusInterfaces) { busInterface });
        }

        /// <summary>
        /// Works like the digital input overload, but for an output interface.
        /// </summary>
        public void AddBusInterface(LiveBusInterface busInterface, TiUsbDigitalOutputInterface functionalInterface)
        {
            if (functionalInterface == null)
            {
                throw new ArgumentNullException(KAE.H(52619));
            }

            this.AssignBusInterfaces(new List<LiveBusInterface>(this.BusInterfaces) { busInterface });
        }

        /// <summary>
        /// Internal overload for PMA, with the same null check and list copy.
        /// </summary>
        internal void AddBusInterface(LiveBusInterface busInterface, PMA functionalInterface)
        {
            if (functionalInterface == null)
            {
                throw new ArgumentNullException(KAE.H(52619));
            }

            this.AssignBusInterfaces(new List<LiveBusInterface>(this.BusInterfaces) { busInterface });
        }
    }
}
