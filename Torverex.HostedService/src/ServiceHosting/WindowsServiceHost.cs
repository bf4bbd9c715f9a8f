using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Torverex.HostedService.Properties;
using Torverex.HostedService.ServiceInterop;

namespace ServiceHosting
{
    /// <summary>
    /// Class that encapsulates Win32 services.
    /// </summary>
    internal sealed partial class WindowsServiceHost : ServiceBase
    {
        private readonly IHostedService _service;
        private readonly ServiceControlHandler _serviceControlHandlerDelegate;
        private readonly ServiceMainDelegate _serviceMainDelegate;
        private string[] _args;
        private uint _checkpoint;
        private bool _runningInteractively;
        private bool _runCalled;
        private int _errorStatus;
        private ServiceStatus _serviceStatus;
        private IntPtr _serviceStatusHandle;

        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="service"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public WindowsServiceHost([DisallowNull] IHostedService service)
        {
            _checkpoint = 1;
            _serviceStatus = new ServiceStatus(
                dwServiceType: ServiceType.Win32OwnProcess,
                dwCurrentState: ServiceState.Stopped,
                dwControlsAccepted: ServiceAcceptedControls.None,
                dwWin32ExitCode: 0,
                dwServiceSpecificExitCode: 0,
                dwCheckPoint: 0,
                dwWaitHint: 0
            );

            _service = service ?? throw new ArgumentNullException(nameof(service));
            _serviceMainDelegate = ServiceMain;
            _serviceControlHandlerDelegate = ServiceControlHandler;
        }

        #region - - Call Invocation - -

        /// <summary>
        /// Runs the given service.
        /// </summary>
        /// <param name="args">The command-line arguments. Should usually be the return value of <see cref="Environment.GetCommandLineArgs"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="args"/> is <see langword="null" />.</exception>
        /// <exception cref="InvalidOperationException">The method has already been called once.</exception>
        public void Run([DisallowNull] string[] args)
        {
            if (_runCalled) throw new InvalidOperationException(Resources.ServiceRunCalledTwice);
            _runCalled = true;

            _args = args;

            if (args.Contains(Resources.RegisterArg))
            {
                if (args.Contains(StringTable.StringLookup.Lookup(2682)))
                {
                    Register(StringTable.StringLookup.Lookup(2736), null);
                }
                else if (args.Contains(StringTable.StringLookup.Lookup(2790)))
                {
                    Register(StringTable.StringLookup.Lookup(2848), null);
                }
                else
                {
                    Register(null, null);
                }
            }
            else if (args.Contains(Resources.UnregisterArg))
            {
                UnregisterService();
            }
            else if (args.Contains(Resources.InteractiveArg))
            {
                RunInteractively(args.Except(new[] { Resources.InteractiveArg }).ToArray());
            }
            else
            {
                const int ErrorFailedServiceControllerConnect = 1063;

                ServiceTableEntry[] serviceTable = new ServiceTableEntry[2];
                serviceTable[0].lpServiceName = _service.ServiceName;
                serviceTable[0].lpServiceProc = Marshal.GetFunctionPointerForDelegate(_serviceMainDelegate);

                if (!StartServiceCtrlDispatcher(serviceTable) && Marshal.GetLastWin32Error() == ErrorFailedServiceControllerConnect)
                {
                    OperatingSystemMightBeTheProblem();
                }
            }
        }

        /// <summary>
        /// Attempts to change the service's state.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="error"></param>
        /// <param name="waitHint"></param>
        /// <returns></returns>
        public bool ReportStatus(ServiceState state, int error, uint waitHint)
        {
            if (!_runningInteractively)
            {
                _serviceStatus.SetControlsAccepted(state == ServiceState.StartPending
                    ? ServiceAcceptedControls.None
                    : _service.CanPauseAndResume
                        ? ServiceAcceptedControls.Stop | ServiceAcceptedControls.PauseContinue
                        : ServiceAcceptedControls.Stop);
                _serviceStatus.SetCurrentState(state);
                _serviceStatus.SetWin32ExitCode(error);
                _serviceStatus.SetWaitHint(waitHint);
                _serviceStatus.SetCheckPoint(state == ServiceState.Stopped || state == ServiceState.Running
                    ? 0
                    : _checkpoint++);

                if (!SetServiceStatus(_serviceStatusHandle, ref _serviceStatus))
                {
                    _errorStatus = Marshal.GetLastWin32Error();

                    return false;
                }
            }

            return true;
        }
        #endregion

        private void ServiceMain(int dwArgc, IntPtr lpszArgv)
        {
            _serviceStatusHandle = RegisterServiceCtrlHandlerEx(_service.ServiceName, _serviceControlHandlerDelegate, IntPtr.Zero);

            if (_serviceStatusHandle == IntPtr.Zero) // bad news. This means we cannot log service status, so there's nothing to do but exit
            {
                return;
            }

            if (!ReportStatus(ServiceState.StartPending, 0, 3000))
            {
                ReportStatus(ServiceState.Stopped, _errorStatus, 0);
            }

            _service.Run(this, _args, false);
            ReportStatus(ServiceState.Stopped, _errorStatus, 0);
        }

