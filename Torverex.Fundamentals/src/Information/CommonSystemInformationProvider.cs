/*
 * Supplies the system information that platform-specific providers share: core count, uptime from
 * the high-resolution clock, local and UTC time, the time zone, the environment name from
 * InstanceOptions, and disk usage for the drive holding the instance's user directory. CPU and
 * memory values have protected setters and are left for derived classes to fill. The options
 * monitor subscription keeps the environment name current and is released by Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torverex.Fundamentals.Timing;
using Microsoft.Extensions.Options;

namespace Torverex.Fundamentals.Information;

[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "IDisposable pattern implementation")]
internal abstract class CommonSystemInformationProvider : ISystemInformationProvider {
    private readonly IInstanceInformationProvider _instanceInformationProvider;

    /// <summary>
    /// Subscription returned by OnChange; Dispose(bool) disposes it so the monitor stops calling
    /// ReloadInstanceOptions.
    /// </summary>
    private readonly IDisposable? _instanceOptionsReloadToken;
    private          InstanceOptions?           _instanceOptions;

    public int CpuCores { get; } = Environment.ProcessorCount;

    protected CommonSystemInformationProvider(IOptionsMonitor<InstanceOptions> instanceOptions, IInstanceInformationProvider instanceInformationProvider) {
        _instanceInformationProvider = instanceInformationProvider;

        // Subscribing before CurrentValue is read means a change that arrives in between still
        // reaches ReloadInstanceOptions.
        var reloadToken = instanceOptions.OnChange(ReloadInstanceOptions);
        var options     = instanceOptions.CurrentValue;
        _instanceOptionsReloadToken = reloadToken;
        _instanceOptions            = options;

        // This must run after _instanceInformationProvider is assigned, because it reads
        // UserDirectory. If no drive matches, both disk values stay 0.
        UpdateDiskInfo();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public string SystemDescription => _instanceOptions?.EnvironmentName ?? string.Empty;
    /// <summary>
    /// ClockMicroseconds divided by 1000 gives milliseconds. For example, 5 000 000 µs becomes 5000
    /// ms, an uptime of 5 seconds.
    /// </summary>
    public TimeSpan Uptime => TimeSpan.FromMilliseconds(HighResolutionCounter.ClockMicroseconds / 1000.0);

    public DateTime      LocalTime => DateTime.Now;
    public DateTime      UtcTime   => DateTime.UtcNow;
    public TimeZoneInfo  TimeZone  => TimeZoneInfo.Local;

    public string CpuModelName { get; protected set; }
    public double CpuSpeed { get; protected set; }
    public double CpuLoad { get; protected set; }
    public long   MemoryUsed  { get; protected set; }
    public long   MemoryTotal { get; protected set; }
    /// <summary>
    /// Only UpdateDiskInfo sets these, so derived classes refresh them by calling it again.
    /// </summary>
    public long   DiskSpaceUsed  { get; private set; }
    public long   DiskSpaceTotal { get; private set; }

    protected virtual void Dispose(bool disposing) {
        if (disposing) {
            _instanceOptionsReloadToken?.Dispose();
        }
    }

    protected void UpdateDiskInfo() {
        var dInfo   = DriveInfo.GetDrives();
        var dirInfo = new DirectoryInfo(_instanceInformationProvider.UserDirectory);
        DriveInfo? driveInfo = null;

        while (dirInfo != null && driveInfo == null) {
            for (int i = 0; i < dInfo.Length; i++) {
                if (dirInfo.FullName.Equals(dInfo[i].RootDirectory.FullName)) {
                    driveInfo = dInfo[i];
                    break;
                }
            }

            dirInfo = dirInfo.Parent;
        }

        if (driveInfo != null) {
            long available = driveInfo.AvailableFreeSpace;
            long total     = driveInfo.TotalSize;

            // Used space is total size minus the space available to the current user. For example,
            // 500 GB total with 120 GB available gives 380 GB used, so space withheld from this
            // user counts as used.
            DiskSpaceUsed  = total - available;
            DiskSpaceTotal = total;
        }
    }

    private void ReloadInstanceOptions(InstanceOptions options) {
        _instanceOptions = options;
    }
}
