using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore;
using Torverex.Fundamentals.DependencyInjection;
using Xunit;

namespace Torverex.Tests.Host
{
    public interface ILampFunction
    {
    }

    public sealed class LampObject : DistributedObject, ILampFunction
    {
        public LampObject(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
            Level = RegisterProperty("Level", 0);
        }

        public IDistributedObjectProperty<int> Level { get; }
    }

    public sealed class LampFunctionRepository : FunctionRepository<ILampFunction>
    {
    }

    public sealed class LampRepository : DistributedRepository<LampObject>
    {
        public LampRepository(InstanceRepositoryPool pool, IEnumerable<FunctionRepository> functionRepositories)
            : base(pool, "Lamps", functionRepositories, false, 1)
        {
        }

        public List<string> Deleted { get; } = new List<string>();

        protected override LampObject Construct(string type, string identifier) => type == "Lamp" ? new LampObject(this, type, identifier) : null;

        protected override void OnObjectDeleted(LampObject oldObject) => Deleted.Add(oldObject.Identifier);
    }

    public class DistributedRepositoryTests
    {
        /// <summary>
        /// The pool as a service without DataHubClient settings gets it: the in-memory pool of 016.
        /// </summary>
        internal static ServiceProvider BuildPoolServices(IConfiguration configuration)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton(configuration);
            ServiceConfigurator.CollectAndAddAll(configuration, services, new[] { typeof(InstanceRepositoryPool).Assembly, typeof(DataHub).Assembly, typeof(ServiceConfigurator).Assembly });
            return services.BuildServiceProvider();
        }

        [Fact]
        public void CreateDeleteAndObjectsGoThroughThePool()
        {
            using var provider = BuildPoolServices(new ConfigurationBuilder().Build());
            var pool = provider.GetRequiredService<InstanceRepositoryPool>();
            var functions = new LampFunctionRepository();
            var repository = new LampRepository(pool, new FunctionRepository[] { functions });

            var first = repository.CreateObject("Lamp", "a");
            var second = repository.CreateObject("Lamp", "b");

            Assert.Same(first, repository.CreateObject("Lamp", "a"));
            Assert.Null(repository.CreateObject("Dimmer", "c"));
            Assert.Equal(new[] { "a", "b" }, repository.Objects.Select(o => o.Identifier));
            Assert.Same(second, repository["b"]);
            Assert.Same(repository, pool.GetRepository<LampRepository>());
            Assert.Equal(2, functions.Objects.Count);

            first.Level.Value = 42;
            first.Commit();
            Assert.Equal(42, first.Level.Value);

            repository.DeleteObject("a");
            Assert.Equal(new[] { "b" }, repository.Objects.Select(o => o.Identifier));
            Assert.Equal(new[] { "a" }, repository.Deleted);
            Assert.Same(second, Assert.Single(functions.Objects));

            repository.Clear();
            Assert.Empty(repository.Objects);
            Assert.Empty(functions.Objects);
        }

        [Fact]
        public void RemoteConfigurationIsWrittenToTheOverlayFile()
        {
            var directory = Path.Combine(Path.GetTempPath(), "torverex-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                File.WriteAllText(Path.Combine(directory, "Probe.json"), "{ \"Scheduler\": { \"IsEnabled\": false } }");
                var configuration = new ConfigurationBuilder().Add(new DistributedDataConfigurationSource(directory, "Probe.json")).Build();
                Assert.Equal("False", configuration["Scheduler:IsEnabled"], ignoreCase: true);

                using var provider = BuildPoolServices(configuration);
                var pool = provider.GetRequiredService<InstanceRepositoryPool>();
                pool.PublishConfigureInstance(Guid.Empty, null, "Scheduler:IsEnabled", false, new[] { "true" });
                pool.PublishConfigureInstance(Guid.NewGuid(), null, "Other:Key", false, new[] { "x" });

                Assert.Equal("true", configuration["Scheduler:IsEnabled"]);
                Assert.Null(configuration["Other:Key"]);

                var reread = new ConfigurationBuilder().Add(new DistributedDataConfigurationSource(directory, "Probe.json")).Build();
                Assert.Equal("true", reread["Scheduler:IsEnabled"]);

                pool.PublishResetInstanceConfiguration(Guid.Empty, null);
                Assert.Null(configuration["Scheduler:IsEnabled"]);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
