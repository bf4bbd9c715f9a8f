/*
 * Turns a console process into a Windows service host, chosen by its command-line flags: it
 * registers or unregisters the service with the service control manager, runs the wrapped
 * IWin32Service interactively, or hands control to the native service dispatcher. Under the
 * dispatcher, the native side calls ServiceMain, which registers HandleServiceControlCommand and
 * then runs the service. The handler turns stop, pause and continue requests into calls on the
 * service, framed by status reports. ReportStatus is the single place that sends state to the
 * control manager, and it shares the _status struct and the checkpoint counter with both
 * callbacks.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Torverex.HostedService.Properties;

namespace Torverex.HostedService.ServiceInterop;

/// <inheritdoc />
internal sealed class ServiceManager : IServiceManager
{
    #region Constants

    /// <summary>
    /// Flags are matched against whole arguments with exact, case-sensitive equality, so a variant
    /// such as "--Register-Service" is not recognised.
    /// </summary>
    private const string RegisterServiceFlag = "--register-service";
    private const string UnregisterServiceFlag = "--unregister-service";
    private const string InteractiveFlag = "--interactive";
    private const string ServiceUserNetworkServiceFlag = "--privileges=NetworkService";
    private const string ServiceUserLocalServiceFlag = "--privileges=LocalService";

    private const uint ScManagerAccessConnect = 0x0001;
    private const uint ScManagerAccessCreateService = 0x0002;
    private const uint ServiceAccessQueryStatus = 0x0004;
    private const uint ServiceAccessStop = 0x0020;
    private const uint ServiceAccessDelete = 0x10000;
    private const uint ServiceAccessAll = 0xF01FF;

    #endregion

    #region Fields

    /// <summary>
    /// The wrapped service gets every lifecycle call and supplies the name, display name,
    /// description and dependencies used when registering.
    /// </summary>
    private readonly IWin32Service _service;
    /// <summary>
    /// Both delegates are kept in fields because native code holds function pointers to them. A
    /// delegate created only for the call could be garbage collected while the dispatcher still
    /// calls it.
    /// </summary>
    private readonly ServiceControlHandler _serviceControlHandlerDelegate;
    private readonly ServiceMainFunction _serviceMainFunctionDelegate;
    /// <summary>
    /// This holds the arguments given to Run. ServiceMain passes these to the service and ignores
    /// the argument vector that the native dispatcher hands it.
    /// </summary>
    private string[] _args;
    private bool _isInteractive;
    private bool _isRunning;
    /// <summary>
    /// The checkpoint starts at 1 and rises with each pending-state report. ReportStatus writes 0
    /// to the struct for Stopped and Running without resetting this counter.
    /// </summary>
    private uint _checkPoint = 1;
    /// <summary>
    /// This keeps the error code of the most recent failed SetServiceStatus call and stays 0 until
    /// one fails. ServiceMain reports it as the exit code when stopping.
    /// </summary>
    private int _lastError;
    private IntPtr _statusHandle;
    /// <summary>
    /// This struct is reused by every status report and is also overwritten by ControlService and
    /// QueryServiceStatus during unregistration.
    /// </summary>
    private ServiceStatus _status = new(ServiceType.Win32OwnProcess, ServiceState.Stopped, ServiceAcceptedControlCommandsFlags.None, 0, 0, 0, 0);

    #endregion

    #region Constructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="ServiceManager" /> class.
    /// </summary>
    /// <param name="service">The service.</param>
    public ServiceManager([DisallowNull] IWin32Service service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _serviceMainFunctionDelegate = ServiceMain;
        _serviceControlHandlerDelegate = HandleServiceControlCommand;
    }

    #endregion

    #region Implementation of IServiceManager

    /// <inheritdoc />
    public void Run([DisallowNull] string[] args)
    {
        // Each instance can be run only once. A second call throws even if the first one has
        // already finished.
        if (_isRunning)
            throw new InvalidOperationException(Resources.ServiceRunCalledTwice);
        _isRunning = true;
        _args = args;
        // Flags are checked in this order: register, unregister, interactive, then dispatcher. For
        // example, "--unregister-service --register-service" still registers.
        if (args.Contains(RegisterServiceFlag))
        {
            // LocalService wins if both privilege flags are present. Without either flag, no
            // account name is passed to CreateServiceW.
            if (args.Contains(ServiceUserLocalServiceFlag))
                RegisterService("NT AUTHORITY\\LocalService");
            else if (args.Contains(ServiceUserNetworkServiceFlag))
                RegisterService("NT AUTHORITY\\NetworkService");
            else RegisterService();
        }
        else if (args.Contains(UnregisterServiceFlag))
            UnregisterService();
        else if (args.Contains(InteractiveFlag))
            RunInteractive(args.Except(new[]
            {
                InteractiveFlag,
            }).ToArray());
        else
        {
            // The native dispatcher expects the table to end with an empty entry, which the
            // default-constructed second element provides.
            var serviceTable = new[]
            {
                new ServiceTableEntry
                {
                    ServiceName = _service.ServiceName,
                    ServiceMainFunction = Marshal.GetFunctionPointerForDelegate(_serviceMainFunctionDelegate),
                },
                new(),
            };
            // StartServiceCtrlDispatcherW returns only after the service stops or when it fails.
            // Help is shown only for this one error code, and any other failure returns silently.
            if (!StartServiceCtrlDispatcherW(serviceTable) && Marshal.GetLastWin32Error() == 1063)
                DisplayHelp();
        }
    }

    /// <inheritdoc />
    public bool ReportStatus(ServiceState state, int win32ExitCode, uint waitHint)
    {
        // In interactive mode nothing is sent to the control manager and the call always reports
        // success.
        if (!_isInteractive)
        {
            // No controls are accepted while starting. Otherwise Stop is accepted, plus pause and
            // continue when the service supports them.
            _status.AcceptedControlCommands = state == ServiceState.StartPending ? ServiceAcceptedControlCommandsFlags.None : _service.CanPauseAndResume ? ServiceAcceptedControlCommandsFlags.Stop | ServiceAcceptedControlCommandsFlags.PauseAndContinue : ServiceAcceptedControlCommandsFlags.Stop;
            _status.State = state;
            _status.Win32ExitCode = win32ExitCode;
            _status.WaitHint = waitHint;
            // Pending states get increasing checkpoints, so a StartPending followed by a
            // StopPending sends 1 and then 2. Stopped and Running send 0.
            _status.CheckPoint = state is ServiceState.Stopped or ServiceState.Running ? 0 : _checkPoint++;
            if (!SetServiceStatus(_statusHandle, ref _status))
            {
                // The error must be read right after the failing call, before another P/Invoke can
                // overwrite it.
                _lastError = Marshal.GetLastWin32Error();
                return false;
            }
        }
        return true;
    }

    #endregion

    #region Methods

    private void ServiceMain(int numArgs, IntPtr argPtrPtr)
    {
        // The handler must be registered before the first status report, because SetServiceStatus
        // needs the handle returned here. If registration fails, the service is never run.
        _statusHandle = RegisterServiceCtrlHandlerExW(_service.ServiceName, _serviceControlHandlerDelegate, IntPtr.Zero);
        if (_statusHandle == IntPtr.Zero)
            return;
        if (!ReportStatus(ServiceState.StartPending, 0, 3000))
            ReportStatus(ServiceState.Stopped, _lastError, 0);
        // Stopped is reported only after Run returns. A Stop command therefore leaves the service
        // in StopPending until the service's own Run finishes.
        _service.Run(this, _args, false);
        ReportStatus(ServiceState.Stopped, _lastError, 0);
    }

    /// <summary>
    /// The return value is always 0 whatever the command. eventType, eventData and eventContext are
    /// not read.
    /// </summary>
    private int HandleServiceControlCommand(ServiceControlCommand command, uint eventType, IntPtr eventData,
        IntPtr eventContext)
    {
        switch (command)
        {
            case ServiceControlCommand.Stop:
                // Only StopPending is reported here. The final Stopped report comes from
                // ServiceMain once Run returns.
                ReportStatus(ServiceState.StopPending, 0, 0);
                _service.Stop(this);
                break;
            case ServiceControlCommand.Pause:
                ReportStatus(ServiceState.PausePending, 0, 0);
                _service.Pause(this);
                ReportStatus(ServiceState.Paused, 0, 0);
                break;
            case ServiceControlCommand.Continue:
                ReportStatus(ServiceState.ContinuePending, 0, 0);
                _service.Continue(this);
                ReportStatus(ServiceState.Running, 0, 0);
                break;
            default:
                // Any other command, such as an interrogation, re-sends the current state with a
                // fresh checkpoint if that state is pending.
                ReportStatus(_status.State, 0, 0);
                break;
        }
        return 0;
    }

    private void RegisterService(string? userName = null, string? password = null)
    {
        Console.WriteLine(Resources.ServiceInstalling, _service.ServiceDisplayName);
        // The service's binary path is rebuilt from this process's own command line, with the
        // register flag removed and every argument quoted. Any privilege flag and other options
        // stay in the path and are passed on each service start.
        var arguments = Environment.GetCommandLineArgs()
            .Where(arg => arg != RegisterServiceFlag)
            .Select(EscapeCommandLineArgument);
        var module = System.Diagnostics.Process.GetCurrentProcess().MainModule;
        if (module?.FileName == null)
        {
            Console.WriteLine(Resources.ServiceInstallFailed, _service.ServiceDisplayName);
            return;
        }
        // When the host is not dotnet.exe, the first command-line argument is dropped because the
        // module path already names the program. Under dotnet.exe it is kept so the launched
        // assembly stays on the command line.
        if (!module.FileName.EndsWith("dotnet.exe", StringComparison.OrdinalIgnoreCase))
            arguments = arguments.Skip(1);
        var fileName = $"{module.FileName} {string.Join(" ", arguments)}";
        // Connecting to the control manager normally needs administrative rights. If it fails,
        // only the failure message is printed.
        var serviceControlManager = OpenSCManagerW(null, null, ScManagerAccessConnect | ScManagerAccessCreateService);
        if (serviceControlManager != IntPtr.Zero)
        {
            var service = CreateServiceW(serviceControlManager, _service.ServiceName, _service.ServiceDisplayName, ServiceAccessAll, ServiceType.Win32OwnProcess,
                ServiceStartType.AutoStart, ErrorSeverity.Normal, fileName, null, IntPtr.Zero, _service.ServiceDependencies, userName, password);
            if (service != IntPtr.Zero)
            {
                SetDescription(service, _service.ServiceDescription);
                // Failure counts reset after one day. The first failure restarts the service with
                // the action's default delay, the second after 5 seconds, and the third after 15
                // seconds.
                SetFailureActions(service, TimeSpan.FromDays(1), null, null, new[]
                {
                    new ScAction
                    {
                        Type = ScActionType.Restart,
                    },
                    new ScAction
                    {
                        Type = ScActionType.Restart,
                        Delay = TimeSpan.FromSeconds(5),
                    },
                    new ScAction
                    {
                        Type = ScActionType.Restart,
                        Delay = TimeSpan.FromSeconds(15),
                    },
                });
                Console.WriteLine(Resources.ServiceInstalled, _service.ServiceDisplayName);
                CloseServiceHandle(service);
            }
            else Console.WriteLine(Resources.ServiceInstallFailed, _service.ServiceDisplayName);
            CloseServiceHandle(serviceControlManager);
            return;
        }
        Console.WriteLine(Resources.ServiceInstallFailed, _service.ServiceDisplayName);
    }

    private void UnregisterService()
    {
        // Connect access is enough here because the rights needed for stop and delete are
        // requested on the service handle itself.
        var serviceControlManager = OpenSCManagerW(null, null, ScManagerAccessConnect);
        if (serviceControlManager != IntPtr.Zero)
        {
            var service = OpenServiceW(serviceControlManager, _service.ServiceName,
                ServiceAccessQueryStatus | ServiceAccessStop | ServiceAccessDelete);
            if (service != IntPtr.Zero)
            {
                // The stop result lands in the shared _status. Polling then repeats every second
                // while the state stays StopPending, printing a dot each time.
                if (ControlService(service, ServiceControlCommand.Stop, ref _status))
                {
                    Console.Write(Resources.ServiceStopping, _service.ServiceDisplayName);
                    Thread.Sleep(1000);
                    while (QueryServiceStatus(service, ref _status))
                    {
                        if (_status.State != ServiceState.StopPending)
                            break;
                        Console.Write('.');
                        Thread.Sleep(1000);
                    }
                    Console.WriteLine(_status.State == ServiceState.Stopped ? Resources.ServiceStopped : Resources.ServiceStopFailed, _service.ServiceDisplayName);
                }
                // Deletion is attempted whether the service was stopped, was already stopped, or
                // refused to stop.
                Console.WriteLine(DeleteService(service) ? Resources.ServiceRemoved : Resources.ServiceRemoveFailed, _service.ServiceDisplayName);
                CloseServiceHandle(service);
            }
            else Console.WriteLine(Resources.ServiceRemoveFailed, _service.ServiceDisplayName);
            CloseServiceHandle(serviceControlManager);
            return;
        }
        Console.WriteLine(Resources.ServiceRemoveFailed, _service.ServiceDisplayName);
    }

    private void RunInteractive(string[] args)
    {
        // The flag is set before Run so that every ReportStatus call from the service is a no-op
        // without a status handle.
        _isInteractive = true;
        _service.Run(this, args, true);
    }

    private void DisplayHelp()
    {
        Console.WriteLine(Resources.ServiceCannotRunDirectly, _service.ServiceName);
        Console.WriteLine();
        Console.WriteLine(Resources.Usage);
        Console.WriteLine();
        Console.WriteLine(Resources.UsageRegister, _service.ServiceName);
        Console.WriteLine(Resources.UsageUnregister, _service.ServiceName);
        Console.WriteLine(Resources.UsageInteractive, _service.ServiceName);
    }

    private static void SetDescription(IntPtr serviceHandle, string description)
    {
        // A null description is replaced by an empty string before marshalling.
        var descriptionInfo = new ServiceDescriptionInfo(description ?? string.Empty);
        var pointer = Marshal.AllocHGlobal(Marshal.SizeOf<ServiceDescriptionInfo>());
        try
        {
            // fDeleteOld is false because the freshly allocated block holds no earlier structure
            // whose strings would need freeing.
            Marshal.StructureToPtr(descriptionInfo, pointer, false);
            try
            {
                ChangeServiceConfig2W(serviceHandle, ServiceConfigInfoTypeLevel.ServiceDescription, pointer);
            }
            finally
            {
                // DestroyStructure frees the unmanaged copies made by StructureToPtr and must run
                // before FreeHGlobal releases the block that holds their pointers.
                Marshal.DestroyStructure<ServiceDescriptionInfo>(pointer);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(pointer);
        }
    }

    private static void SetFailureActions(IntPtr serviceHandle, TimeSpan resetPeriod, string? rebootMessage, string? restartCommand,
        IReadOnlyCollection<ScAction> actions)
    {
        // The allocation, marshalling and cleanup order matches SetDescription. Any memory the
        // info struct owns for the action array is outside this method.
        var failureActions = new ServiceFailureActionsInfo(resetPeriod, rebootMessage, restartCommand, actions);
        var pointer = Marshal.AllocHGlobal(Marshal.SizeOf<ServiceFailureActionsInfo>());
        try
        {
            Marshal.StructureToPtr(failureActions, pointer, false);
            try
            {
                ChangeServiceConfig2W(serviceHandle, ServiceConfigInfoTypeLevel.FailureActions, pointer);
            }
            finally
            {
                Marshal.DestroyStructure<ServiceFailureActionsInfo>(pointer);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(pointer);
        }
    }

    private static string EscapeCommandLineArgument(string arg)
    {
        // Backslashes before a quote are doubled and the quote is escaped, following the usual
        // Windows argument-parsing rules. For example, a\"b becomes a\\\"b.
        arg = Regex.Replace(arg, @"(\\*)""", @"$1$1\""");
        // Trailing backslashes are doubled so they do not escape the closing quote, and the whole
        // argument is then wrapped in quotes. For example, C:\dir\ becomes "C:\dir\\".
        arg = $"\"{Regex.Replace(arg, @"(\\+)$", @"$1$1")}\"";
        return arg;
    }

    #endregion

    #region Native methods

    /// <summary>
    /// SetLastError is set on these imports so Marshal.GetLastWin32Error can read the failure code,
    /// as Run and ReportStatus do.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool StartServiceCtrlDispatcherW(
        [MarshalAs(UnmanagedType.LPArray)] ServiceTableEntry[] serviceTable);

    /// <summary>
    /// The handler delegate passed here must outlive the service, which is why the field-held
    /// delegate is used.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr RegisterServiceCtrlHandlerExW(string serviceName,
        ServiceControlHandler serviceControlHandler, IntPtr context);

    /// <summary>
    /// No CharSet is given here and on the other imports that pass no strings.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern bool SetServiceStatus(IntPtr statusHandle, ref ServiceStatus serviceStatus);

    [DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr OpenSCManagerW(string? machineName, string? databaseName, uint access);

    /// <summary>
    /// Per the Win32 API, dependencies is a double-null-terminated list, and a null userName runs
    /// the service as LocalSystem.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr CreateServiceW(IntPtr serviceControlManager, string? serviceName, string? displayName,
        uint desiredAccess, ServiceType serviceType, ServiceStartType startType, ErrorSeverity errorSeverity,
        string binaryPath, string? loadOrderGroup, IntPtr outUTagId, string? dependencies, string? userName, string? password);

    [DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr OpenServiceW(IntPtr serviceControlManager, string serviceName, uint desiredAccess);

    /// <summary>
    /// The layout info points to depends on infoType, which is why SetDescription and
    /// SetFailureActions marshal different structs.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool ChangeServiceConfig2W(IntPtr service, ServiceConfigInfoTypeLevel infoType, IntPtr info);

    /// <summary>
    /// On success the native call writes the service's latest status into the struct passed by
    /// reference.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern bool ControlService(IntPtr service, ServiceControlCommand command, ref ServiceStatus serviceStatus);

    [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern bool QueryServiceStatus(IntPtr service, ref ServiceStatus serviceStatus);

    /// <summary>
    /// Deletion only marks the service for removal, and the control manager removes it once all
    /// handles to it are closed.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern bool DeleteService(IntPtr service);

    /// <summary>
    /// Every handle opened by OpenSCManagerW, CreateServiceW or OpenServiceW is closed through this
    /// call, with service handles closed before the manager handle.
    /// </summary>
    [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern bool CloseServiceHandle(IntPtr handle);

    #endregion
}
