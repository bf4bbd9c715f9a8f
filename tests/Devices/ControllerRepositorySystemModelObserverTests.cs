using System;
using System.Linq;
using Autofac;
using log4net;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Contracts.Internal.TypeDefinitions;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Repository;
using Xunit;

namespace Torverex.Tests.Devices
{
  using Controller = Torverex.Devices.Repository.Controller;

  /// <summary>
  /// Registers what 025's DevicesModule and the core's module give the observer while they are not in the build.
  /// </summary>
  public sealed class ControllerRepositoryObserverTestModule : Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      builder.RegisterType<RepositoryUniverseMapping>().SingleInstance().IfNotRegistered(typeof(RepositoryUniverseMapping));
      builder.RegisterType<ControllerFactory>().As<IStoredObjectFactory<Controller>>().SingleInstance()
        .IfNotRegistered(typeof(IStoredObjectFactory<Controller>));
      builder.RegisterType<ControllerRepository>().SingleInstance().IfNotRegistered(typeof(ControllerRepository));
      // the store's connector logs through the logger the core's module gives it
      builder.Register(c => LogManager.GetLogger(typeof(ControllerRepositoryObserverTestModule))).As<ILog>().IfNotRegistered(typeof(ILog));
    }
  }

  /// <summary>
  /// The controller repository follows the system model through ControllerRepositorySystemModelObserver,
  /// over the key-value store on the redis-server at 127.0.0.1:6379.
  /// </summary>
  [Collection("IoC")]
  public class ControllerRepositorySystemModelObserverTests
  {
    private static object Read(System.Collections.Generic.Dictionary<string, byte[]> fields, string property)
    {
      byte[] field = fields[Controller.DefaultNamespace + ":" + property];
      IoC.Get<ITypeAnalyzer>().GetType((char)field[0], field, 1, out object value);
      return value;
    }

    [Fact]
    public void ControllerAddedToTheSystemModelIsMirroredIntoTheRepositoryAndDeletedWithIt()
    {
      LogRepositories.Ensure("Logger");
      IoC.BootstrapApplication();
      ControllerRepositorySystemModelObserver observer = null;
      try
      {
        var configuration = IoC.Get<ISympholightConfigurationInternal>();
        configuration.DatabaseAddress = "127.0.0.1";
        configuration.DatabasePort = 6379;
        IoC.Get<IStoredRepositoryAccessor>();
        IoC.Get<ISubscriptionObserver>();
        Assert.True(IoC.Get<IDataStoreConnector>().Connect() & IoC.Get<IPublishSubscribeConnector>().Connect());

        var model = new SystemModel();
        observer = new ControllerRepositorySystemModelObserver(model);
        observer.Activate();
        var repository = IoC.Get<ControllerRepository>();

        Guid id = Guid.NewGuid();
        string identifier = RepositoryIdHelper.GetIdentifierStringFromGuid(id);
        ISystemDevice device = model.Create(SymplNodeTypes.SymplDmx, id);
        Assert.True(repository.TryGet(identifier, out Controller controller));
        Assert.IsType<SymplBrisaBexler>(controller);

        // the unique id of the Sympl interface becomes the controller's address
        Guid uniqueId = Guid.NewGuid();
        device.FindSoleInterface(SymplBusInterface.Type).SetAttributeValue(SymplBusInterface.AttributeUniqueId, uniqueId);
        var fields = IoC.Get<IKeyValueStoreAccessor<string>>().GetAllFromHashSet("obj:" + repository.RepositoryIdentifier + ":" + identifier)
          .ToDictionary(x => x.Key, x => x.Value);
        object mac = Read(fields, Controller.MacProperty);
        Assert.Equal(uniqueId.ToString("N").ToUpperInvariant(), mac);
        // an output without a universe is stored as universe -1
        Assert.Equal(-1L, Read(fields, Controller.UniverseIdProperty + "0"));

        model.Delete(device);
        Assert.False(repository.TryGet(identifier, out _));

        // a type that the observer names but the controller factory cannot build is left out
        Guid essential = Guid.NewGuid();
        model.Create(SymplNodeTypes.SymplEssential, essential);
        Assert.False(repository.TryGet(RepositoryIdHelper.GetIdentifierStringFromGuid(essential), out _));
      }
      finally
      {
        observer?.Deactivate();
        IoC.Dispose();
      }
    }
  }
}
