using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Torverex.Fundamentals.DependencyInjection;
using Xunit;

namespace Torverex.Tests.Host
{
    public interface IScanProbe
    {
    }

    [SingletonService(typeof(IScanProbe))]
    public sealed class ScanProbe : IScanProbe
    {
    }

    [SingletonService(true, typeof(IScanProbe))]
    public sealed class FallbackScanProbe : IScanProbe
    {
    }

    public interface IFallbackOnlyProbe
    {
    }

    [SingletonService(true, typeof(IFallbackOnlyProbe))]
    public sealed class FallbackOnlyProbe : IFallbackOnlyProbe
    {
    }

    [SingletonService]
    [RequireOption("ScanProbe:Extra")]
    public sealed class OptionalScanProbe
    {
    }

    [SingletonService]
    [RequireOption("ScanProbe:Mode", "fast")]
    public sealed class FastModeScanProbe
    {
    }

    [SingletonService]
    [RequirePlatform(PlatformID.Win32NT)]
    public sealed class WindowsOnlyScanProbe
    {
    }

    [SingletonService]
    [HostedService]
    public sealed class HostedScanProbe : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    [OptionBinding("ScanProbe")]
    public sealed class ScanProbeOptions
    {
        public string Mode { get; set; }
    }

    public class ServiceConfiguratorTests
    {
        private static ServiceProvider Scan(Dictionary<string, string> settings)
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
            var services = new ServiceCollection();
            ServiceConfigurator.CollectAndAddAll(configuration, services, new[] { typeof(ServiceConfiguratorTests).Assembly });
            return services.BuildServiceProvider();
        }

        [Fact]
        public void ScanRegistersAttributedClassesAndSkipsUnmetRequirements()
        {
            using var provider = Scan(new Dictionary<string, string> { ["ScanProbe:Mode"] = "slow" });

            // the fallback yields to the regular registration; a fallback alone is registered
            Assert.IsType<ScanProbe>(provider.GetRequiredService<IScanProbe>());
            Assert.Single(provider.GetServices<IScanProbe>());
            Assert.IsType<FallbackOnlyProbe>(provider.GetRequiredService<IFallbackOnlyProbe>());

            // the hosted service is the singleton instance
            Assert.Same(provider.GetRequiredService<HostedScanProbe>(), provider.GetServices<IHostedService>().OfType<HostedScanProbe>().Single());

            Assert.Equal("slow", provider.GetRequiredService<IOptions<ScanProbeOptions>>().Value.Mode);

            Assert.Null(provider.GetService<OptionalScanProbe>());
            Assert.Null(provider.GetService<FastModeScanProbe>());
            Assert.Null(provider.GetService<WindowsOnlyScanProbe>());
        }

        [Fact]
        public void RequireOptionIsMetByKeyOrValue()
        {
            using var provider = Scan(new Dictionary<string, string> { ["ScanProbe:Extra:IsEnabled"] = "true", ["ScanProbe:Mode"] = "FAST" });

            Assert.NotNull(provider.GetService<OptionalScanProbe>());
            Assert.NotNull(provider.GetService<FastModeScanProbe>());
        }

        [Fact]
        public void OpenApiOptionsHoldTheTitleAndDocumentationFileOfTheirSection()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["OpenApi:Title"] = "Show API", ["OpenApi:XmlDocumentationFile"] = "Api.xml" }).Build();

            var options = configuration.GetSection(Torverex.HostedService.OpenApiOptions.Position).Get<Torverex.HostedService.OpenApiOptions>();

            Assert.Equal("Show API", options.Title);
            Assert.Equal("Api.xml", options.XmlDocumentationFile);
        }
    }
}
