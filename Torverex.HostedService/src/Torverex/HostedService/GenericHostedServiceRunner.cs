/*
 * Picks how a GenericHostedService, built from the given name, display name, description and
 * dependencies, is hosted. On Windows it goes to ServiceManager and elsewhere to
 * ConsoleApplicationServiceManager, and in both cases the command-line arguments are passed
 * straight to Run.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torverex.HostedService {
	public static class GenericHostedServiceRunner {
    public static void Run([DisallowNull] string[] args, [DisallowNull] string serviceName, [DisallowNull] string serviceDisplayName, string serviceDescription, string serviceDependencies = "") {
      if (OperatingSystem.IsWindows()) {
        Torverex.HostedService.ServiceInterop.ServiceManager serviceManager = new(new GenericHostedService(serviceName, serviceDisplayName, serviceDescription, serviceDependencies));
        serviceManager.Run(args);
			} else {
				Torverex.HostedService.ServiceInterop.ConsoleApplicationServiceManager serviceManager = new(new GenericHostedService(serviceName, serviceDisplayName, serviceDescription, serviceDependencies));
				serviceManager.Run(args);
			}
		}
	}
}
