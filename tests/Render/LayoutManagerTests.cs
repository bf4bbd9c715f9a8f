using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Arrangement;
using Torverex.OldRenderEngine;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Rendering.Faders;
using Xunit;

namespace Torverex.Tests.Render
{
    public class LayoutManagerTests
    {
        [Fact]
        public void ResynchronizeCreatesTheStartingLayoutOnlyWhenEnabledAndEmpty()
        {
            var model = new LayoutModel();
            var manager = new LayoutManager(model, new ChannelGroupSpecsManager(), true);

            Assert.True(manager.Resynchronize());
            Assert.True(manager.Resynchronize());

            Layout layout = Assert.Single(model.Layouts);
            Assert.Equal(2, layout.Dimensions);
            Assert.Equal(250.0, layout.GridCellSizeX);
            Assert.NotEqual(Guid.Empty, layout.ID);
            Assert.Same(layout, manager.GetLayout(0));
            Assert.Null(manager.GetLayout(1));

            var off = new LayoutModel();
            new LayoutManager(off, new ChannelGroupSpecsManager(), false).Resynchronize();
            Assert.Empty(off.Layouts);
        }

        [Fact]
        public void LayoutGroupsOfTheModelBecomeEngineGroupsAndGoAgain()
        {
            var model = new LayoutModel();
            var specs = new ChannelGroupSpecsManager();
            new LayoutManager(model, specs, false);
            Layout layout = model.CreateLayout(Guid.Empty, "Stage" + Guid.NewGuid().ToString("N").Substring(0, 6), 2, 1.0, 1.0, true);
            var group = new LayoutGroup(layout, "Front", Guid.NewGuid(), RgbFaderFuncSpec.Class, false, true, false, true, 0, 0, 0, 0, 0, 0, 0, 0, 0);

            layout.AddGroups(new[] { group }, false);

            ChannelGroupSpec spec = Assert.Single(specs.Groups);
            Assert.IsType<ChannelGroup2DSpec>(spec);
            Assert.Same(spec, specs.FindGroup(group.ID));

            layout.RemoveGroups(new[] { group });
            Assert.Empty(specs.Groups);
        }

        [Fact]
        public void GroupsOfALayoutReadFromAShowBecomeEngineGroupsWhenItJoinsTheModel()
        {
            var model = new LayoutModel();
            var specs = new ChannelGroupSpecsManager();
            new LayoutManager(model, specs, false);
            // The show's layout reader gives a layout its groups before it adds it to the model.
            var layout = new Layout(model, "Read" + Guid.NewGuid().ToString("N").Substring(0, 6), Guid.NewGuid(), 2, 1.0, 1.0, LayoutRootLayers.None, LayoutRootLayers.None, false);
            var group = new LayoutGroup(layout, "Front", Guid.NewGuid(), IntensityFaderFuncSpec.Class, false, true, false, true, 0, 0, 0, 0, 0, 0, 0, 0, 0);
            layout.AddGroups(new[] { group }, false);

            model.AddLayout(layout);

            Assert.Same(Assert.Single(specs.Groups), specs.FindGroup(group.ID));
        }

        private static ISystemDevice Device(params IDeviceFunctionClass[] classes)
        {
            var descriptor = Fake.Of<ILayoutDescriptor>(m => null);
            var type = Fake.Of<ISystemDeviceType>(m => m == "get_LayoutDescriptor" ? descriptor
                : m == "get_ConnectedFunctionClasses" ? new ReadOnlyCollection<IDeviceFunctionClass>(classes) : null);
            Guid id = Guid.NewGuid();
            return Fake.Of<ISystemDevice>(m => m == "get_ID" ? id : m == "get_Type" ? type
                : m == "get_BusInterfaces" ? new ReadOnlyCollection<IBusInterface>(new List<IBusInterface>()) : null);
        }

        [Fact]
        public void AddedFixturesGetTheRegisteredWildcardGroupInTheEngine()
        {
            var model = new LayoutModel();
            var specs = new ChannelGroupSpecsManager();
            new LayoutManager(model, specs, false);
            Layout layout = model.CreateLayout(Guid.Empty, "Hall" + Guid.NewGuid().ToString("N").Substring(0, 6), 2, 1.0, 1.0, true);

            layout.AddItems(false, new LayoutItem(Device(RgbFaderFuncSpec.Class), layout));
            layout.AddItems(false, new LayoutItem(Device(RgbFaderFuncSpec.Class), layout));

            LayoutGroup group = Assert.Single(layout.Groups);
            Assert.True(group.IsWildcardGroup);
            Assert.Equal(LayoutManager.AllDmxColorFixturesName, group.Name);
            Assert.Equal(new[] { 0, 1 }, group.Items.ToArray());
            ChannelGroupSpec spec = Assert.Single(specs.Groups);
            Assert.Same(spec, specs.FindGroup(group.ID));
            Assert.Same(RgbFaderFuncSpec.Class, spec.FunctionClass);
        }

        [Fact]
        public void RegisteringAWildcardGroupFillsLayoutsThatAlreadyHoldSuchFixtures()
        {
            var model = new LayoutModel();
            Layout layout = model.CreateLayout(Guid.Empty, "Old" + Guid.NewGuid().ToString("N").Substring(0, 6), 2, 1.0, 1.0, true);
            layout.AddItems(true, new LayoutItem(Device(IntensityFaderFuncSpec.Class), layout), new LayoutItem(Device(RgbFaderFuncSpec.Class), layout));
            Assert.Empty(layout.Groups);

            new LayoutManager(model, new ChannelGroupSpecsManager(), false);

            Assert.Equal(new[] { LayoutManager.AllDmxColorFixturesName, LayoutManager.AllDmxIntensityFixturesName }, layout.Groups.Select(g => g.Name).ToArray());
            Assert.Equal(new[] { 1 }, layout.GetWildcardGroup(RgbFaderFuncSpec.Class).Items.ToArray());
        }
    }
}
