using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Torverex.Contracts.Internal;
using Torverex.Devices.Configuration;
using Torverex.Devices.Description;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.DistributedData;
using Torverex.DistributedData.NetFramework;
using Torverex.Sympholight.Devices;
using Torverex.Sympholight.PublicApi.Devices;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// 001 mirrors the show's configured devices into the core's pool; the devices route of the
  /// backend lists the repository of that name (here on the same pool; between the core and the
  /// backend the DataHub carries it, see CoreDataHubConnectionTests).
  /// </summary>
  // the Sympl node types of the system model take their bus interface types and settings from the static IoC container that IoC tests rebuild and dispose
  [Collection("IoC")]
  public class ConfiguredDeviceMirrorTests
  {
    [Fact]
    public void ControllerOfTheShowIsListedByTheDevicesRouteUntilItIsDeleted()
    {
      using var pool = new DataHubClient(DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
      var model = new SystemModel();
      var devicesManager = new A.DevicesManager(model, null, DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
      var repository = new ConfiguredDeviceRepositorySympholight(pool, new FunctionRepository[0], devicesManager);
      var observer = new ConfiguredDeviceSystemModelObserver(model, repository, devicesManager);
      observer.Activate();
      try
      {
        var id = Guid.NewGuid();
        var device = model.Create(SymplNodeTypes.SymplDmx, id);

        string listed = GetDevices(pool);
        Assert.Contains("\"identifier\": \"" + id + "\"", listed);
        Assert.Contains("\"type\": \"SYMPL dmx Node\"", listed);
        Assert.False(pool.IsConnected);

        model.Delete(device);
        Assert.DoesNotContain(id.ToString(), GetDevices(pool));
      }
      finally
      {
        observer.Deactivate();
      }
    }

    /// <summary>
    /// A unique ID set on the controller's Sympl bus interface gives the mirrored device its live identifier, the MAC that the ID
    /// carries.
    /// </summary>
    [Fact]
    public void UniqueIdSetOnTheBusInterfaceBecomesTheLiveIdentifier()
    {
      using var pool = new DataHubClient(DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
      var model = new SystemModel();
      var devicesManager = new A.DevicesManager(model, null, DevicesManagerTests.DefaultProxy.Create<ISympholightConfigurationInternal>());
      devicesManager.RegisterAdapter(new SymplInterfaceHandler(devicesManager, new DevicesManagerTests.InlineTarget()));
      var repository = new ConfiguredDeviceRepositorySympholight(pool, new FunctionRepository[0], devicesManager);
      var observer = new ConfiguredDeviceSystemModelObserver(model, repository, devicesManager);
      observer.Activate();
      try
      {
        var id = Guid.NewGuid();
        var device = model.Create(SymplNodeTypes.SymplDmx, id);

        device.FindSoleInterface(SymplBusInterface.Type).SetAttributeValue(SymplBusInterface.AttributeUniqueId, new Guid("00000000-0000-0000-0011-223344556677"));
        Assert.Equal("001122334455", repository.Objects.Single(d => d.Identifier == id.ToString()).LiveDeviceIdentifier.Value);
      }
      finally
      {
        observer.Deactivate();
      }
    }

    private static string GetDevices(InstanceRepositoryPool pool)
    {
      var body = new MemoryStream();
      var context = new DefaultHttpContext();
      context.Response.Body = body;
      var controller = new DevicesController(pool) { ControllerContext = new ControllerContext { HttpContext = context } };
      Assert.IsType<OkResult>(controller.GetDevices());
      context.Response.BodyWriter.FlushAsync().AsTask().Wait(5000);
      return Encoding.UTF8.GetString(body.ToArray());
    }
  }
}
