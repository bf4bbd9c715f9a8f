using System.Reflection;
using System.Runtime.CompilerServices;
using SympholightCore.AppConfiguration;
using SympholightCore.Cache;
using SympholightCore.Cache.ValueBlock;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using Torverex.Contracts.Workflow;
using Torverex.Tests.Workflow;
using Xunit;

namespace Torverex.Tests.CoreDevices
{
  /// <summary>
  /// Job 6: a value block that stores every change writes its value into the cache that the core
  /// names for the value blocks ("ValueBlockCache", CoreLifetimeManager.InitializeAutomation), and
  /// the next start reads it back.
  /// </summary>
  [Collection("IoC")]
  public class ValueBlockCacheTests : IDisposable
  {
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "torverex-valuecache-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      if (Directory.Exists(_directory))
      {
        Directory.Delete(_directory, true);
      }
    }

    [Fact]
    public void ChangedValueIsSavedUnderTheCoresIdentifierAndReadBack()
    {
      var cacheManager = new CacheManager(_directory);
      // The factory reads the cache manager from the core's lifetime manager, which is not started here.
      var core = (CoreLifetimeManager)RuntimeHelpers.GetUninitializedObject(typeof(CoreLifetimeManager));
      typeof(CoreLifetimeManager).GetProperty("CacheManager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(core, cacheManager);
      var runtimeFactory = new ValueRuntimeBlockFactory(core) { CacheIdentifier = "ValueBlockCache" };

      Guid blockId;
      using (var host = new WorkflowTestHost((ValueDesignTimeBlockFactory.Instance, runtimeFactory)))
      {
        var block = host.Create(ValueBlock.Type);
        blockId = block.Id;
        block.GetProperty(ValueBlock.ActivatePersistence).Value = true;
        block.GetProperty(ValueBlock.StoreEveryValueChange).Value = true;
        WorkflowTestHost.WaitFor(() => host.Runtime.FindBlock(blockId)?.Properties.Any(p => p.Descriptor.Identifier == ValueBlock.StoreEveryValueChange.Identifier && true.Equals(p.Value)) == true);

        // A script sets the value as the scripting API does.
        ((IValueRuntimeBlock)host.Runtime.FindBlock(blockId)).SetValueAsDouble(7.5);
      }
      cacheManager.Dispose();

      Assert.True(File.Exists(Path.Combine(_directory, "ValueBlockCache.xml")));
      using (var next = new CacheManager(_directory))
      {
        var cache = new ValueBlockEditableCache(next, "ValueBlockCache");
        Assert.Equal(7.5, cache.GetDataCacheValue(blockId, out _));
      }
    }
  }
}
