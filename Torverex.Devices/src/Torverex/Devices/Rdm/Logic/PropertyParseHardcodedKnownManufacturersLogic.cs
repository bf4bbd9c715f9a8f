using System.Collections.Generic;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Table of parameters that a known device model (manufacturer, model id, software version)
    /// reports as supported although their values are already held elsewhere in the model. The
    /// repository holds no entries for it, so the table starts empty.
    /// </summary>
    internal static class PropertyParseHardcodedKnownManufacturersLogic
    {
        private static readonly object _lock = new object();

        private static readonly HashSet<(ushort ManufacturerId, ushort DeviceModelId, uint SoftwareVersionId, ushort ParameterId)> _knownParameters =
            new HashSet<(ushort, ushort, uint, ushort)>();

        /// <summary>
        /// Adds a parameter of a device model and software version to the table.
        /// </summary>
        public static void Register(ushort manufacturerId, ushort deviceModelId, uint softwareVersionId, ushort parameterId)
        {
            lock (_lock)
            {
                _knownParameters.Add((manufacturerId, deviceModelId, softwareVersionId, parameterId));
            }
        }

        /// <summary>
        /// True when the table lists the parameter for this device model and software version.
        /// </summary>
        public static bool IsKnown(ushort manufacturerId, ushort deviceModelId, uint softwareVersionId, ushort parameterId)
        {
            lock (_lock)
            {
                return _knownParameters.Contains((manufacturerId, deviceModelId, softwareVersionId, parameterId));
            }
        }

        /// <summary>
        /// Same as <see cref="IsKnown(ushort, ushort, uint, ushort)"/> for a parameter id.
        /// </summary>
        public static bool IsKnown(ushort manufacturerId, ushort deviceModelId, uint softwareVersionId, RdmParameterId parameterId)
        {
            return IsKnown(manufacturerId, deviceModelId, softwareVersionId, (ushort)parameterId);
        }
    }
}
