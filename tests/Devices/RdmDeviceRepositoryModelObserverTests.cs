using System;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.DistributedData;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Model.Devices;
using Torverex.Model.Devices.Rdm;
using Torverex.Sympholight.Rdm;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class RdmDeviceRepositoryModelObserverTests
  {
    private static RdmDeviceDescriptor Descriptor()
      => new RdmDeviceDescriptor(new DeviceInfoData { DmxFootprint = 1 }, 1, "Spot", "Maker", "1.0", new SensorDefinitionData[0], null, null, null, new short?[0]);

    [Fact]
    public void RepositoryFollowsRemovalFromTheModelAndManagerClear()
    {
      var runTimeModel = new RdmRunTimeModel(null);
      var modelManager = new RdmModelManager(new RdmDesignTimeModel(), runTimeModel);
      var devicesManager = new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.Threading.ISynchronizationTarget>(), DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.ISympholightConfigurationInternal>());
      using var rdmManager = new SympholightRdmManager(modelManager, devicesManager);
      using var services = Torverex.Tests.Backend.BackendTests.BuildBackendServices();
      var pool = (InstanceRepositoryPool)services.GetService(typeof(InstanceRepositoryPool));
      var configured = (ConfiguredDeviceRepository)services.GetService(typeof(Torverex.Sympholight.PublicApi.Devices.EditableConfiguredDeviceRepository));
      var repository = new RdmDeviceRepositorySympholight(pool, configured, new FunctionRepository[0]);
      using var observer = new RdmDeviceRepositoryModelObserver(runTimeModel, rdmManager, repository);

      var id = new RdmModelElementId(Guid.NewGuid(), RdmModelElementTarget.RootDevice) { PortId = 0, ManufacturerId = 5852, DeviceId = 7 };
      var fixture = id.ToFixtureIdentifier().Value;

      repository.AddRdmDevice(fixture, Descriptor());
      Assert.True(repository.IsKnownDevice(fixture));
      runTimeModel.AddTopologyElement(new RdmTopologyElement(id, DateTime.Now, runTimeModel));
      runTimeModel.RemoveTopologyElement(id);
      Assert.False(repository.IsKnownDevice(fixture));

      repository.AddRdmDevice(fixture, Descriptor());
      rdmManager.Clear();
      Assert.False(repository.IsKnownDevice(fixture));
    }
  }
}
