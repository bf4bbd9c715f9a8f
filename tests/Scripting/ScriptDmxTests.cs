using Torverex.Contracts.Dmx;
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Sympholight.Scripting.Api;
using Xunit;

namespace Torverex.Tests.Scripting
{
  /// <summary>
  /// DMX through the script API (a base feature, open unlicensed): the universes are those of the render
  /// engine's merger, and channels a script sets are merged into the rendered frame until it stops them.
  /// </summary>
  [Collection("ScriptHost")]
  public class ScriptDmxTests
  {
    private readonly ScriptHostFixture _host;

    public ScriptDmxTests(ScriptHostFixture host)
    {
      _host = host;
    }

    private byte[] RenderBlackFrame()
    {
      var universe = new DmxOutputUniverse(null, 3, ScriptHostFixture.UniverseId);
      var topology = new DmxRendererConfiguration(new ChannelDataRenderer[0], new[] { universe });
      var state = new StageState();
      state.SetDetail(topology);
      state.SetDetail(new DmxRenderResult(topology));
      DmxRenderCompleteEventArgs sent = null;
      EventHandler<DmxRenderCompleteEventArgs> handler = (s, e) => sent = e;
      _host.DmxMerger.Rendered += handler;
      try
      {
        _host.DmxMerger.RenderOutput(state);
      }
      finally
      {
        _host.DmxMerger.Rendered -= handler;
      }
      Assert.NotNull(sent);
      return sent.Data[0];
    }

    [Fact]
    public void AScriptReadsTheUniversesAndItsChannelsAreMergedIntoTheOutputUntilStopped()
    {
      IDmxUniverse universe = Assert.Single(torverex.Dmx.Universes, u => u.Name == ScriptHostFixture.UniverseName);
      Assert.Equal(ScriptHostFixture.UniverseId, torverex.Dmx.GetUniverseIdByUniverseName(ScriptHostFixture.UniverseName));

      torverex.Dmx.StartDmxOutAtUniverse(universe.Name, new byte[] { 7, 8, 9 }, 0);
      Assert.Equal(new byte[] { 7, 8, 9 }, RenderBlackFrame());

      torverex.Dmx.StopDmxOutAtUniverse(universe.Id);
      Assert.Equal(new byte[] { 0, 0, 0 }, RenderBlackFrame());
    }
  }
}
