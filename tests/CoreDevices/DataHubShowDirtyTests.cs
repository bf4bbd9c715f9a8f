using System.Reflection;
using Torverex.Contracts.Internal;
using Torverex.DistributedData;
using Torverex.DistributedData.NetFramework;
using Torverex.Sympholight.PublicApi.Locations;
using Torverex.Tests.Host;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// The core's pool is the editable model of the repositories saved with the show
  /// (PersistentDistributedDataWriter): only their local changes make the show dirty, not the
  /// mirrors' repositories, nor a show load.
  /// </summary>
  public class DataHubShowDirtyTests
  {
    [Fact]
    public void OnlyChangesOfRepositoriesSavedWithTheShowMakeItDirty()
    {
      var configuration = DispatchProxy.Create<ISympholightConfigurationInternal, CoreDataHubConnectionTests.HubConfiguration>();
      using var pool = new DataHubClient(configuration);
      var lamps = new LampRepository(pool, Array.Empty<FunctionRepository>());
      var locations = new LocationRepository(pool, Array.Empty<FunctionRepository>());

      // as a show load puts the saved objects back
      locations.CreateLocation(new LocationInfo { Name = "Hall" });
      pool.EnumerateObjectListLocally(locations, out var types, out var ids, out var properties);
      pool.IsDirty = false;
      pool.DistributeObjectListSync("Locations", LocationRepository.CurrentVersion, true, types, ids, properties);
      Assert.False(pool.IsDirty);

      lamps.CreateObject("Lamp", "hall");
      Assert.False(pool.IsDirty);

      locations.CreateLocation(new LocationInfo { Name = "Stairs" });
      Assert.True(pool.IsDirty);
    }
  }
}
