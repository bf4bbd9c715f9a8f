/*
 * Wraps one DMX device function for the test-pattern tools, holding the color a pattern assigns to
 * it and deriving the function's zero-based DMX slot and universe id from its bus interface.
 * Equality and hashing combine the function with its current color.
 */
namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    using System;
    using Devices.Contracts.Internal.Configuration;
    using Devices.Contracts.Internal.Configuration.Attributes;
    using Devices.Interfaces.Dmx.Topology;
    using Dmx.Topology;
    using Scripting.Compatibility;

    public class TestPatternChannelData
    {
        private readonly IDeviceFunction _channel;
        private ProPhotoColor _renderedColor;
        internal TestPatternChannelData(IDeviceFunction deviceFunction)
        {
            _channel = deviceFunction;
        }

        public IDeviceFunction Channel => _channel;

        public ProPhotoColor Color { get => _renderedColor; internal set => _renderedColor = value; }

        /// <summary>
        /// The start address attribute minus one plus the descriptor's offset gives a zero-based
        /// slot: start address 10 with offset 2 yields 11. The cast throws if the descriptor is not
        /// a DMX function address descriptor.
        /// </summary>
        public int DmxAddress => _channel.BusInterface.GetAttributeValue<int>(DmxSlaveBusInterface.AttributeStartAddress) - 1 + (int) ((DmxFunctionAddressDescriptor) Channel.Descriptor.AddressDescriptor).Offset;

        public Guid DmxUniverseId => Channel.BusInterface.BusConnection?.Bus.ID ?? Guid.Empty;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((TestPatternChannelData) obj);
        }

        public override int GetHashCode()
        {
            return ((_channel != null ? _channel.GetHashCode() : 0) * 397) ^ Color.GetHashCode();
        }

        protected bool Equals(TestPatternChannelData other)
        {
            return Equals(_channel, other._channel) && Color.Equals(other.Color);
        }
    }
}
