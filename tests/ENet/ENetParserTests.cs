using System;
using A;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// Test-only message family with two layers; its second member shares the layer values and is
    /// told apart by <see cref="Kind"/>.
    /// </summary>
    public class ENetTestFamilyMessage : ENet2Message
    {
        public MessageLayer1ENet MessageLayer1 = (MessageLayer1ENet)0x7EF2;
        public MessageLayer2DeviceInfo MessageLayer2 = (MessageLayer2DeviceInfo)0x0001;
        public byte Kind;

        protected internal override ENet2Message Refine(byte[] messageBuffer, int validDataSize)
        {
            return Kind == 2 ? Decode(typeof(ENetTestFamilyMemberMessage), messageBuffer, validDataSize) : this;
        }
    }

    public sealed class ENetTestFamilyMemberMessage : ENetTestFamilyMessage
    {
        public ushort Extra;

        public ENetTestFamilyMemberMessage()
        {
            Kind = 2;
        }
    }

    /// <summary>
    /// Test-only message with a third layer under the family's two.
    /// </summary>
    public sealed class ENetTestThreeLayerMessage : ENet2Message
    {
        public MessageLayer1ENet MessageLayer1 = (MessageLayer1ENet)0x7EF2;
        public MessageLayer2DeviceInfo MessageLayer2 = (MessageLayer2DeviceInfo)0x0001;
        public MessageLayer3ECubeSensor MessageLayer3 = (MessageLayer3ECubeSensor)0x0005;
        public int Value;
    }

    public class ENetParserTests
    {
        [Fact]
        public void UnknownOrShortDatagramGivesNull()
        {
            byte[] unknown = new ENetTestThreeLayerMessage { MessageLayer1 = (MessageLayer1ENet)0x7EFF }.ToByteArray();
            Assert.Null(ENet2MessageParser.Parse(unknown, unknown.Length));

            byte[] known = new ENetTestThreeLayerMessage().ToByteArray();
            Assert.Null(ENet2MessageParser.Parse(known, 4 + ENet2Message.HeaderSize + 2));
        }

        [Fact]
        public void MostSpecificLayersWinAndFamilyRefines()
        {
            byte[] threeLayers = new ENetTestThreeLayerMessage { Value = -5 }.ToByteArray();
            var decoded = Assert.IsType<ENetTestThreeLayerMessage>(ENet2MessageParser.Parse(threeLayers, threeLayers.Length));
            Assert.Equal(-5, decoded.Value);

            // A third layer no class registers falls back to the two-layer family.
            byte[] otherThird = new ENetTestThreeLayerMessage { MessageLayer3 = (MessageLayer3ECubeSensor)0x0006 }.ToByteArray();
            Assert.IsType<ENetTestFamilyMessage>(ENet2MessageParser.Parse(otherThird, otherThird.Length));

            byte[] member = new ENetTestFamilyMemberMessage { Extra = 513 }.ToByteArray();
            var refined = Assert.IsType<ENetTestFamilyMemberMessage>(ENet2MessageParser.Parse(member, member.Length));
            Assert.Equal((ushort)513, refined.Extra);
        }
    }
}
