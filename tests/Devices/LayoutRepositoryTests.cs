using System.Collections.Generic;
using System.Linq;
using Autofac;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Devices.Repository;
using Torverex.Sympholight.RedisKeyValueStore;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class LayoutRepositoryTests
  {
    private sealed class Layouts2D : IStoredObjectFactory<Layout>
    {
      public Layout CreateObject(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, IStoredPropertySetFactory propertySetFactory, string repositoryIdentifier, string type, string identifier)
        => type == LayoutTypes.LAYOUT_2D ? new Layout2D(database, propertyFactory, propertySetFactory, repositoryIdentifier, identifier) : null;
    }

    [Fact]
    public void LayoutsAreStoredWithNameAndGroupsAndUnknownTypesAreNotCreated()
    {
      var builder = new ContainerBuilder();
      builder.RegisterModule<RedisKeyValueStoreModule>();
      using var container = builder.Build();
      var (accessor, store) = CallRecorder.Create<IStoredRepositoryAccessor>();
      var (observer, _) = CallRecorder.Create<ISubscriptionObserver>();
      var repository = new LayoutRepository(accessor, container.Resolve<IStoredPropertyFactory>(),
        container.Resolve<IStoredPropertySetFactory>(), observer, new Layouts2D());

      Layout layout = repository.Create(LayoutTypes.LAYOUT_2D, "9", out bool created);
      Assert.True(created);
      Assert.IsType<Layout2D>(layout);
      Assert.Contains("CreateObject(Layout,Layout2D,9)", store.Calls);

      layout.Name = "Hall";
      Assert.Contains(store.Calls, c => c.StartsWith("SetProperty(Layout,9,") && c.EndsWith(",Hall)"));
      Assert.True(layout.AddGroups(new HashSet<long> { 4 }));
      Assert.Contains("AddValueToPropertySet(Layout,9," + Layout.DefaultNamespace + ",Groups,4)", store.Calls);

      Assert.Null(repository.Create("Layout5D", "10", out bool createdUnknown));
      Assert.False(createdUnknown);
      Assert.DoesNotContain(store.Calls, c => c.StartsWith("CreateObject(Layout,Layout5D"));
    }
  }
}
