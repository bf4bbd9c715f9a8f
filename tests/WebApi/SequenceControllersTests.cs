using System.Linq;
using Microsoft.AspNetCore.Mvc;
using SympholightWebApi.Controllers;
using SympholightWebApi.ResponseCodes;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Xunit;
using EngineSequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace Torverex.Tests.WebApi
{
  /// <summary>
  /// The sequence and mutex group routes (behind the licence gate), driven through the controllers
  /// over the runtime content provider that the program registers.
  /// </summary>
  [Collection("IoC")]
  public class SequenceControllersTests
  {
    [Fact]
    public void SequencesAndMutexGroupsAreListedPlayedPausedAndStopped()
    {
      IoC.BootstrapApplication();
      try
      {
        var runtime = IoC.Get<RuntimeContent>();
        runtime.Register(new SequenceFactory());
        runtime.Register(new SequenceCueFactory());
        runtime.Register(new MutexGroupFactory());
        var sequencer = new EngineSequencer("Sequencer", new ChannelsManager[0]);
        var design = new DesignTimeContent("Show");
        var group = design.CreateObject(MutexGroup.Type);
        group.SetPropertyValue(MutexGroup.PropertyDescriptorMutexId, 3);
        runtime.Create(group);
        foreach (var name in new[] { "Intro", "Finale" })
        {
          var cue = design.CreateObject(SequenceCue.Type);
          cue.SetPropertyValue(SequenceCue.PropertyLength, 1000000L);
          var spec = design.CreateObject(Sequence.Type);
          spec.SetPropertyValue(BaseContentClass.PropertyIdentifier, name);
          spec.SetPropertyValue(Sequence.PropertyExcludeCollection, 3);
          spec.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(cue));
          ((SequenceImpl)runtime.Create(spec)).Sequencer = sequencer;
        }
        var provider = new RuntimeContentProvider(runtime);
        var sequences = new SequencesController(provider);
        var groups = new MutexGroupsController(provider);

        var listed = (SympholightWebApi.Entities.Sequence[])Assert.IsType<OkObjectResult>(sequences.GetAll().Result).Value;
        Assert.Equal(new[] { "Finale", "Intro" }, listed.Select(s => s.Identifier).OrderBy(s => s));

        var played = (SympholightWebApi.Entities.Sequence)Assert.IsType<OkObjectResult>(sequences.Play("Intro").Result).Value;
        Assert.True(played.IsActive);
        Assert.True(((SympholightWebApi.Entities.Sequence)Assert.IsType<OkObjectResult>(sequences.Pause("Intro").Result).Value).IsPaused);
        Assert.False(((SympholightWebApi.Entities.Sequence)Assert.IsType<OkObjectResult>(sequences.Resume("Intro").Result).Value).IsPaused);
        Assert.Single(((SympholightWebApi.Entities.Cue[])Assert.IsType<OkObjectResult>(sequences.GetAllCues("Intro").Result).Value));

        // Playing the group's other sequence stops the first one: they share mutex group 3.
        Assert.Single((SympholightWebApi.Entities.MutexGroup[])Assert.IsType<OkObjectResult>(groups.GetAll().Result).Value);
        Assert.IsType<OkObjectResult>(sequences.Play("Finale").Result);
        Assert.False(provider.GetSequence("Intro").IsActive);
        Assert.IsType<OkObjectResult>(groups.Stop(3).Result);
        Assert.False(provider.GetSequence("Finale").IsActive);

        // The answers are written as JSON.
        Assert.Contains("\"Identifier\":\"Intro\"", Newtonsoft.Json.JsonConvert.SerializeObject(played));
        Assert.Contains("\"identifier\":3", Newtonsoft.Json.JsonConvert.SerializeObject(groups.GetMutexGroup(3).Result is OkObjectResult ok ? ok.Value : null));
        Assert.IsType<ApiNotFound>(sequences.Play("no such sequence").Result);
        Assert.IsType<ApiNotFound>(groups.Play(7).Result);
      }
      finally
      {
        IoC.Dispose();
      }
    }
  }
}