        private int ServiceControlHandler(ServiceControlCommand dwControl, uint dwEventType, IntPtr lpEventData, IntPtr lpContext)
        {
            switch (dwControl)
            {
                case ServiceControlCommand.Stop:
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
                    ReportStatus(_serviceStatus.GetCurrentState(), 0, 0);
                    break;
            }

            return 0;
        }

        private void RunInteractively(string[] args)
        {
            _runningInteractively = true;
            _service.Run(this, args, true);
        }

        private void OperatingSystemMightBeTheProblem()
        {
            Console.WriteLine(Resources.ServiceCannotRunDirectly, _service.ServiceName);
            Console.WriteLine();

            Console.WriteLine(Resources.Usage);
            Console.WriteLine();
            Console.WriteLine(Resources.UsageRegister, _service.ServiceName);
            Console.WriteLine(Resources.UsageUnregister, _service.ServiceName);
            Console.WriteLine(Resources.UsageInteractive, _service.ServiceName);
        }

        private static void ChangeAdvancedConfig(IntPtr handle, string description)
        {
            var sd = new ServiceDescription(string.IsNullOrEmpty(description) ? string.Empty : description);

            IntPtr descriptionPtr = Marshal.AllocHGlobal(Marshal.SizeOf(sd));

            try
            {
                Marshal.StructureToPtr(sd, descriptionPtr, false);
                try
                {
                    ChangeServiceConfig2(handle, ServiceConfigInfoType.Description, descriptionPtr);
                }
                finally
                {
                    Marshal.DestroyStructure(descriptionPtr, sd.GetType());
                }
            }
            finally
            {
                Marshal.FreeHGlobal(descriptionPtr);
            }
        }

        private static void ChangeAdvancedConfig(
            IntPtr serviceHandle,
            TimeSpan failureResetPeriod,
            string rebootMessage,
            string failureActionsCommand,
            IReadOnlyCollection<ServiceFailureAction> failureActions)
        {
            ServiceFailureActions sfa = new ServiceFailureActions(
                failureResetPeriod,
                rebootMessage,
                failureActionsCommand,
                failureActions);

            IntPtr failureActionsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(sfa));

            try
            {
                Marshal.StructureToPtr(sfa, failureActionsPtr, false);
                try
                {
                    ChangeServiceConfig2(serviceHandle, ServiceConfigInfoType.FailureActions, failureActionsPtr);
                }
                finally
                {
                    Marshal.DestroyStructure(failureActionsPtr, sfa.GetType());
                }
            }
            finally
            {
                Marshal.FreeHGlobal(failureActionsPtr);
            }
        }

        private static string QuoteArgument(string argument)
        {
            argument = Regex.Replace(argument, StringTable.StringLookup.Lookup(3260), StringTable.StringLookup.Lookup(3020));
            argument = StringTable.StringLookup.Lookup(926)
                + Regex.Replace(argument, StringTable.StringLookup.Lookup(3036), StringTable.StringLookup.Lookup(3052))
                + StringTable.StringLookup.Lookup(926);
            return argument;
        }

        #region - - P/Invoke - -

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string? machineName, string? databaseName, uint dwAccess);

        [DllImport("advapi32.dll", EntryPoint = "CreateServiceW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateService(IntPtr serviceControlManagerHandle, string lpServiceName, string? lpDisplayName,
            uint dwDesiredAccess, ServiceType dwServiceType, ServiceStartType dwStartType, ServiceErrorControl dwErrorControl,
            string lpBinaryPathName, string? lpLoadOrderGroup, IntPtr lpdwTagId, string? lpDependencies,
            string? lpServiceStartName, string? lpPassword);


        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr serviceControlManagerHandle, string lpServiceName, uint dwAccess);

        [DllImport("advapi32.dll", EntryPoint = "StartServiceCtrlDispatcherW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartServiceCtrlDispatcher([MarshalAs(UnmanagedType.LPArray)] ServiceTableEntry[] lpServiceStartTable);

        [DllImport("advapi32.dll", EntryPoint = "RegisterServiceCtrlHandlerExW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterServiceCtrlHandlerEx(string lpServiceName, ServiceControlHandler lpHandlerProc, IntPtr lpContext);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr serviceStatusHandle, ref ServiceStatus dwServiceStatus);

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig2(IntPtr serviceHandle, ServiceConfigInfoType dwInfoLevel, IntPtr lpInfo);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool ControlService(IntPtr serviceHandle, ServiceControlCommand dwControl, ref ServiceStatus lpServiceStatus);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr serviceHandle, ref ServiceStatus lpServiceStatus);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool DeleteService(IntPtr serviceHandle);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr serviceControlManagerHandle);
        #endregion
    }
}
