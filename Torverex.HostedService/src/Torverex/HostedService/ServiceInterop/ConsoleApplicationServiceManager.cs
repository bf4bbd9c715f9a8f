/*
 * Lets the wrapped service run as a console application: Run hands it this manager and the
 * arguments, with true as the third flag.
 */
using System.Diagnostics.CodeAnalysis;


namespace Torverex.HostedService.ServiceInterop;


internal sealed class ConsoleApplicationServiceManager : IServiceManager
{
    private readonly IWin32Service _service;

        public ConsoleApplicationServiceManager([DisallowNull] IWin32Service service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        public bool ReportStatus(ServiceState state, int win32ExitCode, uint waitHint)
        {
            // Status reports always succeed and are not passed on.
            return true;
        }

        public void Run(string[] args)
        {
            _service?.Run(this, args, true);
        }
    }
