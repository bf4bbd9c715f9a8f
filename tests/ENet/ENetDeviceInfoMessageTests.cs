using System;
using System.Net;
using System.Net.NetworkInformation;
using A;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    public class ENetDeviceInfoMessageTests
    {
        [Fact]
        public void ECubeDeviceInfoOfProHardwareIsReadAsSymplProWithItsRunlevel()
        {
            var hardwareId = Guid.NewGuid();
            var info = new ENetDeviceInfoECube
            {
                DeviceName = "node 1",
                AddressIpSender = new IpAddress(IPAddress.Parse("10.0.0.7")),
                AddressMacSender = new MacAddress(PhysicalAddress.Parse("00-11-22-33-44-55")),
                SymplHardwareType = SymplHardwareType.DmxPro,
                HardwareUniqueId = hardwareId,
                Runlevel = ECubeRunlevel.Bootloader,
                Reserved = new byte[64]
            };
            info.Prepare(31772);
            byte[] datagram = info.ToByteArray();

            var decoded = Assert.IsType<ENetDeviceInfoSymplPro>(ENet2MessageParser.Parse(datagram, datagram.Length));
            Assert.Equal("node 1", decoded.DeviceName);
            Assert.Equal(hardwareId, decoded.HardwareUniqueId);
            Assert.Equal(IPAddress.Parse("10.0.0.7"), decoded.AddressIpSender.ManagedAddress);
            Assert.Equal((ushort)31772, decoded.AnswerToSocketPort);
            Assert.Equal(ENetRunlevel.Bootloader, decoded.GetRunlevel());

            info.SymplHardwareType = SymplHardwareType.Dali;
            datagram = info.ToByteArray();
            Assert.IsType<ENetDeviceInfoECube>(ENet2MessageParser.Parse(datagram, datagram.Length));
        }

        [Fact]
        public void ConnectionAcknowledgeOfTheEstablishStepIsReadAsSecret()
        {
            byte[] answer = new ENetECubeConnectionAnswer { DeviceId = 7, SecretAnswer = 99 }.ToByteArray();
            var decodedAnswer = Assert.IsType<ENetECubeConnectionAnswer>(ENet2MessageParser.Parse(answer, answer.Length));
            Assert.Equal(99u, decodedAnswer.SecretAnswer);

            byte[] secret = new ENetECubeConnectionSecret { SequenceNumber = 5, SessionKey = 1234 }.ToByteArray();
            var decodedSecret = Assert.IsType<ENetECubeConnectionSecret>(ENet2MessageParser.Parse(secret, secret.Length));
            Assert.Equal(1234u, decodedSecret.SessionKey);
        }
    }
}
