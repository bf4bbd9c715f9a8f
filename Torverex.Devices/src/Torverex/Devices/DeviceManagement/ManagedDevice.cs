using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.DeviceManagement
{
    /// <summary>
    /// This device is the base class for all managed devices.
    /// </summary>
    public class ManagedDevice : IManagedDeviceInternal
    {

        #region ** fields

        private readonly IDevicesManagerInternal deviceManager;
        private readonly ISynchronizationTarget synchronizationTarget;
        private ILiveDevice liveDevice;
        private bool isDeviceNotificationEnabled;
        [NotNull]
        private readonly Dictionary<string, IBusRole> busInterfaceConnectionCache = new Dictionary<string, IBusRole>();

        #endregion

        #region ** initialization

        /// <summary>
        /// Create a display device for use with topology editor.
        /// </summary>
        /// <param name="deviceManagerInternal">The device manager hosting this device. The display device will automatically register itself with the device manager.</param>
        /// <param name="systemDevice">The associated system device.</param>
        /// <param name="synchronizationTarget">A synchronization target to synchronize events with.</param>
        /// <exception cref="ArgumentNullException">The parameter <paramref name="deviceManagerInternal"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException">The parameter <paramref name="systemDevice"/> is <c>null</c>.</exception>
        internal ManagedDevice([NotNull] IDevicesManagerInternal deviceManagerInternal, [NotNull] ISystemDevice systemDevice, [NotNull] ISynchronizationTarget synchronizationTarget)
        {
            // Throws without a parameter name, so the exception does not say which argument was
            // null. synchronizationTarget is not checked even though it is marked NotNull.
            if (deviceManagerInternal == null)
                throw new ArgumentNullException();
            if (systemDevice == null)
                throw new ArgumentNullException();
            this.deviceManager = deviceManagerInternal;
            this.synchronizationTarget = synchronizationTarget;

            // The property setter is used here rather than the field, so SystemDeviceID is
            // derived, the display name is seeded and SystemDeviceChanged is raised. No handlers
            // can be attached yet, so the event reaches nobody.
            this.SystemDevice = systemDevice;
            this.DeviceType = systemDevice.Type;
            // LiveDevice is still null here, so this runs the setter's null path and raises no
            // LiveDeviceChanged event.
            this.LiveDevice = null;
        }

        /// <summary>
        /// Create a live device for use with topology editor.
        /// </summary>
        /// <param name="deviceManagerInternal">The device manager hosting this device. The device will automatically register itself with the device manager.</param>
        /// <param name="liveDevice">The live device to be registered on this device.</param>
        /// <param name="systemDeviceType">The system device type that relates to this device.</param>
        /// <param name="synchronizationTarget">A synchronization target to synchronize events with.</param>
        internal ManagedDevice([NotNull] IDevicesManagerInternal deviceManagerInternal, [NotNull] ILiveDevice liveDevice, [NotNull] ISystemDeviceType systemDeviceType, [NotNull] ISynchronizationTarget synchronizationTarget)
        {
            if (deviceManagerInternal == null)
                throw new ArgumentNullException();
            if (liveDevice == null)
                throw new ArgumentNullException();
            this.deviceManager = deviceManagerInternal;
            this.synchronizationTarget = synchronizationTarget;
            // A device created from live hardware starts out of the show; it only gets a system
            // device through AddToShow or PreconfigureTopology.
            this.SystemDevice = null;
            this.DeviceType = systemDeviceType;
            this.LiveDevice = liveDevice;
        }

        #endregion

        #region ** properties

        /// <summary>
        /// Reference to <see cref="SystemDevice"/> type for faster access.
        /// </summary>
        public ISystemDeviceType DeviceType { get; }

        /// <summary>
        /// Reference to associated system device or <c>null</c>.
        /// </summary>
        public ISystemDevice SystemDevice
        {
            get => this.systemDevice;
            set
            {
                // Assigning the same reference again is a no-op, so it raises no event and asks
                // for no firmware notification.
                if (this.systemDevice == value)
                {
                    return;
                }
                ISystemDevice old = this.systemDevice;
                this.systemDevice = value;
                // Guid.Empty stands for "no system device", so SystemDeviceID is never stale after
                // the device is unlinked.
                this.SystemDeviceID = this.systemDevice?.ID ?? Guid.Empty;

                // When a configured entry has no name yet, it adopts the hardware's name. This
                // only happens while the entry's name is null or empty.
                if (string.IsNullOrEmpty(DisplayName) && !string.IsNullOrEmpty(LiveName))
                {
                    DisplayName = LiveName;
                }
                if (value != null)
                {
                    // Firmware update notification is requested only once both sides are linked;
                    // the LiveDevice setter does the same when the order is reversed.
                    LiveDevice?.NotifyAboutFirmwareUpdates();
                }
                this.SystemDeviceChanged?.Invoke(this, new ValueChangedEventArgs<ISystemDevice>(old, this.systemDevice));
            }
        }

        private ISystemDevice systemDevice;

        public Guid SystemDeviceID { get; private set; } = Guid.Empty;

        /// <summary>
        /// Reference to live device for the system device if one is available (e.g. the host or controller if they are registered successfully) or <c>null</c>.
        /// </summary>
        public ILiveDevice LiveDevice
        {
            get => this.liveDevice;
            set
            {
                ILiveDevice old = this.liveDevice;
                // Handlers are detached from the previous live device before the new one is
                // stored, so an old device can no longer forward events. Its notifications are
                // also switched off.
                if (this.liveDevice != null)
                {
                    this.liveDevice.IsDeviceNotificationEnabled = false;

                    this.liveDevice.IsOnlineChanged -= LiveDeviceOnOnlineChanged;
                    this.liveDevice.IsAvailableChanged -= LiveDeviceOnIsAvailableChanged;
                    this.liveDevice.DeviceNameChanged -= LiveDeviceOnNameChanged;
                    this.liveDevice.DeviceNotificationOccurred -= LiveDeviceOnDeviceNotificationOccurred;
                }
                this.liveDevice = value;
                if (this.liveDevice != null)
                {
                    // The new device takes over the notification flag remembered on this object,
                    // which may have been set while no live device was attached.
                    this.liveDevice.IsDeviceNotificationEnabled = isDeviceNotificationEnabled;

                    this.liveDevice.IsOnlineChanged += LiveDeviceOnOnlineChanged;
                    this.liveDevice.IsAvailableChanged += LiveDeviceOnIsAvailableChanged;
                    this.liveDevice.DeviceNameChanged += LiveDeviceOnNameChanged;
                    this.liveDevice.DeviceNotificationOccurred += LiveDeviceOnDeviceNotificationOccurred;

                    if (this.SystemDevice != null)
                    {
                        this.liveDevice.NotifyAboutFirmwareUpdates();
                    }
                }
                // The change event is raised only when the reference actually changed. Handlers
                // are still detached and reattached for the same instance, so none end up doubled.
                if (old != this.liveDevice)
                {
                    this.OnLiveDeviceChanged(new ValueChangedEventArgs<ILiveDevice>(old, this.liveDevice));
                }
            }
        }

        public bool IsDeviceNotificationEnabled
        {
            get => this.isDeviceNotificationEnabled;
            // The value is stored even with no live device attached, so the next device assigned
            // through LiveDevice picks it up.
            set
            {
                this.isDeviceNotificationEnabled = value;

                if (this.liveDevice != null)
                {
                    this.liveDevice.IsDeviceNotificationEnabled = value;
                }
            }
        }

        /// <summary>
        /// Get or set the live name. The live name is the name of the real device.
        /// </summary>
        public string LiveName
        {
            // Without a live device this reads as empty and never returns null.
            get => this.liveDevice?.Name ?? string.Empty;

            set
            {
                // Writing happens only if the name really differs and the live configuration
                // allows writing the name property. Otherwise the value is silently dropped, so
                // LiveName may not read back what was set.
                if (string.CompareOrdinal(this.LiveName, value) != 0)
                {
                    if (this.liveDevice?.DeviceConfiguration != null && this.liveDevice.DeviceConfiguration.CanWrite(this.liveDevice.DeviceConfiguration.NameProperty))
                    {
                        this.liveDevice.DeviceConfiguration.SetPropertyValue(this.liveDevice.DeviceConfiguration.NameProperty, value);
                        // This starts the save but does not wait for it, so the hardware name can
                        // lag behind.
                        this.liveDevice.DeviceConfiguration.StartSaveConfiguration();
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the display name. The display name is the name used in the topology and scripts.
        /// Setting the display name issues a name change of the bound physical device.
        /// </summary>
        [NotNull]
        public string DisplayName
        {
            // The configured name wins over the hardware name. Empty is returned only when neither
            // exists.
            get => this.SystemDevice?.Name ?? this.liveDevice?.Name ?? string.Empty;
            set
            {
                // Without a system device the set is ignored, so a device that is live only cannot
                // be renamed this way.
                if (this.SystemDevice != null)
                {
                    var oldName = this.SystemDevice.Name;
                    var newName = value;
                    // The name component may rewrite the requested name to keep it unique within
                    // the model. For example, asking for "Dimmer" when that name is taken may give
                    // a suffixed variant, and the event then reports that result.
                    var uniqueName = this.SystemDevice.Model.FindUniqueNameComponent(this.SystemDevice.Type);
                    if (uniqueName != null)
                    {
                        newName = oldName == null ? uniqueName.SuggestName(value, false) : uniqueName.ChangeName(oldName, value);
                    }
                    if (!string.Equals(newName, oldName))
                    {
                        // The system name is written only when no live device exists or the live
                        // device wants its name mirrored. DisplayNameChanged is still raised
                        // either way.
                        if (this.LiveDevice?.DoUpdateSystemDeviceNameOnLiveDeviceNameChanged == true || this.LiveDevice == null)
                        {
                            this.SystemDevice.Name = newName;
                        }
                        this.DisplayNameChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldName, newName));
                    }
                    // The hardware is pushed to the final unique name. LiveNameChanged reports the
                    // value read back afterwards, which may still be the old name if the write was
                    // refused.
                    if (string.Compare(newName, this.LiveName, StringComparison.Ordinal) != 0)
                    {
                        var oldLiveName = this.LiveName;
                        this.LiveName = newName;
                        this.LiveNameChanged?.Invoke(this, new ValueChangedEventArgs<string>(oldLiveName, this.LiveName));
                    }
                }
            }
        }

        public bool IsOnline => this.liveDevice != null && this.liveDevice.IsOnline;

        public bool IsAvailable => this.liveDevice == null || this.liveDevice.IsAvailable;

        /// <summary>
        /// Being in the show means having a configured system device; a live device alone does not
        /// count.
        /// </summary>
        public bool IsShowElement => this.SystemDevice != null;

        /// <summary>
        /// Event which is triggered if the <see cref="LiveDevice"/> reference changes.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<ILiveDevice>> LiveDeviceChanged;

        public event EventHandler IsAvailableChanged;

        public event EventHandler IsOnlineChanged;

        public event EventHandler<ValueChangedEventArgs<string>> DisplayNameChanged;

        public event EventHandler<ValueChangedEventArgs<string>> LiveNameChanged;

        public event EventHandler DeviceNotificationOccurred;

        public event EventHandler<ValueChangedEventArgs<ISystemDevice>> SystemDeviceChanged;

        #endregion

        #region ** methods

        /// <summary>
        /// Does nothing if the device is already in the show. The manager is expected to assign
        /// SystemDevice during the call, since the result is checked straight after.
        /// </summary>
        public void AddToShow(Guid desiredSystemDeviceId)
        {
            if (this.SystemDevice == null)
            {
                deviceManager.ConnectToShow(this, desiredSystemDeviceId);

                if (this.SystemDevice != null)
                {
                    // sync bus connections
                    foreach (var busInterface in this.SystemDevice.BusInterfaces)
                    {
                        // Only empty interface connections are filled from the cache; connections
                        // that already exist are never overwritten.
                        if (busInterface.BusConnection == null && this.busInterfaceConnectionCache.TryGetValue(busInterface.Descriptor.Name, out var role))
                        {
                            busInterface.BusConnection = role;
                        }
                    }
                }
            }
        }

        public void RemoveFromShow()
        {
            if (SystemDevice != null)
            {
                foreach (var busInterface in this.SystemDevice.BusInterfaces)
                {
                    // The connections of all interfaces are recorded before the manager detaches the
                    // system device, because afterwards the interfaces can no longer be reached.
                    this.busInterfaceConnectionCache[busInterface.Descriptor.Name] = busInterface.BusConnection;
                }

                deviceManager.RemoveFromShow(this);
            }
        }

        public int CompareTo(IManagedDevice other)
        {
            // DisplayName never returns null, so in practice this always falls through to a
            // culture-invariant, case-insensitive name comparison.
            if (this.DisplayName == null)
                return 1;
            if (other.DisplayName == null)
                return -1;
            return String.Compare(this.DisplayName, other.DisplayName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Handles the DeviceNotificationOccurred event of the LiveDevice control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void LiveDeviceOnDeviceNotificationOccurred(object sender, EventArgs e)
        {
            this.DeviceNotificationOccurred?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the OnlineChanged event of the LiveDevice control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void LiveDeviceOnOnlineChanged(object sender, EventArgs e)
        {
            this.IsOnlineChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Handles the IsAvailableChanged event of the LiveDevice control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void LiveDeviceOnIsAvailableChanged(object sender, EventArgs e)
        {
            this.IsAvailableChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Handle the name changed event of the live device and raises the display name changed event or, if in design mode does it immediately.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void LiveDeviceOnNameChanged(object sender, [NotNull] ValueChangedEventArgs<string> e)
        {
            // When the current display name is the old hardware name, the display name is
            // updated on the synchronization target. Note that DisplayNameChanged can be raised
            // twice: once inside the DisplayName setter and again here.
            if (this.SystemDevice != null && string.Compare(this.DisplayName, e.OldValue, StringComparison.InvariantCulture) == 0)
            {
                // change events has to be raised on UI thread because of data binding
                this.synchronizationTarget.ExecuteSynchronized(() =>
                {
                    this.DisplayName = e.NewValue;
                    this.DisplayNameChanged?.Invoke(this, e);
                });
            }
            // LiveNameChanged is raised on the calling thread without synchronization, and before
            // the queued display name update may have run.
            this.LiveNameChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="LiveDeviceChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="ValueChangedEventArgs{ILiveDevice}"/> instance containing the event data.</param>
        private void OnLiveDeviceChanged(ValueChangedEventArgs<ILiveDevice> e)
        {
            this.LiveDeviceChanged?.Invoke(this, e);
        }

        #endregion
    }
}
