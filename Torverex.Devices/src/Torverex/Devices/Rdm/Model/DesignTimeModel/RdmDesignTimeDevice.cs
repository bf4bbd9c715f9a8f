using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Devices.Rdm.Model.DesignTimeModel
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    ///     Represents an RDM device that is registered in a design-time RDM model.
    /// </summary>
    public sealed class RdmDesignTimeDevice
    {
        /// <summary>
        /// Guards _designTimePrioritySettings for writes. ReadOnlyPrioritySettings reads the
        /// dictionary without taking this lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        ///     The associated <see cref="RdmDesignTimePrioritySetting" />s.
        /// </summary>
        private readonly Dictionary<string, RdmDesignTimePrioritySetting> _designTimePrioritySettings;

        /// <summary>
        ///     The parent RDM design-time model.
        /// </summary>
        private RdmDesignTimeModel RdmDesignTimeModel { get; }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="manufacturerId">The manufacturer ID of the device.</param>
        /// <param name="deviceId">The device ID of the device.</param>
        /// <param name="subDeviceIndex">The sub device index.</param>
        /// <param name="designTimeModel">The <see cref="RdmDesignTimeModel" /> that is the parent of this device.</param>
        public RdmDesignTimeDevice(ushort manufacturerId, uint deviceId, ushort subDeviceIndex, RdmDesignTimeModel designTimeModel)
        {
            ManufacturerId = manufacturerId;
            DeviceId = deviceId;
            SubDeviceIndex = subDeviceIndex;
            RdmDesignTimeModel = designTimeModel;
            _designTimePrioritySettings = new Dictionary<string, RdmDesignTimePrioritySetting>();
            // This wrapper is a live view over the same dictionary, not a copy, so it shows every
            // later add and remove.
            ReadOnlyPrioritySettings =
                new ReadOnlyDictionary<string, RdmDesignTimePrioritySetting>(_designTimePrioritySettings);
        }

        /// <summary>
        ///     Gets the manufacturer ID of the device.
        /// </summary>
        public ushort ManufacturerId { get; }

        /// <summary>
        ///     Gets the device ID of the device.
        /// </summary>
        public uint DeviceId { get; }

        /// <summary>
        ///     Gets the sub device index of the device.
        /// </summary>
        public ushort SubDeviceIndex { get; }

        /// <summary>
        ///     Gets a value indicating whether the device is a root device.
        /// </summary>
        public bool IsRootDevice => SubDeviceIndex == 0;

        /// <summary>
        ///     Gets a read-only wrapper for the _designTimePrioritySettings.
        /// </summary>
        public ReadOnlyDictionary<string, RdmDesignTimePrioritySetting> ReadOnlyPrioritySettings { get; }

        /// <summary>
        ///     Adds a <see cref="RdmDesignTimePrioritySetting" /> to this <see cref="RdmDesignTimeDevice" />.
        /// </summary>
        /// <param name="designTimePrioritySetting">The <see cref="RdmDesignTimePrioritySetting" /> to add.</param>
        public void AddDesignTimePrioritySetting(RdmDesignTimePrioritySetting designTimePrioritySetting)
        {
            lock (_syncRoot)
            {
                if (designTimePrioritySetting != null)
                {
                    // For an existing identifier only the Priority is copied across, and the
                    // passed instance is not stored. Callers keep their own instance, which is
                    // then not the one held here.
                    if (_designTimePrioritySettings.ContainsKey(designTimePrioritySetting.RdmElementIdentifier))
                    {
                        _designTimePrioritySettings[designTimePrioritySetting.RdmElementIdentifier].Priority =
                            designTimePrioritySetting.Priority;
                    }
                    else
                    {
                        _designTimePrioritySettings.Add(
                            designTimePrioritySetting.RdmElementIdentifier,
                            designTimePrioritySetting);
                    }

                    // Marks the owning design-time model as changed. This happens even when the
                    // priority value is the same as before.
                    RdmDesignTimeModel.IsDirty = true;
                }
            }
        }

        /// <summary>
        ///     Removes a <see cref="RdmDesignTimePrioritySetting" /> from this <see cref="RdmDesignTimeDevice" />.
        /// </summary>
        /// <param name="designTimePrioritySetting">The <see cref="RdmDesignTimePrioritySetting" /> to remove.</param>
        public void RemoveDesignTimePrioritySetting(RdmDesignTimePrioritySetting designTimePrioritySetting)
        {
            lock (_syncRoot)
            {
                if (designTimePrioritySetting != null)
                {
                    // Settings are matched by RdmElementIdentifier alone. Removing an identifier
                    // that is not present does nothing, but the model is still marked dirty.
                    _designTimePrioritySettings.Remove(designTimePrioritySetting.RdmElementIdentifier);

                    RdmDesignTimeModel.IsDirty = true;
                }
            }
        }
    }
}
