/*
 * Starts and stops a local database server alongside the host, driven by HistoricalDataOptions.
 * StartAsync and option reloads both lead to StartServerIfNeeded. It launches the server only
 * while the service is active and enabled with no remote URL set, and it stops the server when
 * those options later change. On Windows the server runs as a child process held through
 * Win32SubProcess; on Linux an init script is called with restart or stop. _isActive keeps a
 * reload that arrives before StartAsync or after StopAsync from launching anything.
 */
using System.Diagnostics;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.HostedService.Properties;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Torverex.HostedService;

[HostedService]
[RequireOption("HistoricalData")]
internal sealed class InfluxServerService : IHostedService, IDisposable {
  private readonly ILogger _logger;
  private readonly IDisposable? _optionsReloadToken;
  private HistoricalDataOptions _options;
  private bool _isActive;
  private bool _isServerStarted;
  private Win32SubProcess? _win32SubProcess;

  public InfluxServerService(ILoggerFactory loggerFactory, IOptionsMonitor<HistoricalDataOptions> options) {
    this._logger = loggerFactory.CreateLogger(Resources.HistoricalData_Logger);
    this._optionsReloadToken = options.OnChange(this.ReloadOptions);
    this._options = options.CurrentValue;
  }

	public void Dispose() {
		// Detaches ReloadOptions from the options monitor first, then releases any child process
		// still held.
		this._optionsReloadToken!.Dispose();
    this._win32SubProcess?.Dispose();
    this._win32SubProcess = null;
  }

  public Task StartAsync(CancellationToken cancellationToken) {
    // Must be set before StartServerIfNeeded, which returns at once while the service is inactive.
    this._isActive = true;

    this.StartServerIfNeeded();

    return Task.CompletedTask;
  }

  public Task StopAsync(CancellationToken cancellationToken) {
    // Cleared first so that a reload arriving after this point can no longer start the server
    // again.
    this._isActive = false;

    if (this._isServerStarted) {
      this._logger.LogInformation(Resources.InfluxStoppingLocal);

      this._isServerStarted = false;

      if (OperatingSystem.IsWindows()) {
        this._win32SubProcess?.Dispose();
        this._win32SubProcess = null;
      } else if (OperatingSystem.IsLinux()) {
        Process.Start("/etc/init.d/influxdb", "stop");
      }
    }

    return Task.CompletedTask;
  }

  private void ReloadOptions(HistoricalDataOptions options) {
    this._options = options;

    this.StartServerIfNeeded();
  }

  private void StartServerIfNeeded() {
    if (!this._isActive) {
      return;
    }

    // Example: IsEnabled true with an empty RemoteUrl starts the local server. Setting RemoteUrl
    // later takes the else branch below and stops it.
    if (this._options.IsEnabled && string.IsNullOrEmpty(this._options.RemoteUrl) && !this._isServerStarted) {
      this._logger.LogInformation(Resources.InfluxStartingLocal);

      if (OperatingSystem.IsWindows()) {
        this._win32SubProcess?.Dispose();
        this._win32SubProcess = new();
        
        // The server binary and its config file are looked up next to the program's own
        // executable. When that path has no directory part, the current directory is used.
        var infuxExePath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]) ?? Environment.CurrentDirectory;
        
        if (File.Exists(Path.Join(infuxExePath, "influxd.exe")) && File.Exists(Path.Join(infuxExePath, "influxdb.conf"))) {
          // _isServerStarted stays false if either file is missing or the process cannot be
          // created, which leads to the error log below.
          this._isServerStarted = this._win32SubProcess.CreateSubProcess(Path.Join(infuxExePath, "influxd.exe"), "run -config \"" + Path.Join(infuxExePath, "influxdb.conf") + "\"");
        }
      } else if (OperatingSystem.IsLinux() && File.Exists("/etc/init.d/influxdb")) {
        Process.Start("/etc/init.d/influxdb", "restart");

        // Process.Start is not waited on, so the flag only records that the script was launched.
        this._isServerStarted = true;
      }

      if (!this._isServerStarted) {
        this._logger.LogError(Resources.InfluxLocalNotFound);
      }
    } else if (this._isServerStarted && (!this._options.IsEnabled || !string.IsNullOrEmpty(this._options.RemoteUrl))) {
      this._logger.LogInformation(Resources.InfluxStoppingLocal);

      this._isServerStarted = false;

      if (OperatingSystem.IsWindows()) {
        this._win32SubProcess?.Dispose();
        this._win32SubProcess = null;
      } else if (OperatingSystem.IsLinux()) {
        Process.Start("/etc/init.d/influxdb", "stop");
      }
    }
  }
}
