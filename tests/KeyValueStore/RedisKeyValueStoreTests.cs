using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Autofac;
using log4net;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Sympholight.RedisKeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.StageSetDefinitions;
using Xunit;

namespace Torverex.Tests.KeyValueStore
{
  /// <summary>
  /// Runs the key-value store of part 029 against the redis-server on 127.0.0.1:6379, each
  /// connection in its own container built from RedisKeyValueStoreModule as the core builds it.
  /// </summary>
  public class RedisKeyValueStoreTests
  {
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Configuration with only the database settings that the connector reads.
    /// </summary>
    public class DatabaseConfiguration : DispatchProxy
    {
      public int Port = 6379;

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        switch (targetMethod.Name)
        {
          case "get_DatabaseAddress": return "127.0.0.1";
          case "get_DatabasePort": return Port;
          case "get_DatabaseUseSsl": return false;
          case "GetDatabasePassword": return null;
        }
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
          ? Activator.CreateInstance(targetMethod.ReturnType) : null;
      }
    }

    /// <summary>
    /// Data store holding the single string key "k" with the value "v".
    /// </summary>
    public class OneKeyDataStore : DispatchProxy, IKeyValueStoreEntry<string>, ILazyValue<string>
    {
      public string Key => "k";
      ILazyValue<string> IKeyValueStoreEntry<string>.Value => this;
      string ILazyValue<string>.Value => "v";

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        switch (targetMethod.Name)
        {
          case "GetNumberOfKeys": return 1;
          case "GetRange": args[2] = new IKeyValueStoreEntry<string>[] { this }; return 0UL;
        }
        throw new NotSupportedException(targetMethod.Name);
      }
    }

    private sealed class TestObject : StoredObject
    {
      public TestObject(IStoredRepositoryAccessor database, IStoredPropertyFactory propertyFactory, string repository, string type, string identifier)
        : base(database, propertyFactory, repository, type, identifier)
      {
      }

      public override void Initialize()
      {
      }

      public override void OnObjectCommand(string command)
      {
      }
    }

    /// <summary>
    /// Records the repository messages that reach it.
    /// </summary>
    private sealed class RecordingObserver : IRepositorySubscriptionObserver
    {
      public readonly List<string> Events = new List<string>();
      public readonly ManualResetEventSlim Committed = new ManualResetEventSlim();

      public RecordingObserver(string repository) { RepositoryIdentifier = repository; }

      public string RepositoryIdentifier { get; }
      public bool IsDatabaseManaged => true;

      private void Add(string e) { lock (Events) { Events.Add(e); } }

      public void OnClear() => Add("clear");
      public void OnPropertyChangeCommit() { Add("commit"); Committed.Set(); }
      public void OnObjectCreated(string type, string objectIdentifier) => Add($"new {type} {objectIdentifier}");
      public void OnObjectDeleted(string objectIdentifier) => Add($"del {objectIdentifier}");
      public void OnObjectCommand(string objectIdentifier, string command) => Add($"cmd {objectIdentifier} {command}");
      public void OnPropertyChanging(string o, string n, string p, string value) => Add($"upd {o} {n} {p} {value}");
      public void OnPropertyChanging(string o, string n, string p, bool value) => Add($"upd {o} {n} {p} {value}");
      public void OnPropertyChanging(string o, string n, string p, long value) => Add($"upd {o} {n} {p} {value}");
      public void OnPropertyChanging(string o, string n, string p, double value) => Add($"upd {o} {n} {p} {value}");
      public void OnPropertyChanging(string o, string n, string p, byte[] value) => Add($"upd {o} {n} {p} {BitConverter.ToString(value)}");
      public void OnPropertyDeleting(string o, string n, string p) => Add($"deleted {o} {n} {p}");
      public void OnPropertySetValueChanging(string o, string n, string s, string value) => Add($"sad {o} {n} {s} {value}");
      public void OnPropertySetValueChanging(string o, string n, string s, bool value) => Add($"sad {o} {n} {s} {value}");
      public void OnPropertySetValueChanging(string o, string n, string s, long value) => Add($"sad {o} {n} {s} {value}");
      public void OnPropertySetValueChanging(string o, string n, string s, double value) => Add($"sad {o} {n} {s} {value}");
      public void OnPropertySetValueChanging(string o, string n, string s, byte[] value) => Add($"sad {o} {n} {s} {BitConverter.ToString(value)}");
      public void OnPropertySetValueDeleting(string o, string n, string s, string value) => Add($"srm {o} {n} {s} {value}");
      public void OnPropertySetValueDeleting(string o, string n, string s, bool value) => Add($"srm {o} {n} {s} {value}");
      public void OnPropertySetValueDeleting(string o, string n, string s, long value) => Add($"srm {o} {n} {s} {value}");
      public void OnPropertySetValueDeleting(string o, string n, string s, double value) => Add($"srm {o} {n} {s} {value}");
      public void OnPropertySetValueDeleting(string o, string n, string s, byte[] value) => Add($"srm {o} {n} {s} {BitConverter.ToString(value)}");
    }

    /// <summary>
    /// Builds one connection's container and resolves the services that listen to the connect
    /// events before connecting, as the core's DistributedLightingSystem does.
    /// </summary>
    private static IContainer Connect(int port = 6379, bool expectConnected = true, Action<IContainer> beforeConnect = null)
    {
      var builder = new ContainerBuilder();
      builder.RegisterModule<RedisKeyValueStoreModule>();
      var configuration = DispatchProxy.Create<ISympholightConfigurationInternal, DatabaseConfiguration>();
      ((DatabaseConfiguration)(object)configuration).Port = port;
      builder.RegisterInstance(configuration).As<ISympholightConfigurationInternal>();
      builder.RegisterInstance(LogManager.GetLogger(typeof(RedisKeyValueStoreTests))).As<ILog>();
      IContainer container = builder.Build();
      container.Resolve<IKeyValueStoreAccessor<string>>();
      container.Resolve<IStoredRepositoryAccessor>();
      container.Resolve<ISubscriptionObserver>();
      beforeConnect?.Invoke(container);
      bool connected = container.Resolve<IDataStoreConnector>().Connect() & container.Resolve<IPublishSubscribeConnector>().Connect();
      Assert.Equal(expectConnected, connected);
      return container;
    }

    private static object Read(IContainer container, IDictionary<string, byte[]> fields, string field)
    {
      byte[] value = fields[field];
      container.Resolve<ITypeAnalyzer>().GetType((char)value[0], value, 1, out object result);
      return result;
    }

    [Fact]
    public void StoredObjectIsReadBackAfterReconnecting()
    {
      string repository = "test" + Guid.NewGuid().ToString("N");
      Guid guid = Guid.NewGuid();
      using (IContainer writer = Connect())
      {
        var accessor = writer.Resolve<IStoredRepositoryAccessor>();
        var propertyFactory = writer.Resolve<IStoredPropertyFactory>();
        accessor.CreateObject(repository, "Fixture", "o1");
        var storedObject = new TestObject(accessor, propertyFactory, repository, "Fixture", "o1");
        Assert.True(storedObject.CreateNamespace(accessor, propertyFactory, writer.Resolve<IStoredPropertySetFactory>(), repository, "o1", "cfg", out IStoredPropertyNamespace ns));
        ns.CreateProperty(StoredPropertyType.Bool.Identifier, "bool", true);
        ns.CreateProperty(StoredPropertyType.Int.Identifier, "long", -42L);
        ns.CreateProperty(StoredPropertyType.Double.Identifier, "double", 2.5);
        ns.CreateProperty(StoredPropertyType.String.Identifier, "string", "text");
        ns.CreateProperty(StoredPropertyType.Binary.Identifier, "binary", new byte[] { 1, 2, 3 });
        ns.CreateProperty(StoredPropertyType.Guid.Identifier, "guid", guid.ToByteArray());
        ns.CreateProperty(StoredPropertyType.Mac.Identifier, "mac", PhysicalAddress.Parse("00-11-22-33-44-55").ToString());
        accessor.Commit(repository);
        writer.Resolve<IDataStoreConnector>().Close();
      }

      using (IContainer reader = Connect())
      {
        var store = reader.Resolve<IKeyValueStoreAccessor<string>>();
        Assert.True(store.HashFieldExists("typ:" + repository, "o1"));
        var fields = store.GetAllFromHashSet("obj:" + repository + ":o1").ToDictionary(x => x.Key, x => x.Value);
        Assert.Equal(true, Read(reader, fields, "cfg:bool"));
        Assert.Equal(-42L, Read(reader, fields, "cfg:long"));
        Assert.Equal(2.5, Read(reader, fields, "cfg:double"));
        Assert.Equal("text", Read(reader, fields, "cfg:string"));
        Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])Read(reader, fields, "cfg:binary"));
        Assert.Equal(guid, new Guid((byte[])Read(reader, fields, "cfg:guid")));
        Assert.Equal(PhysicalAddress.Parse("00-11-22-33-44-55"), PhysicalAddress.Parse((string)Read(reader, fields, "cfg:mac")));
        reader.Resolve<IStoredRepositoryAccessor>().DeleteObject(repository, "o1");
      }
    }

    [Fact]
    public void ChangesReachSubscriberOnOtherConnection()
    {
      string repository = "test" + Guid.NewGuid().ToString("N");
      var observer = new RecordingObserver(repository);
      // Repositories register their observers before the connection is made; connecting
      // subscribes their pattern channels.
      using (IContainer subscriber = Connect(beforeConnect: c => c.Resolve<ISubscriptionObserver>().RegisterRepositoryObserver(observer)))
      using (IContainer publisher = Connect())
      {

        var accessor = publisher.Resolve<IStoredRepositoryAccessor>();
        accessor.CreateObject(repository, "Fixture", "o1");
        accessor.SetProperty(repository, "o1", "cfg", "level", 7L);
        accessor.SetProperty(repository, "o1", "cfg", "name", "L");
        accessor.AddValueToPropertySet(repository, "o1", "cfg", "tags", "red");
        accessor.RemoveValueFromPropertySet(repository, "o1", "cfg", "tags", 3.5);
        accessor.DeleteProperty(repository, "o1", "cfg", "name");
        accessor.DeleteObject(repository, "o1");
        accessor.Commit(repository);

        Assert.True(observer.Committed.Wait(Wait), string.Join("; ", observer.Events));
        Assert.Equal(new[]
        {
          "new Fixture o1", "upd o1 cfg level 7", "upd o1 cfg name L", "sad o1 cfg tags red",
          "srm o1 cfg tags 3.5", "deleted o1 cfg name", "del o1", "commit"
        }, observer.Events);
      }
    }

    [Fact]
    public void RepositoryRegisteredAfterConnectingReceivesChanges()
    {
      string repository = "test" + Guid.NewGuid().ToString("N");
      var observer = new RecordingObserver(repository);
      using (IContainer subscriber = Connect())
      using (IContainer publisher = Connect())
      {
        // A repository made while the store is connected registers its observer on the running
        // connection, which subscribes its channel there.
        subscriber.Resolve<ISubscriptionObserver>().RegisterRepositoryObserver(observer);

        var accessor = publisher.Resolve<IStoredRepositoryAccessor>();
        accessor.CreateObject(repository, "Fixture", "o1");
        accessor.Commit(repository);

        Assert.True(observer.Committed.Wait(Wait), string.Join("; ", observer.Events));
        Assert.Equal(new[] { "new Fixture o1", "commit" }, observer.Events);
        accessor.DeleteObject(repository, "o1");
      }
    }

    [Fact]
    public void EngineConfigurationChangeIsSeenOnOtherSide()
    {
      var id = new EngineInstanceId(Guid.NewGuid().ToString("N"));
      using (IContainer engine = Connect())
      using (IContainer editor = Connect())
      {
        IEngineConfiguration engineSide = engine.Resolve<IEngineConfigurationBuilder>().BuildConfiguration(id);
        engine.Resolve<ISubscriptionObserver>().RegisterConfigurationObserver(id, (IConfigurationSubscriptionObserver)engineSide);
        IEngineConfiguration editorSide = editor.Resolve<IEngineConfigurationBuilder>().BuildConfiguration(id);

        editorSide.SetProperty(EngineConfigurationProperties.FrameRatePropertyIdentifier, 25.0);
        editorSide.SetProperty(EngineConfigurationProperties.MinimumLogLevelPropertyIdentifier, "debug", true);

        var watch = Stopwatch.StartNew();
        double frameRate = 0;
        string level = null;
        while (watch.Elapsed < Wait
          && !(engineSide.GetActivePropertyValue(EngineConfigurationProperties.FrameRatePropertyIdentifier, out frameRate) && frameRate == 25.0
            && engineSide.GetActivePropertyValue(EngineConfigurationProperties.MinimumLogLevelPropertyIdentifier, out level) && level == "debug"))
        {
          Thread.Sleep(20);
        }
        Assert.Equal(25.0, frameRate);
        Assert.Equal("debug", level);
        Assert.True(engine.Resolve<IGlobalEngineConfiguration>().GetProperty(EngineConfigurationProperties.MinimumLogLevelPropertyIdentifier, out string global));
        Assert.Equal("debug", global);
        editorSide.DeleteProperty(EngineConfigurationProperties.MinimumLogLevelPropertyIdentifier, true);
      }
    }

    [Fact]
    public void StoreIsUsableAfterClosingAndConnectingAgain()
    {
      string key = "test" + Guid.NewGuid().ToString("N");
      using (IContainer container = Connect())
      {
        var connector = container.Resolve<IDataStoreConnector>();
        connector.Close();
        Assert.True(connector.Connect());
        var store = container.Resolve<IKeyValueStoreAccessor<string>>();
        store.Add(key, "value");
        Assert.True(store.TryGetValue(key, out string value));
        Assert.Equal("value", value);
        store.Remove(key);
      }
    }

    [Fact]
    public void CopyToFillsKeyValuePairArray()
    {
      var builder = new ContainerBuilder();
      builder.RegisterModule<RedisKeyValueStoreModule>();
      builder.RegisterInstance(DispatchProxy.Create<IDataStore, OneKeyDataStore>()).As<IDataStore>();
      using (IContainer container = builder.Build())
      {
        var pairs = new KeyValuePair<string, string>[2];
        container.Resolve<IKeyValueStoreAccessor<string>>().CopyTo(pairs, 1);
        Assert.Equal(new KeyValuePair<string, string>("k", "v"), pairs[1]);
      }
    }

    [Fact]
    public void ClearedSetLeavesNoUncommittedValueInTheStore()
    {
      string repository = "test" + Guid.NewGuid().ToString("N");
      using (IContainer container = Connect())
      {
        var accessor = container.Resolve<IStoredRepositoryAccessor>();
        var store = container.Resolve<IKeyValueStoreAccessor<string>>();
        var tags = new StringStageSet(accessor, repository, "o1", "cfg", "tags");
        var levels = new LongStageSet(accessor, repository, "o1", "cfg", "levels");
        tags.Add("red");
        levels.Add(5);
        tags.Clear();
        levels.Clear();
        tags.Commit();
        levels.Commit();

        Assert.Empty(tags.GetActiveSet());
        Assert.False(store.SetContains("set:" + repository + ":o1:cfg:tags", "!red"));
        Assert.False(store.SetContains("set:" + repository + ":o1:cfg:levels", "$\u0005\0\0\0\0\0\0\0"));
        accessor.DeleteObject(repository, "o1");
      }
    }

    [Fact]
    public void ConnectWithoutServerReportsFailure()
    {
      var watch = Stopwatch.StartNew();
      using (IContainer container = Connect(6390, false))
      {
        Assert.False(container.Resolve<IDataStoreConnector>().IsDataStoreClientConnected);
        Assert.False(container.Resolve<IPublishSubscribeConnector>().IsPublishSubscribeServiceConnected);
      }
      Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), watch.Elapsed.ToString());
    }
  }
}
