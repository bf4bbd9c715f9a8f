using System.Runtime.InteropServices;

namespace Torverex.HostedService.ServiceInterop;

/// <summary>
/// A service that a service manager runs: as Windows service or in the console.
/// </summary>
internal interface IWin32Service
{
    string ServiceName { get; }

    string ServiceDisplayName { get; }

    string ServiceDescription { get; }

    /// <summary>
    /// Gets the services this one depends on, as the double-null-terminated list of the service control manager (empty for none).
    /// </summary>
    string ServiceDependencies { get; }

    bool CanPauseAndResume { get; }

    /// <summary>
    /// Runs the service; returns when it has stopped.
    /// </summary>
    void Run(IServiceManager serviceManager, string[] args, bool isInteractive);

    void Pause(IServiceManager serviceManager);

    void Continue(IServiceManager serviceManager);

    void Stop(IServiceManager serviceManager);
}

/// <summary>
/// Runs a service and takes its status reports.
/// </summary>
internal interface IServiceManager
{
    /// <summary>
    /// Reports the state of the service.
    /// </summary>
    /// <returns>False if the report failed.</returns>
    bool ReportStatus(ServiceState state, int win32ExitCode, uint waitHint);

    /// <summary>
    /// Runs the service with the command line arguments.
    /// </summary>
    void Run(string[] args);
}

/// <summary>
/// The states of a Windows service (SERVICE_STATUS.dwCurrentState).
/// </summary>
internal enum ServiceState : uint
{
    Stopped = 0x00000001,
    StartPending = 0x00000002,
    StopPending = 0x00000003,
    Running = 0x00000004,
    ContinuePending = 0x00000005,
    PausePending = 0x00000006,
    Paused = 0x00000007,
}

/// <summary>
/// The types of a Windows service (SERVICE_STATUS.dwServiceType).
/// </summary>
[Flags]
internal enum ServiceType : uint
{
    KernelDriver = 0x00000001,
    FileSystemDriver = 0x00000002,
    Win32OwnProcess = 0x00000010,
    Win32ShareProcess = 0x00000020,
    InteractiveProcess = 0x00000100,
}

/// <summary>
/// The control commands a service accepts (SERVICE_STATUS.dwControlsAccepted).
/// </summary>
[Flags]
internal enum ServiceAcceptedControlCommandsFlags : uint
{
    None = 0x00000000,
    Stop = 0x00000001,
    PauseAndContinue = 0x00000002,
    Shutdown = 0x00000004,
    ParamChange = 0x00000008,
    NetBindChange = 0x00000010,
    PreShutdown = 0x00000100,
}

/// <summary>
/// The control commands sent to a service (SERVICE_CONTROL_*).
/// </summary>
internal enum ServiceControlCommand : uint
{
    Stop = 0x00000001,
    Pause = 0x00000002,
    Continue = 0x00000003,
    Interrogate = 0x00000004,
    Shutdown = 0x00000005,
    ParamChange = 0x00000006,
    PreShutdown = 0x0000000F,
}

/// <summary>
/// When the service control manager starts a service (SERVICE_*_START).
/// </summary>
internal enum ServiceStartType : uint
{
    BootStart = 0x00000000,
    SystemStart = 0x00000001,
    AutoStart = 0x00000002,
    DemandStart = 0x00000003,
    Disabled = 0x00000004,
}

/// <summary>
/// How severe a failure to start the service is (SERVICE_ERROR_*).
/// </summary>
internal enum ErrorSeverity : uint
{
    Ignore = 0x00000000,
    Normal = 0x00000001,
    Severe = 0x00000002,
    Critical = 0x00000003,
}

/// <summary>
/// The configuration parts that ChangeServiceConfig2 sets (SERVICE_CONFIG_*).
/// </summary>
internal enum ServiceConfigInfoTypeLevel : uint
{
    ServiceDescription = 1,
    FailureActions = 2,
}

/// <summary>
/// What the service control manager does when the service fails (SC_ACTION_*).
/// </summary>
internal enum ScActionType : uint
{
    None = 0,
    Restart = 1,
    Reboot = 2,
    RunCommand = 3,
}

/// <summary>
/// SERVICE_STATUS.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct ServiceStatus
{
    private ServiceType _serviceType;
    private ServiceState _state;
    private ServiceAcceptedControlCommandsFlags _acceptedControlCommands;
    private int _win32ExitCode;
    private uint _serviceSpecificExitCode;
    private uint _checkPoint;
    private uint _waitHint;

    public ServiceStatus(ServiceType serviceType, ServiceState state, ServiceAcceptedControlCommandsFlags acceptedControlCommands, int win32ExitCode, uint serviceSpecificExitCode, uint checkPoint, uint waitHint)
    {
        _serviceType = serviceType;
        _state = state;
        _acceptedControlCommands = acceptedControlCommands;
        _win32ExitCode = win32ExitCode;
        _serviceSpecificExitCode = serviceSpecificExitCode;
        _checkPoint = checkPoint;
        _waitHint = waitHint;
    }

    public ServiceType ServiceType { get => _serviceType; set => _serviceType = value; }

    public ServiceState State { get => _state; set => _state = value; }

    public ServiceAcceptedControlCommandsFlags AcceptedControlCommands { get => _acceptedControlCommands; set => _acceptedControlCommands = value; }

    public int Win32ExitCode { get => _win32ExitCode; set => _win32ExitCode = value; }

    public uint ServiceSpecificExitCode { get => _serviceSpecificExitCode; set => _serviceSpecificExitCode = value; }

    public uint CheckPoint { get => _checkPoint; set => _checkPoint = value; }

    public uint WaitHint { get => _waitHint; set => _waitHint = value; }
}

/// <summary>
/// SERVICE_TABLE_ENTRYW; the table ends with an entry whose members are null.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct ServiceTableEntry
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string ServiceName;

    public IntPtr ServiceMainFunction;
}

/// <summary>
/// The ServiceMain callback of the service control dispatcher.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Winapi)]
internal delegate void ServiceMainFunction(int numArgs, IntPtr argPtrPtr);

/// <summary>
/// SERVICE_FAILURE_ACTIONSW. The actions are copied to native memory that lives as long as the process; the configuration call reads it once.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct ServiceFailureActionsInfo
{
    private uint _resetPeriod;

    [MarshalAs(UnmanagedType.LPWStr)]
    private string? _rebootMessage;

    [MarshalAs(UnmanagedType.LPWStr)]
    private string? _restartCommand;

    private uint _actionCount;
    private IntPtr _actions;

    public ServiceFailureActionsInfo(TimeSpan resetPeriod, string? rebootMessage, string? restartCommand, IReadOnlyCollection<ScAction> actions)
    {
        _resetPeriod = (uint)Math.Round(resetPeriod.TotalSeconds);
        _rebootMessage = rebootMessage;
        _restartCommand = restartCommand;
        _actionCount = (uint)(actions?.Count ?? 0);
        _actions = IntPtr.Zero;

        if (_actionCount > 0)
        {
            var itemSize = Marshal.SizeOf<ScAction>();
            _actions = Marshal.AllocHGlobal(itemSize * actions!.Count);
            var i = 0;
            foreach (var action in actions)
            {
                Marshal.StructureToPtr(action, _actions + i * itemSize, false);
                i++;
            }
        }
    }
}

