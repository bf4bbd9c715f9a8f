using System;
using System.Linq;
using Torverex.Base;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Relay;
using Torverex.Devices.Interfaces.Relay.Topology;
using Xunit;

namespace Torverex.Tests.Devices
{
    /// <summary>
    /// The relay attributes of the relay controller types as the show creates them, read by the
    /// relay interface of the node: it counts one relay per attribute and switches them in order.
    /// </summary>
    [Collection("IoC")]
    public class RelayNodeTypeTests : IDisposable
    {
        public RelayNodeTypeTests()
        {
            // The node types' bus interface types come from the IoC container.
            LogRepositories.Ensure("Logger");
            IoC.BootstrapApplication();
        }

        public void Dispose()
        {
            IoC.Dispose();
        }

        /// <summary>The hardware side of the relay interface: records what it is told to switch.</summary>
        private sealed class RecordingRelays : RelayInterface
        {
            public RecordingRelays(ISystemDevice device) : base(device, null) { }
            public (uint Mask, uint State) Switched { get; private set; }
            public override uint GetHardwareRelayState() => Switched.State;
            public override void SetHardwareRelays(uint bitmask, uint state) => Switched = (bitmask, state);
        }

        public static TheoryData<string, int> RelayTypes => new TheoryData<string, int>
        {
            { nameof(SymplNodeTypes.SymplRelay), 3 },
            { nameof(LegacyENetControllerTypes.Eth2Dali), 2 }
        };

        [Theory]
        [MemberData(nameof(RelayTypes))]
        public void TheRelayInterfaceCountsAndSwitchesTheRelaysOfTheNodeType(string typeName, int relays)
        {
            ISystemDeviceType type = typeName == nameof(SymplNodeTypes.SymplRelay) ? SymplNodeTypes.SymplRelay : LegacyENetControllerTypes.Eth2Dali;
            var model = new SystemModel();
            model.RegisterControllerDeviceType(type);
            ISystemDevice node = model.Create(type, Guid.NewGuid());

            var relayInterface = new RecordingRelays(node);
            Assert.Equal(relays, relayInterface.RelayCount);

            // The second relay is set on: all relays of the node are written, only that one on.
            IBusInterface bus = node.FindSoleInterface(RelayBusInterface.Type);
            bus.Attributes.OfType<IAttributeAccessor<bool>>().Where(a => a.Descriptor != RelayBusInterface.AttributeInitializeOnLoad).ElementAt(1).Value = true;
            relayInterface.UpdateRelaysFromBusInterface(bus);
            Assert.Equal(((1u << relays) - 1, 0b10u), relayInterface.Switched);
        }
    }
}
