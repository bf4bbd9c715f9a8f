using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Devices.Repository;
using Torverex.Sympholight.RedisKeyValueStore;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>Records every call made on the interface it stands for (all void members).</summary>
  public class CallRecorder : DispatchProxy
  {
    public List<string> Calls { get; } = new List<string>();
    public List<object[]> Arguments { get; } = new List<object[]>();

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
      Calls.Add(targetMethod.Name + "(" + string.Join(",", args.Select(a => a?.ToString())) + ")");
      Arguments.Add(args);
      return null;
    }

    public static (T proxy, CallRecorder recorder) Create<T>()
    {
      T proxy = DispatchProxy.Create<T, CallRecorder>();
      return (proxy, (CallRecorder)(object)proxy);
    }
  }

  public class FixtureRepositoryTests
  {
    private static (FixtureRepository repository, CallRecorder store, CallRecorder subscriptions) NewRepository()
    {
      var builder = new ContainerBuilder();
      builder.RegisterModule<RedisKeyValueStoreModule>();
      using var container = builder.Build();
      var (accessor, store) = CallRecorder.Create<IStoredRepositoryAccessor>();
      var (observer, subscriptions) = CallRecorder.Create<ISubscriptionObserver>();
      var repository = new FixtureRepository(accessor, container.Resolve<IStoredPropertyFactory>(),
        container.Resolve<IStoredPropertySetFactory>(), observer, new FixtureFactory());
      return (repository, store, subscriptions);
    }

    [Fact]
    public void FixturesAreCreatedOnceWrittenToTheStoreAndDeleted()
    {
      var (repository, store, subscriptions) = NewRepository();

      Assert.Same(repository, subscriptions.Arguments.Single()[0]);

      Fixture fixture = repository.Create("fixture", "17", out bool created);
      Assert.True(created);
      Assert.Same(fixture, repository.Create("fixture", "17", out bool createdAgain));
      Assert.False(createdAgain);
      Assert.Equal(1, store.Calls.Count(c => c == "CreateObject(symplfixturerepository,fixture,17)"));

      fixture.Universe = 3;
      Assert.Contains("SetProperty(symplfixturerepository,17,symplfixture,symplfixtureuniverseproperty,3)", store.Calls);

      repository.CommitPendingChanges();
      Assert.Equal("Commit(symplfixturerepository)", store.Calls.Last());
      // the store publishes the change and the commit back to the repository
      repository.OnPropertyChanging("17", Fixture.DefaultNamespace, Fixture.UniverseProperty, 3L);
      repository.OnPropertyChangeCommit();
      Assert.Equal(3, fixture.Universe);

      Assert.True(repository.Delete("17"));
      Assert.False(repository.Delete("17"));
      Assert.False(repository.TryGet("17", out _));
      Assert.Contains("DeleteObject(symplfixturerepository,17)", store.Calls);
    }

    [Fact]
    public void ObjectsCreatedAndDeletedInTheStoreAreFollowedAndReported()
    {
      var (repository, store, _) = NewRepository();

      repository.OnObjectCreated("fixture", "5");
      Assert.True(repository.TryGet("5", out Fixture fromStore));
      Assert.DoesNotContain(store.Calls, c => c.StartsWith("CreateObject"));

      var (target, reported) = CallRecorder.Create<IStoredRepositoryAccessor>();
      repository.ReportAll(target);
      Assert.Equal(new[] { "CreateObject(symplfixturerepository,fixture,5)", "Commit(symplfixturerepository)" }, reported.Calls);

      repository.OnObjectDeleted("5");
      Assert.Empty(repository.GetAll());

      repository.Create("fixture", "6", out _);
      repository.Clear();
      Assert.Empty(repository.GetAll());
      Assert.Contains("DeleteAllObjects(symplfixturerepository)", store.Calls);
    }
  }
}
