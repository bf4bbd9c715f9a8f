/*
 * Registers the common provider as the ISystemInformationProvider singleton and only sets the CPU
 * model to an empty string, so CPU speed, load and memory stay 0.
 */
using Torverex.Fundamentals.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Torverex.Fundamentals.Information;

[SingletonService(true, typeof(ISystemInformationProvider))]
internal sealed class FallbackSystemInformationProvider : CommonSystemInformationProvider {
    public FallbackSystemInformationProvider(IOptionsMonitor<InstanceOptions> instanceOptions, IInstanceInformationProvider instanceInformationProvider) : base(instanceOptions, instanceInformationProvider) {
        CpuModelName = string.Empty;
    }
}
