using System;
using System.IO;
using System.Linq;
using Autofac;
using SympholightCore.AppConfiguration;
using SympholightCore.ShowManagement.Persistence.LayoutImExPort;
using SympholightCore.ShowManagement.Persistence.LayoutImExPort.UndoRedo;
using Torverex.Base.Data;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// Registers the show settings that SystemDeviceExpansion takes from the container while 037's
    /// SympholightCoreModule (which registers them) is not in the build yet.
    /// </summary>
    public sealed class LayoutExchangeTestModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ShowSettingsContainer>().As<ISettingsContainer>().SingleInstance().IfNotRegistered(typeof(ISettingsContainer));
        }
    }

    [Collection("IoC")]
    public class LayoutExchangeFileTests
    {
        private sealed class InlineTarget : ISynchronizationTarget
        {
            public void ExecuteSynchronized(Action action) => action();
        }

        private static SystemModel NewSystemModel(ISystemDeviceType fixtureType)
        {
            var model = new SystemModel();
            model.RegisterBusType(DmxBus.Type);
            model.RegisterBusType(DaliLineBus.Type, '#');
            model.RegisterControllerDeviceType(TiUsbInterfaceTypes.Lce2);
            model.RegisterFixtureDeviceType(fixtureType);
            return model;
        }

        /// <summary>
        /// A layout of a show (RGB fixtures on the second universe of an LCE2 controller, a group)
        /// exported through the LayoutImExPorter and imported into an empty model gives the
        /// fixtures, the groups, the universe with its addresses and the controller with universes
        /// on its ports again.
        /// </summary>
        [Fact]
        public void Layout_Of_A_Show_Is_Exported_And_Imported_Into_An_Empty_Model()
        {
            var rgb = new SystemDeviceType("Selraren Technologies", null, "Dot XLQ RGB/RGBaW", null, "Dot XLQ-RGB", false, null);
            DmxSystemDeviceTypeConfigurator.Configure(rgb, DmxRgbFaderFunctionDescriptor.Type, 1, 1, 80, 80, 5, false, false, false, false, 3,
                ColorDefaults.DefaultDmxrgb24ChannelMapping, ColorDefaults.GenericRgbFaderFunc, 0, 3, null, false);
            string file = Path.Combine(Path.GetTempPath(), "layout-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                // The show: a controller in the show with two universes on its ports, two fixtures on the second.
                SystemModel show = NewSystemModel(rgb);
                var devices = new A.DevicesManager(show, new InlineTarget(), null);
                IDevicesManagerInternal devicesInternal = devices;
                devicesInternal.RegisterDeviceHandler(new TiUsbInterfaceHandler(devices, new InlineTarget()));
                ISystemDevice controller = show.Create(TiUsbInterfaceTypes.Lce2, Guid.NewGuid());
                controller.Name = "Rack";
                devicesInternal.AddSystemDevices(new[] { controller });
                int busIndex = 0;
                var universes = controller.AssignUniversesToPorts(ref busIndex);
                Assert.Equal(new[] { "U1", "U2" }, universes.Select(u => u.Name));
                ISystemDevice left = show.Create(rgb, Guid.NewGuid());
                ISystemDevice right = show.Create(rgb, Guid.NewGuid());
                left.Name = "Left";
                right.Name = "Right";
                foreach (var (fixture, address) in new[] { (left, 1), (right, 17) })
                {
                    IBusInterface slave = fixture.FindSoleInterface(DmxSlaveBusInterface.Type);
                    slave.BusConnection = universes[1].GetRole(DmxBus.SlaveRole);
                    slave.SetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress, address);
                }

                var layouts = new LayoutModel();
                Layout layout = layouts.CreateLayout(Guid.NewGuid(), "Hall" + Guid.NewGuid().ToString("N").Substring(0, 6), 2, 100, 100, true);
                layout.AddItems(false, new LayoutItem(left, layout, 10, 20, 0, 0, 0, 0, 1, 1, 1), new LayoutItem(right, layout, 110, 20, 0, 0, 0, 0, 1, 1, 1));
                layouts.CreateGroup(layout, "Front", Guid.NewGuid(), RgbFaderFuncSpec.Class, false).Add(new[] { 1 });

                Assert.True(new LayoutImExPorter(layouts, show, devices).ExportModelLayoutToFile(layout, file));

                // The import into an empty model of the same device types.
                SystemModel target = NewSystemModel(rgb);
                var targetLayouts = new LayoutModel();
                var undo = new UndoRedoItems();
                Assert.True(new LayoutImExPorter(targetLayouts, target, new A.DevicesManager(target, new InlineTarget(), null)).ImportFromFileToModelLayout(file, undo));

                Layout read = Assert.Single(targetLayouts.Layouts);
                LayoutItem[] items = read.Elements.OfType<LayoutItem>().ToArray();
                Assert.Equal(new[] { "Left", "Right" }, items.Select(i => i.Device.Name));
                Assert.All(items, i => Assert.Same(rgb, i.Device.Type));
                Assert.Equal(new[] { 10.0, 110.0 }, items.Select(i => i.PosX));
                LayoutGroup front = read.Groups.Single(g => !g.IsWildcardGroup);
                Assert.Equal("Front", front.Name);
                Assert.Equal(new[] { "Right" }, front.Items.Select(i => ((LayoutItem)read.Elements[i]).Device.Name));
                Assert.Equal(new[] { "Left", "Right" }, read.GetWildcardGroup(RgbFaderFuncSpec.Class).Items.Select(i => ((LayoutItem)read.Elements[i]).Device.Name));

                // Only the universe of the fixtures came with the file; it keeps its number and the addresses.
                IBus universe = target.Busses.Single(b => b.Name == "U2");
                Assert.Equal(new[] { 1, 17 }, items.Select(i => i.Device.FindSoleInterface(DmxSlaveBusInterface.Type))
                                                  .Select(s => { Assert.Same(universe, s.BusConnection.Bus); return s.GetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress); }));

                // The controller came along and its ports got universes: the free imported one first, then a new one.
                ISystemDevice readController = Assert.Single(target.Devices.Where(d => d.Type == TiUsbInterfaceTypes.Lce2));
                Assert.Equal("Rack", readController.Name);
                Assert.Equal(new[] { "U2", "U3" }, readController.GetInterfaces(DmxMasterBusInterface.Type).Select(p => p.BusConnection?.Bus.Name));
                Assert.Contains(undo.Items, i => i is UrAddControllerItem);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
