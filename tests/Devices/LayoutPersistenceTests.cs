using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SympholightCore.Arrangement;
using SympholightCore.ShowManagement.Persistence.LayoutModel;
using Torverex.Base.Data.Arrangement;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Devices
{
  // the fixture types of the system model take their bus interface types and settings from the static IoC container that IoC tests rebuild and dispose
  [Collection("IoC")]
  public class LayoutPersistenceTests
  {
    /// <summary>
    /// A layout with fixtures, a group and a label, saved by the writer into the show file's
    /// layout model (through its XML form) and loaded by the reader, is the same layout again.
    /// </summary>
    [Fact]
    public void LayoutWithFixturesGroupAndLabelSurvivesWritingAndReading()
    {
      var systemModel = new SystemModel();
      var dimmer = new SystemDeviceType("Generic", "Generic", "Dimmer", "Dimmer", null, false, new IAttributeDescriptorBase[0])
      {
        LayoutDescriptor = new LayoutDescriptor(1, 1, 1, 10, 10, 10, 10, 10, 10, false, false),
      };
      dimmer.CreateBusInterface(DmxSlaveBusInterface.Type, "DMX", new[] { IntensityFaderFuncSpec.Class });
      ISystemDevice first = systemModel.Create(dimmer, Guid.NewGuid());
      ISystemDevice second = systemModel.Create(dimmer, Guid.NewGuid());

      var model = new LayoutModel();
      string name = "Stage" + Guid.NewGuid().ToString("N").Substring(0, 6) + "z";
      Layout layout = model.CreateLayout(Guid.NewGuid(), name, 2, 100, 100, false);
      layout.AddItems(false, new LayoutItem(first, layout, 1, 2, 0, 0, 0, 0, 1, 1, 1), new LayoutItem(second, layout, 30, 40, 0, 90, 0, 0, 2, 2, 1));
      var label = new LayoutLabel(layout, "Exit", "door", 40, 10, posX: 5, posY: 6)
      {
        FontSize = 14,
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Bottom,
        ForegroundColor = new ProPhotoColor(255, 0, 0),
        FontWeight = FontWeight.Bold,
      };
      layout.AddItems(true, label);
      LayoutGroup group = model.CreateGroup(layout, "Front", Guid.NewGuid(), IntensityFaderFuncSpec.Class, false);
      group.Add(new[] { 1 });

      var serializer = new XmlSerializer(typeof(PersistentLayoutModel));
      var stream = new MemoryStream();
      serializer.Serialize(stream, new PersistentLayoutModelWriter(model).SaveToPersistentModel());
      stream.Position = 0;
      var persistent = (PersistentLayoutModel)serializer.Deserialize(stream);
      model.Clear();

      var readModel = new LayoutModel();
      Assert.True(new PersistentLayoutModelReader(readModel, systemModel).LoadFromPersistentModel(persistent));

      Layout read = Assert.Single(readModel.Layouts);
      Assert.Equal(name, read.Name);
      Assert.Equal(layout.ID, read.ID);
      LayoutItem[] items = read.Elements.OfType<LayoutItem>().ToArray();
      Assert.Equal(new[] { first, second }, items.Select(i => i.Device));
      Assert.Equal(new[] { 30.0, 40.0, 90.0, 2.0 }, new[] { items[1].PosX, items[1].PosY, items[1].RotZ, items[1].ScaleX });
      LayoutLabel readLabel = Assert.Single(read.Elements.OfType<LayoutLabel>());
      Assert.Equal(label.Id, readLabel.Id);
      Assert.Equal(("Exit", "door", 40.0, 10.0, 5.0, 6.0), (readLabel.Text, readLabel.Comment, readLabel.Width, readLabel.Height, readLabel.PosX, readLabel.PosY));
      Assert.Equal(14, readLabel.FontSize);
      Assert.Equal(HorizontalAlignment.Right, readLabel.HorizontalAlignment);
      Assert.Equal(VerticalAlignment.Bottom, readLabel.VerticalAlignment);
      Assert.Equal(label.ForegroundColor, readLabel.ForegroundColor);
      Assert.Equal(label.BackgroundColor, readLabel.BackgroundColor);
      Assert.Equal(label.Font, readLabel.Font);
      Assert.Equal(FontWeight.Bold, readLabel.FontWeight);
      // The fixtures gave the layout its wildcard group of their function class, which holds all of them.
      Assert.Equal(2, read.Groups.Count);
      Assert.True(read.Groups[0].IsWildcardGroup);
      Assert.Equal(new[] { first, second }, read.Groups[0].Items.Select(i => ((LayoutItem)read.Elements[i]).Device));
      LayoutGroup readGroup = read.Groups[1];
      Assert.Equal((group.ID, "Front", false), (readGroup.ID, readGroup.Name, readGroup.IsWildcardGroup));
      Assert.Same(IntensityFaderFuncSpec.Class, readGroup.FunctionClass);
      Assert.Equal(new[] { second }, readGroup.Items.Select(i => ((LayoutItem)read.Elements[i]).Device));
    }

    /// <summary>
    /// Membership columns follow the non-wildcard groups of the file, also past a group that the
    /// reader skips, and item indices follow the elements that the layout already holds.
    /// </summary>
    [Fact]
    public void GroupsAfterASkippedGroupGetTheirItemsInALayoutThatHoldsElements()
    {
      var systemModel = new SystemModel();
      var dimmer = new SystemDeviceType("Generic", "Generic", "Dimmer", "Dimmer", null, false, new IAttributeDescriptorBase[0])
      {
        LayoutDescriptor = new LayoutDescriptor(1, 1, 1, 10, 10, 10, 10, 10, 10, false, false),
      };
      dimmer.CreateBusInterface(DmxSlaveBusInterface.Type, "DMX", new[] { IntensityFaderFuncSpec.Class });
      ISystemDevice first = systemModel.Create(dimmer, Guid.NewGuid());
      ISystemDevice second = systemModel.Create(dimmer, Guid.NewGuid());

      var model = new LayoutModel();
      Layout layout = model.CreateLayout(Guid.NewGuid(), "Hall" + Guid.NewGuid().ToString("N").Substring(0, 6) + "z", 2, 100, 100, false);
      layout.AddItems(false, new LayoutItem(first, layout, 1, 2, 0, 0, 0, 0, 1, 1, 1), new LayoutItem(second, layout, 30, 40, 0, 0, 0, 0, 1, 1, 1));
      model.CreateGroup(layout, "Front", Guid.NewGuid(), IntensityFaderFuncSpec.Class, false).Add(new[] { 0 });
      model.CreateGroup(layout, "Back", Guid.NewGuid(), IntensityFaderFuncSpec.Class, false).Add(new[] { 1 });
      var persistent = (PersistentLayoutModel)new PersistentLayoutModelWriter(model).SaveToPersistentModel();
      persistent.Layouts[0].Groups.Single(g => g.Name == "Front").FunctionClass = "UnknownFunctionClass";
      model.Clear();

      // The model already holds this layout with a label in it.
      var readModel = new LayoutModel();
      Layout existing = readModel.CreateLayout(layout.ID, "Hall" + Guid.NewGuid().ToString("N").Substring(0, 6) + "z", 2, 100, 100, false);
      existing.AddItems(true, new LayoutLabel(existing, "Exit", "door", 40, 10));
      Assert.True(new PersistentLayoutModelReader(readModel, systemModel).LoadFromPersistentModel(persistent));

      Layout read = Assert.Single(readModel.Layouts);
      LayoutGroup back = read.Groups.Single(g => g.Name == "Back");
      Assert.Equal(new[] { second }, back.Items.Select(i => ((LayoutItem)read.Elements[i]).Device));
      Assert.Equal(new[] { first, second }, read.Groups.Single(g => g.IsWildcardGroup).Items.Select(i => ((LayoutItem)read.Elements[i]).Device));
    }
  }
}
