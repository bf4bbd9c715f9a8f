/*
 * Runtime status of the system: name, hardware and version, achieved engine frame rate, late
 * packet count, CPU and memory figures, uptime and disk use.
 */
using System;

namespace Torverex.Contracts
{
    public interface ISystemInformation
    {
        string Name { get; }
        string HardwareDescription { get; }
        string SystemVersion { get; }
        float EngineFps { get; }
        long LatePacketsCount { get; }

        /// <summary>
        /// CPU and memory values are nullable, so callers must handle null.
        /// </summary>
        double? CpuLoad { get; }

        double? MemoryUsage { get; }
        double? MemoryTotal { get; }

        TimeSpan SystemUpTime { get; }

        int UsedDiskSpace { get; }
        [Obsolete("This property is deprecated. Please use IHardwareInfo.DiskSpace instead!")]
        string AvailableDiskSpaceDescription { get; }
    }
}
