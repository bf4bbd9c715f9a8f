using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torverex.Devices.Arrangement;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class LayoutModelTests
  {
    private sealed class RecordingObserver : LayoutModelObserver
    {
      public readonly List<string> Seen = new List<string>();

      public RecordingObserver(LayoutModel model) : base(model) { }

      protected override void OnLayoutAdded(Layout layout) => Seen.Add("added " + layout.Name);
      protected override void OnLayoutRemoved(Layout layout) => Seen.Add("removed " + layout.Name);
      protected override void OnLayoutNameChanged(Layout layout, string oldName, string newName) => Seen.Add("renamed " + oldName + ">" + newName);
      protected override void OnLayoutsCleared() => Seen.Add("cleared");
      protected override void OnLayoutGroupsAdded(IEnumerable<LayoutGroup> groups) => Seen.Add("groups added " + string.Join(",", groups.Select(g => g.Name)));
      protected override void OnLayoutGroupsRemoved(IEnumerable<LayoutGroup> groups) => Seen.Add("groups removed " + string.Join(",", groups.Select(g => g.Name)));
    }

    private static Layout NewLayout(LayoutModel model, string name) =>
      new Layout(model, name, Guid.NewGuid(), 2, 1.0, 1.0, LayoutRootLayers.None, LayoutRootLayers.None, false);

    private static LayoutGroup NewGroup(Layout layout, string name) =>
      new LayoutGroup(layout, name, Guid.NewGuid(), null, false, true, false, true, 0, 0, 0, 0, 0, 0, 0, 0, 0);

    [Fact]
    public void ObserverReportsPresentLayoutsAndFollowsTheModelUntilDeactivated()
    {
      var model = new LayoutModel();
      string suffix = Guid.NewGuid().ToString("N").Substring(0, 6) + "z";
      Layout hall = NewLayout(model, "Hall" + suffix);
      model.AddLayout(hall);
      var observer = new RecordingObserver(model);

      observer.Activate();
      Layout stage = NewLayout(model, "Stage" + suffix);
      model.AddLayout(stage);
      Assert.Same(stage, model.GetLayout(stage.ID));
      hall.Name = "Foyer" + suffix;
      LayoutGroup group = NewGroup(stage, "Front" + suffix);
      stage.AddGroups(new[] { group }, false);
      stage.RemoveGroups(new[] { group });
      Assert.True(model.RemoveLayout(stage));
      model.IsDirty = false;
      model.Clear();

      Assert.True(model.IsDirty);
      Assert.Empty(model.Layouts);
      Assert.Equal(new[]
      {
        "added Hall" + suffix, "added Stage" + suffix, "renamed Hall" + suffix + ">Foyer" + suffix,
        "groups added Front" + suffix, "groups removed Front" + suffix, "removed Stage" + suffix, "cleared",
      }, observer.Seen);

      observer.Deactivate();
      model.AddLayout(NewLayout(model, "Late" + suffix));
      Assert.Equal("cleared", observer.Seen.Last());
    }

    [Fact]
    public void GroupChangesOfEveryLayoutArePassedOnByTheModel()
    {
      var model = new LayoutModel();
      Layout layout = NewLayout(model, "Groups" + Guid.NewGuid().ToString("N").Substring(0, 6));
      model.AddLayout(layout);
      var senders = new List<object>();
      model.LayoutGroupsListChanged += (s, e) => senders.Add(s);

      layout.AddGroups(new[] { NewGroup(layout, "A") }, false);
      model.RemoveLayout(layout);
      layout.AddGroups(new[] { NewGroup(layout, "B") }, false);

      Assert.Equal(new object[] { layout }, senders);
    }
  }
}
