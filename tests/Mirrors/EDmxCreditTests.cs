using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Torverex.Base;
using Torverex.DistributedData;
using Torverex.Sympholight.EDmx;
using Torverex.Tests.Host;
using Xunit;

namespace Torverex.Tests.Mirrors
{
    [Collection("IoC")]
    public class EDmxCreditTests
    {
        [Fact]
        public void UnlicensedUniversesGetNoDmxCredit()
        {
            IoC.BootstrapApplication();
            try
            {
                using var provider = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().Build());
                var pool = provider.GetRequiredService<InstanceRepositoryPool>();
                using var creditManager = new CreditManager();
                var repository = new ArtNetUniverseRepositorySympholight(pool, creditManager, new FunctionRepository[0]);

                repository.CreateUniverse(repository.GetNextFreeUniverseNumber(), Guid.NewGuid(), IPAddress.Parse("10.0.0.1"), true);
                repository.CreateUniverse(repository.GetNextFreeUniverseNumber(), Guid.NewGuid(), IPAddress.Parse("10.0.0.2"), false);

                Assert.Equal(2, repository.Objects.Count);
                Assert.True(repository.IsDirty);
                Assert.Equal(0, creditManager.ExistingCredits);
                Assert.Equal(0, creditManager.CreditsInUse);
                Assert.Equal(1, creditManager.AdditionalCreditsNeeded);
                Assert.All(repository.Objects, u => Assert.False(u.HasCredit));
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void CreditsOfTheLicenceGoToTheLowestUniverseNumbers()
        {
            IoC.BootstrapApplication();
            try
            {
                using var provider = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().Build());
                var pool = provider.GetRequiredService<InstanceRepositoryPool>();
                using var creditManager = new CreditManager();
                var repository = new ArtNetUniverseRepositorySympholight(pool, creditManager, new FunctionRepository[0]);
                repository.CreateUniverse(5, Guid.NewGuid(), IPAddress.Parse("10.0.0.5"), true);
                repository.CreateUniverse(2, Guid.NewGuid(), IPAddress.Parse("10.0.0.2"), true);

                // The credit count comes from the licence through the settings; one credit here.
                IoC.Get<DmxCreditSettings>().DmxCredits = 1;

                Assert.Equal(1, creditManager.CreditsInUse);
                Assert.Equal(1, creditManager.AdditionalCreditsNeeded);
                Assert.Equal(0, creditManager.FreeCredits);
                Assert.Equal(new[] { 2 }, repository.Objects.Where(u => u.HasCredit).Select(u => u.UniverseId.Value));
            }
            finally
            {
                IoC.Dispose();
            }
        }
            [Fact]
        public void UnlicensedStreamingAcnUniversesGetNoDmxCredit()
        {
            IoC.BootstrapApplication();
            try
            {
                using var provider = DistributedRepositoryTests.BuildPoolServices(new ConfigurationBuilder().Build());
                var pool = provider.GetRequiredService<InstanceRepositoryPool>();
                using var creditManager = new CreditManager();
                var repository = new StreamingAcnUniverseRepositorySympholight(pool, creditManager, new FunctionRepository[0]);

                // sACN universe numbers start at 1.
                Assert.Equal(1, repository.GetNextFreeUniverseNumber());
                repository.CreateUniverse(1, Guid.NewGuid(), null, true);

                var universe = Assert.Single(repository.Objects);
                Assert.True(universe.IsCreditEnabled);
                Assert.False(universe.HasCredit);
                Assert.Equal(1, creditManager.AdditionalCreditsNeeded);
                Assert.Equal(2, repository.GetNextFreeUniverseNumber());
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
