using System;
using System.Linq;
using Torverex.Base;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Xunit;

namespace Torverex.Tests.Devices
{
    /// <summary>
    /// The DMX master bus interfaces of the Sympl node types as the catalogue builds them.
    /// </summary>
    [Collection("IoC")]
    public class SymplNodeTypesTests : IDisposable
    {
        public SymplNodeTypesTests()
        {
            // The node types' bus interface types come from the IoC container.
            LogRepositories.Ensure("Logger");
            IoC.BootstrapApplication();
        }

        public void Dispose()
        {
            IoC.Dispose();
        }

        private static string[] DmxMasterNames(ISystemDeviceType type)
        {
            return type.BusInterfaces.Where(b => b.Type == DmxMasterBusInterface.Type).Select(b => b.Name).ToArray();
        }

        [Fact]
        public void ThePixelNodeNamesItsDmxMastersWithThePixelSuffixLikeTheEpixNode()
        {
            Assert.Equal(DmxMasterNames(SymplNodeTypes.SymplEpix), DmxMasterNames(SymplNodeTypes.SymplPixel));
        }
    }
}
