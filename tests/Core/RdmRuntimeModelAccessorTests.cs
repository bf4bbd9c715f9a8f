using System;
using System.Diagnostics;
using System.Threading;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.StateMachine;
using Torverex.Tests.Devices;
using Xunit;

namespace Torverex.Tests.Core
{
    /// <summary>
    /// The run-time model that RdmModelManager fills is also the IRdmRuntimeModelAccessor that the
    /// core's Rdm facade reads (DevicesModule registers it as both): a device found on an RDM line
    /// shows up through the accessor with its controller and port.
    /// </summary>
    public class RdmRuntimeModelAccessorTests
    {
        private static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void A_Discovered_Device_Is_Found_Through_The_Accessor()
        {
            var responder = new RdmStandInResponder(0x4A4C, 0x00000101) { Label = "Spot 1" };
            var runTimeModel = new RdmRunTimeModel(null);
            var modelManager = new RdmModelManager(new RdmDesignTimeModel(), runTimeModel);
            var manager = new RdmManager(modelManager);
            var controllerId = Guid.NewGuid();
            var controller = new RdmStandInController(controllerId, manager, responder);
            manager.AddController(controller);
            var port = new RdmPortDevice(new RdmStateContext(), controller, 0, 1);
            controller.Port = port;
            controller.AddPort(port);
            port.Engine.RdmDeviceDiscoveryEvent += (sender, e) =>
            {
                if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted)
                {
                    runTimeModel.AddTopologyElement(e.Element);
                }
            };
            try
            {
                port.Enable();
                IRdmRuntimeModelAccessor accessor = runTimeModel;
                var deviceId = new Torverex.Devices.Rdm.AbstractionLayer.RdmDeviceId { ManufacturerId = 0x4A4C, DeviceId = 0x00000101 };

                var unknownId = new Torverex.Devices.Rdm.AbstractionLayer.RdmDeviceId { ManufacturerId = 0x4A4C, DeviceId = 0x00000102 };

                Assert.True(WaitFor(() => accessor.GetControllerIdByRdmDeviceId(deviceId) == controllerId));
                Assert.Equal(0, accessor.GetPortIdByRdmDeviceId(deviceId));
                Assert.Equal(Guid.Empty, accessor.GetControllerIdByRdmDeviceId(unknownId));
                Assert.Throws<ArgumentException>(() => accessor.GetPortIdByRdmDeviceId(unknownId));
            }
            finally
            {
                port.Disable();
                manager.Dispose();
            }
        }
    }
}
