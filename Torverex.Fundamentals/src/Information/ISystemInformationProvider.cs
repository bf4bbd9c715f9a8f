using System;

namespace Torverex.Fundamentals.Information;

/// <summary>
/// Information about the system the instance runs on.
/// </summary>
public interface ISystemInformationProvider : IDisposable {
    string SystemDescription { get; }

    TimeSpan Uptime { get; }

    DateTime LocalTime { get; }

    DateTime UtcTime { get; }

    TimeZoneInfo TimeZone { get; }

    int CpuCores { get; }

    string CpuModelName { get; }

    double CpuSpeed { get; }

    double CpuLoad { get; }

    long MemoryUsed { get; }

    long MemoryTotal { get; }

    long DiskSpaceUsed { get; }

    long DiskSpaceTotal { get; }
}
