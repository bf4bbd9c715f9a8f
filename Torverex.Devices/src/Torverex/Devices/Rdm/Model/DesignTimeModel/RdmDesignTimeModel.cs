/*
 * Keeps the design-time set of RDM devices, keyed by an identifier built from manufacturer id,
 * device id and sub-device index, and counts how many times each has been added so that it
 * disappears only after the same number of removals. Every change to the set runs under one lock
 * object. Adding a new key or dropping the last reference sets IsDirty, which stamps LastChange in
 * microseconds, pushes the shared EditableModelCommon.LastChange forward and raises IsDirtyChanged
 * when the clean/dirty state flips. Clear and SetDesignTimeDevices rebuild the set and leave the
 * model clean unless devices are then added. The constructor also fills a PID lookup table with
 * fixed definitions of well-known RDM parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Scripting.Compatibility;

namespace Torverex.Devices.Rdm.Model.DesignTimeModel
{
    #region RdmDesignTimeModel Class

    /// <summary> 
    /// The design-time RDM model.
    /// </summary>
    public class RdmDesignTimeModel : IEditableModel
    {
        #region Fields

        /// <summary>
        /// Guards the devices dictionary and the dirty state, and the Devices snapshot also takes
        /// it. C# lock is re-entrant, so SetDesignTimeDevices can call Clear and
        /// AddDesignTimeDevice, and those can set IsDirty, all while the lock is already held.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Maps each identifier to the first device object added under it, plus the count of adds
        /// not yet matched by removes. An entry exists only while its count is at least 1, because
        /// RemoveDesignTimeDevice deletes it as soon as the count reaches 0.
        /// </summary>
        private readonly Dictionary<RdmIdentifier, ReferenceCountedDesignTimeDevice<RdmDesignTimeDevice>> devices =
            new Dictionary<RdmIdentifier, ReferenceCountedDesignTimeDevice<RdmDesignTimeDevice>>();

        /// <summary>
        /// Written only inside lockObject, but read without it by the IsDirty getter.
        /// </summary>
        private bool isDirty;
        /// <summary>
        /// Microsecond timestamp of the most recent IsDirty = true, or whatever a loader assigned
        /// directly. Setting IsDirty to false leaves it unchanged.
        /// </summary>
        private long lastChange;
        private readonly RdmPidLookupTable lookupTable;
        private RdmModelManager modelManager;
        private bool modifiedDuringLoad;

        /// <summary> 
        /// This is the IsDirtyChanged event handler.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        #endregion

        #region Construction / Initialisation

        /// <summary>
        /// Constructs a new instance of the model.
        /// </summary>
        public RdmDesignTimeModel()
        {
            // The table is created and filled inside the constructor, so its well-known entries
            // are all in place once construction finishes.
            lookupTable = new RdmPidLookupTable();
            PopulateLookupTable();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The look-up table of known RDM parameters.
        /// </summary>
        public RdmPidLookupTable LookupTable
        {
            get { return lookupTable; }
        }

        /// <summary> 
        /// The model manager.
        /// </summary>
        public RdmModelManager ModelManager
        {
            get { return modelManager; }
            set { modelManager = value; }
        }

        /// <summary> 
        /// A read-only collection of all the RDM devices in the RdmDesignTimeModel.
        /// </summary>
        public ReadOnlyCollection<RdmDesignTimeDevice> Devices
        {
            get
            {
                lock (lockObject)
                {
                    // Builds a fresh list under the lock, so the returned collection is a snapshot
                    // that later adds, removes or a Clear do not alter. A device added twice
                    // appears once, since the dictionary holds one entry per identifier. The order
                    // follows dictionary enumeration and is not guaranteed to match the order of
                    // adds.
                    var devicesList = new List<RdmDesignTimeDevice>(devices.Values.Count);
                    devicesList.AddRange(devices.Values.Select(x => x.DesignTimeDevice));
                    return new ReadOnlyCollection<RdmDesignTimeDevice>(devicesList);
                }
            }
        }

        /// <summary> 
        /// Whether there are unsaved changes.
        /// </summary>
        public bool IsDirty
        {
            // Unlocked read, so a caller on another thread may see the value from just before a
            // concurrent change.
            get { return isDirty; }
            set
            {
                lock (lockObject)
                {
                    if (value)
                    {
                        // Every true assignment refreshes the timestamp, even when the model was
                        // already dirty, so LastChange tracks the latest edit rather than the
                        // first.
                        LastChange = HighResolutionCounter.ClockMicroseconds;
                    }

                    // The event fires only on a real transition: false to true raises it, true to
                    // true just updates LastChange, and true to false raises it again. Handlers
                    // run on the calling thread while lockObject is still held.
                    if (isDirty != value)
                    {
                        isDirty = value;
                        OnIsDirtyChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Time (in microseconds) of last change. Should only be set during loading.
        /// </summary>
        public long LastChange
        {
            get { return lastChange; }
            set
            {
                // Assigning LastChange directly bypasses IsDirty and raises no event.
                lastChange = value;
                // The shared value only moves upward. If EditableModelCommon.LastChange is 500 and
                // this model is given 300, lastChange becomes 300 but the shared value stays 500;
                // given 800 instead, both become 800.
                EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
            }
        }

        /// <summary>
        /// Whether the model was changed during the load.
        /// </summary>
        public bool ModifiedDuringLoad
        {
            // A plain flag with no lock and no link to IsDirty; nothing in this class sets it, so
            // its value comes entirely from callers.
            get { return modifiedDuringLoad; }
            set { modifiedDuringLoad = value; }
        }

        #endregion

        #region Public Methods

        /// <summary> 
        /// Resets the model.
        /// </summary> 
        public void Reset()
        {
            // Reset does nothing beyond Clear.
            Clear();
        }

        /// <summary>
        /// Removes all devices from the RDM model.
        /// </summary>
        public void Clear()
        {
            lock (lockObject)
            {
                // Drops entries whatever their reference counts are, so a device added three times
                // is gone at once, and later RemoveDesignTimeDevice calls for it do nothing.
                devices.Clear();
                // Clearing counts as a return to a clean state rather than as an edit. The dirty
                // flag is reset, LastChange keeps its previous value, and IsDirtyChanged fires
                // only if the model had been dirty.
                IsDirty = false;
            }
        }

        /// <summary> 
        /// Returns a reference to an RdmDesignTimeDevice with the matching manufacturer and device ids. Returns null if not found.
        /// </summary> 
        public RdmDesignTimeDevice GetDesignTimeDevice(RdmIdentifier identifier)
        {
            lock (lockObject)
            {
                // Found or not, no reference count changes and the dirty state is untouched.
                if (devices.TryGetValue(identifier, out ReferenceCountedDesignTimeDevice<RdmDesignTimeDevice> device))
                {
                    return device.DesignTimeDevice;
                }
            }

            // Reached when the identifier has no entry, including after its last removal or after
            // a Clear.
            return null;
        }

        /// <summary> 
        /// A convenience method for adding an RdmDesignTimeDevice without consideration of multiple subdevices.
        /// Thus, any RdmDesignTimeDevice added via this method will be its own proxy.
        /// </summary> 
        public void AddDesignTimeDevice(RdmDesignTimeDevice designTimeDevice)
        {
            lock (lockObject)
            {
                // A null device is skipped without error, which also lets SetDesignTimeDevices
                // pass lists that contain null entries.
                if (designTimeDevice != null)
                {
                    //We need to reference count the number of root devices, thus if we receive two added messages
                    //we need to send two removes before the device is truly removed.   
                    var identifier = new RdmIdentifier(designTimeDevice.ManufacturerId, designTimeDevice.DeviceId,
                        designTimeDevice.SubDeviceIndex);
                    // The key comes from manufacturer id, device id and sub-device index together,
                    // so those three values decide whether this call adds a new device or another
                    // reference to an existing one.
                    if (!devices.ContainsKey(identifier))
                    {
                        // A new device starts with a count of 1 and marks the model dirty.
                        devices.Add(identifier, new ReferenceCountedDesignTimeDevice<RdmDesignTimeDevice>(designTimeDevice, 1));
                        IsDirty = true;
                    }
                    else
                    {
                        //Increment the reference count.
                        ReferenceCountedDesignTimeDevice<RdmDesignTimeDevice> referenceCountedDevice = devices[identifier];
                        // A repeat add only raises the count. The stored device object is kept,
                        // the instance just passed in is not stored, and the model is not marked
                        // dirty. The increment reads and writes ReferenceCount in two separate
                        // locked steps, so it relies on lockObject being held to stay atomic.
                        referenceCountedDevice.ReferenceCount++;
                    }
                }
            }
        }

        /// <summary> 
        /// Replaces the list of RDM design-time devices with a new list.
        /// </summary>
        public void SetDesignTimeDevices(IList<RdmDesignTimeDevice> designTimeDevices)
        {
            lock (lockObject)
            {
                // Clear leaves the model clean, so the result is dirty only if at least one
                // non-null device is then added; an empty list gives a clean, empty model. The
                // list itself must be non-null, since its Count is read.
                Clear();
                for (int i = 0; i < designTimeDevices.Count; i++)
                {
                    // Going through AddDesignTimeDevice keeps the counting rules. For example, the
                    // same device listed twice yields one entry with count 2, which needs two
                    // removes to drop. Holding the lock across the whole loop means other threads
                    // never see the half-built set.
                    AddDesignTimeDevice(designTimeDevices[i]);
                }
            }
        }

        /// <summary> 
        /// A convenience method for removing an RdmDesignTimeDevice without consideration of multiple subdevices.
        /// Thus, any device removed with this method will be its own proxy.
        /// <param name="identifier">The RDM identifier that needs to be removed.</param>
        /// </summary> 
        public void RemoveDesignTimeDevice(RdmIdentifier identifier)
        {
            lock (lockObject)
            {
                // An unknown identifier is a no-op: no exception and no change to the dirty state.
                if (devices.TryGetValue(identifier, out ReferenceCountedDesignTimeDevice<RdmDesignTimeDevice> device))
                {
                    //Decrement the reference count.
                    var deviceFromRemove = device;
                    // Decrements first, then compares. With a count of 2, the first remove leaves
                    // 1 and keeps the device without marking the model dirty; the second reaches
                    // 0, deletes the entry and sets IsDirty. The unsigned count cannot wrap below
                    // zero here, because entries are deleted as soon as they reach 0.
                    if (--deviceFromRemove.ReferenceCount == 0)
                    {
                        //Now we can actually remove the device.
                        devices.Remove(identifier);
                        IsDirty = true;
                    }
                }
            }
        }

        #endregion

        #region Non-public method

        /// <summary>
        /// This method is called to invoke the IsDirtyChanged event handler.
        /// </summary>
        protected virtual void OnIsDirtyChanged()
        {
            // The null-conditional call reads the delegate once, so a handler unsubscribing on
            // another thread between the check and the call cannot cause a NullReferenceException.
            IsDirtyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called once, from the constructor. Each AddEntry pairs a well-known parameter id with a
        /// definition built from a data type, a flag, three literal values, an accessibility class,
        /// a priority and a final flag. The arguments are positional, so moving a value to another
        /// position changes its meaning without a compile error.
        /// </summary>
        private void PopulateLookupTable()
        {
            // Add all the well known parameters to the PID Lookup Table.
            LookupTable.AddEntry(RdmParameterId.ProxiedDevices,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.ProxiedDeviceCount,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.CommsStatus, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedWord,
                false, null, null, null, RdmAccessibilityClass.GetSet, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.QueuedMesssage,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.StatusMessages, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined,
                false, null, null, null, RdmAccessibilityClass.Get, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.StatusIdDescription, new RdmWellKnownParameterDefinition(RdmDataType.Ascii,
                false, null, null, string.Empty, RdmAccessibilityClass.Get, RdmParameterPriority.Once, true));
            // ClearStatusId, RecordSensors, ResetDevice and CapturePreset are the entries
            // registered with RdmAccessibilityClass.Set alone; all the others use Get or GetSet.
            LookupTable.AddEntry(RdmParameterId.ClearStatusId, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined,
                false, null, null, null, RdmAccessibilityClass.Set, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.SubDeviceStatusReportThreshold,
                new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte, false, null, null,
                    RdmStatusMessageType.None, RdmAccessibilityClass.GetSet, RdmParameterPriority.Once, false));
            LookupTable.AddEntry(RdmParameterId.SupportedParameters,
                new RdmWellKnownParameterDefinition(RdmDataType.UnsignedWord, true, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Never, true));
            LookupTable.AddEntry(RdmParameterId.ParameterDescription,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, true, null, null, null, RdmAccessibilityClass.Get,
                    RdmParameterPriority.Never, true));
            LookupTable.AddEntry(RdmParameterId.DeviceInfo, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, true,
                null, null, null, RdmAccessibilityClass.Get, RdmParameterPriority.Never, true));
            LookupTable.AddEntry(RdmParameterId.ProductDetailIdList,
                new RdmWellKnownParameterDefinition(RdmDataType.UnsignedWord, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.DeviceModelDescription,
                new RdmWellKnownParameterDefinition(RdmDataType.Ascii, false, null, null, string.Empty,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Once, true));
            LookupTable.AddEntry(RdmParameterId.ManufacturerLabel, new RdmWellKnownParameterDefinition(RdmDataType.Ascii,
                false, null, null, string.Empty, RdmAccessibilityClass.Get, RdmParameterPriority.Once, true));
            LookupTable.AddEntry(RdmParameterId.DeviceLabel, new RdmWellKnownParameterDefinition(RdmDataType.Ascii, false,
                null, null, string.Empty, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, true));
            LookupTable.AddEntry(RdmParameterId.FactoryDefaults,
                new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte, false, null, null, 1,
                    RdmAccessibilityClass.GetSet, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.LanguageCapabilities,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Once, true));
            LookupTable.AddEntry(RdmParameterId.Language, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false,
                null, null, null, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.SoftwareVersionLabel,
                new RdmWellKnownParameterDefinition(RdmDataType.Ascii, true, null, null, string.Empty,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Never, true));
            // These three positions accept values of unrelated types across entries (strings,
            // enums, ints and null), so each value is boxed with its literal's own type. Here 0U
            // and (uint) 0 box as uint, whereas a bare 0 elsewhere boxes as int, and unboxing to a
            // different numeric type at run time throws InvalidCastException.
            LookupTable.AddEntry(RdmParameterId.BootSoftwareVersionId,
                new RdmWellKnownParameterDefinition(RdmDataType.UnsignedDword, false, 0U, uint.MaxValue, (uint) 0,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Once, false));
            LookupTable.AddEntry(RdmParameterId.BootSoftwareVersionLabel,
                new RdmWellKnownParameterDefinition(RdmDataType.Ascii, false, null, null, string.Empty,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Once, false));
            LookupTable.AddEntry(RdmParameterId.DmxPersonality,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.DmxPersonalityDescription,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Once, true));
            // The ushort casts make all three values box as ushort, so code that reads this
            // definition sees ushort rather than int.
            LookupTable.AddEntry(RdmParameterId.DmxStartAddress,
                new RdmWellKnownParameterDefinition(RdmDataType.UnsignedWord, true, (ushort) 1, (ushort) 4096, (ushort) 1,
                    RdmAccessibilityClass.GetSet, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.SlotInfo, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false,
                null, null, null, RdmAccessibilityClass.Get, RdmParameterPriority.Never, false));
            LookupTable.AddEntry(RdmParameterId.SlotDescription,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Never, false));
            LookupTable.AddEntry(RdmParameterId.DefaultSlotValue,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Never, false));
            LookupTable.AddEntry(RdmParameterId.SensorDefinition,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Never, false));
            LookupTable.AddEntry(RdmParameterId.SensorValue, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined,
                false, 0, 254, null, RdmAccessibilityClass.GetSet, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.RecordSensors, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, (byte) 0, (byte) 255, (byte) 0, RdmAccessibilityClass.Set, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.DeviceHours, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedDword,
                false, 0U, uint.MaxValue, 0U, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.LampHours, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedDword,
                false, 0U, uint.MaxValue, 0U, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.LampStrikes, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedDword,
                false, 0U, uint.MaxValue, 0U, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            // The bare 0 and 0xDF box as int, while RdmLampState.Off boxes as that enum type, so a
            // reader of this entry has to expect those exact runtime types.
            LookupTable.AddEntry(RdmParameterId.LampState, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, 0, 0xDF, RdmLampState.Off, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Often, false));
            LookupTable.AddEntry(RdmParameterId.LampOnMode, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, 0, 0xDF, RdmLampOnMode.Off, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.DevicePowerCycles, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedDword,
                false, 0U, uint.MaxValue, 0U, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.DisplayInvert, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, 0, 0x02, RdmDisplayInvert.Off, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.DisplayLevel, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, (byte) 0, byte.MaxValue, byte.MaxValue, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare,
                false));
            LookupTable.AddEntry(RdmParameterId.PanInvert, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte, false,
                0, 0x01, RdmPanTiltInvert.Off, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare,
                false));
            LookupTable.AddEntry(RdmParameterId.TiltInvert, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, 0, 0x01, RdmPanTiltInvert.Off, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.PanTiltSwap, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, 0, 0x01, RdmPanTiltInvert.Off, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.RealTimeClock, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined,
                false, null, null, null, RdmAccessibilityClass.GetSet, RdmParameterPriority.Often, false));
            LookupTable.AddEntry(RdmParameterId.IdentifyDevice, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                true, 0, 1, RdmIdentifyState.Stop, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.ResetDevice, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, 1, (byte) 0xFF, RdmResetDevice.WarmReset, RdmAccessibilityClass.Set,
                RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.PowerState, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, (byte) 0, (byte) 0xFF, RdmPowerState.FullOff, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.PerformSelftest, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, (byte) 0, (byte) 0xFF, (byte)0x00, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare,
                false));
            LookupTable.AddEntry(RdmParameterId.SelfTestDescription,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Never, false));
            LookupTable.AddEntry(RdmParameterId.CapturePreset, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedWord,
                false,  null, null, null, RdmAccessibilityClass.Set, RdmParameterPriority.Always, false));
            LookupTable.AddEntry(RdmParameterId.PresetPlayback, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined,
                false, null, null, null, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.IdentifyMode, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, (byte) 0, byte.MaxValue, RdmIdentifyMode.LoudIdentify, RdmAccessibilityClass.GetSet,
                RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.LockState, new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, false,
                null, null, null, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare, false));
            LookupTable.AddEntry(RdmParameterId.LockStateDescription,
                new RdmWellKnownParameterDefinition(RdmDataType.NotDefined, true, null, null, null,
                    RdmAccessibilityClass.Get, RdmParameterPriority.Never, true));
            LookupTable.AddEntry(RdmParameterId.BurnIn, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, (byte) 0, byte.MaxValue, (byte) 0, RdmAccessibilityClass.GetSet, RdmParameterPriority.Rare,
                false));
            LookupTable.AddEntry(RdmParameterId.PowerOnSelfTest, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte,
                false, 0, 1, RdmPowerOnSelfTest.Disabled, RdmAccessibilityClass.GetSet, RdmParameterPriority.Once,
                false));
            LookupTable.AddEntry(RdmParameterId.PresetMergeMode,
                new RdmWellKnownParameterDefinition(RdmDataType.UnsignedByte, false, (byte) 0, (byte) 0xFF,
                    RdmPresetMergeMode.Default, RdmAccessibilityClass.GetSet, RdmParameterPriority.Once, false));
            LookupTable.AddEntry(RdmParameterId.MaximumLevel, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedWord,
                false, (ushort) 0, (ushort) 65535, (ushort) 65535, RdmAccessibilityClass.GetSet, RdmParameterPriority.Once,
                false));
            // Last registered entry. A further well-known parameter is added by another AddEntry
            // call in this method, which keeps it in place before the constructor returns.
            LookupTable.AddEntry(RdmParameterId.LockPin, new RdmWellKnownParameterDefinition(RdmDataType.UnsignedWord,
                false, (ushort) 0, 9999, 0, RdmAccessibilityClass.Get, RdmParameterPriority.Once, false));
        }
        #endregion

        #region ReferenceCountedDesignTimeDevice Class

        /// <summary>
        /// Holds a design-time device together with a thread-safe reference count.
        /// </summary>
        private sealed class ReferenceCountedDesignTimeDevice<T>
        {
            /// <summary>
            /// Each instance has its own lock, so single reads and writes of the count are atomic.
            /// Compound updates such as ++ and -- still take two separate acquisitions, which is
            /// why the model changes the count only while holding lockObject.
            /// </summary>
            private readonly object countLock;
            private uint referenceCount;
            /// <summary>
            /// Set once in the constructor and never reassigned, so later adds under the same key
            /// keep this first device.
            /// </summary>
            private readonly T designTimeDevice;

            public ReferenceCountedDesignTimeDevice(T designTimeDevice, uint referenceCount)
            {
                countLock = new object();
                this.designTimeDevice = designTimeDevice;
                // Goes through the property setter, so even the initial count is written under
                // countLock.
                ReferenceCount = referenceCount;
            }

            /// <summary>
            /// The design-time device.
            /// </summary>
            public T DesignTimeDevice
            {
                get { return designTimeDevice; }
            }

            /// <summary>
            /// The number of times the device has been added and not yet removed.
            /// </summary>
            public uint ReferenceCount
            {
                get
                {
                    lock (countLock)
                    {
                        return referenceCount;
                    }
                }
                set
                {
                    lock (countLock)
                    {
                        referenceCount = value;
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
