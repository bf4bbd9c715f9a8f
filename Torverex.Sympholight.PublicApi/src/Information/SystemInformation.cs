using System;
using Torverex.Fundamentals.Information;

namespace Torverex.Sympholight.PublicApi.Information;

/// <summary>
/// Information about the runtime system.
/// </summary>
public class SystemInformation
{
    /// <summary>
    /// Each property forwards to the provider on every read; two reads can differ, such as uptime
    /// or load.
    /// </summary>
    private readonly ISystemInformationProvider _systemInformationProvider;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="systemInformationProvider"><see cref="ISystemInformationProvider"/> that provides runtime information.</param>
    /// <exception cref="ArgumentNullException"><paramref name="systemInformationProvider"/> cannot be <c>null</c>.</exception>
    public SystemInformation(ISystemInformationProvider systemInformationProvider)
    {
        _systemInformationProvider = systemInformationProvider ?? throw new ArgumentNullException(nameof(systemInformationProvider));
    }

    /// <summary>
    /// Gets a textual description of the system running the application.
    /// </summary>
    public string SystemDescription => _systemInformationProvider.SystemDescription;

    /// <summary>
    /// Gets the system uptime.
    /// </summary>
    public TimeSpan Uptime => _systemInformationProvider.Uptime;

    /// <summary>
    /// Gets the current local time used by the system.
    /// </summary>
    public DateTime LocalTime => _systemInformationProvider.LocalTime;

    /// <summary>
    /// Gets the current UTC time.
    /// </summary>
    public DateTime UtcTime => _systemInformationProvider.UtcTime;

    /// <summary>
    /// Gets information about the current time zone used by the system.
    /// </summary>
    public TimeZoneInfo TimeZone => _systemInformationProvider.TimeZone;

    /// <summary>
    /// Gets a textual description of the CPU model.
    /// </summary>
    public string CpuModelName => _systemInformationProvider.CpuModelName;

    /// <summary>
    /// Gets the max CPU speed, governed by hardware (in GHz).
    /// </summary>
    public double CpuSpeed => _systemInformationProvider.CpuSpeed;

    /// <summary>
    /// Gets the number of physical CPU cores.
    /// </summary>
    public int CpuCores => _systemInformationProvider.CpuCores;

    /// <summary>
    /// Gets the current CPU load (min(0): 0%, max(1): 100%).
    /// </summary>
    public double CpuLoad => _systemInformationProvider.CpuLoad;

    /// <summary>
    /// Gets the amount of physical memory used by the system, in bytes.
    /// </summary>
    public long MemoryUsed => _systemInformationProvider.MemoryUsed;

    /// <summary>
    /// Gets the total amount of physical memory available to the system, in bytes.
    /// </summary>
    public long MemoryTotal => _systemInformationProvider.MemoryTotal;

    /// <summary>
    /// Gets the amount of persistent space used for data storage, in bytes.
    /// </summary>
    public long DiskSpaceUsed => _systemInformationProvider.DiskSpaceUsed;

    /// <summary>
    /// Gets the total amount of persistent space available for data storage, in bytes.
    /// </summary>
    public long DiskSpaceTotal => _systemInformationProvider.DiskSpaceTotal;
}
