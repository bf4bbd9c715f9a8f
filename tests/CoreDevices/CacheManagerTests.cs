using SympholightCore.Cache;
using SympholightCore.Cache.DeviceAccessBlock;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// Named caches written by CacheManager as "&lt;identifier&gt;.xml" and read back by the next
  /// instance.
  /// </summary>
  public class CacheManagerTests : IDisposable
  {
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "torverex-cache-" + Guid.NewGuid());

    public void Dispose()
    {
      if (Directory.Exists(_directory))
      {
        Directory.Delete(_directory, true);
      }
    }

    [Fact]
    public void DirtyCacheIsSavedAndLoadedByTheNextManager()
    {
      Guid block = Guid.NewGuid();
      using (var manager = new CacheManager(_directory))
      {
        var cache = new DeviceAccessBlockEditableCache(manager, "DeviceAccess");
        cache.UpdateDataCacheElement(block, "Temperature", "21.5");
        cache.UpdateDataCacheElement(block, "Humidity", "40");

        manager.WriteAllCachesToDisk();

        Assert.True(File.Exists(Path.Combine(_directory, "DeviceAccess.xml")));
      }

      using (var manager = new CacheManager(_directory))
      {
        var cache = new DeviceAccessBlockEditableCache(manager, "DeviceAccess");
        IReadOnlyDictionary<string, string> content = cache.GetDataCacheContent(block);

        Assert.NotNull(content);
        Assert.Equal("21.5", content["Temperature"]);
        Assert.Equal("40", content["Humidity"]);
      }
    }

    [Fact]
    public void ClearedCacheLosesItsFileAndSameIdentifierIsRefused()
    {
      using var manager = new CacheManager(_directory);
      var cache = new DeviceAccessBlockEditableCache(manager, "DeviceAccess");
      cache.UpdateDataCacheElement(Guid.NewGuid(), "Level", "1");
      cache.WriteToDisk();
      string file = Path.Combine(_directory, "DeviceAccess.xml");
      Assert.True(File.Exists(file));

      cache.Clear();

      Assert.False(File.Exists(file));
      Assert.Throws<ArgumentException>(() => new DeviceAccessBlockEditableCache(manager, "DeviceAccess"));
    }
  }
}
