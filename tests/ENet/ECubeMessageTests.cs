using System;
using A;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Xunit;

namespace Torverex.Tests.ENet
{
    public class ECubeMessageTests
    {
        private static ENetECubeDmxDataPacket Header(ushort port, ushort length, byte packetNumber = 0, byte total = 1, uint offset = 0)
        {
            return new ENetECubeDmxDataPacket
            {
                ECubeDmxDataPacketMagic = ENetECubeDmxDataPacket.Magic,
                Type = ECubeDmxType.Dmx,
                PacketId = 77,
                SourceUniverse = port,
                OutputPort = port,
                PacketLength = length,
                PacketNumber = packetNumber,
                TotalPacketCount = total,
                PacketOffset = offset
            };
        }

        [Fact]
        public void PairedDmxFramesArriveAsECubeDmxSendWithStartCodeAndSlots()
        {
            // Filled as ENet2DmxInterfaceSympl.ScheduleUpdate fills a pair of ports.
            byte[] universe0 = new byte[512];
            byte[] universe1 = new byte[512];
            for (int i = 0; i < 512; ++i)
            {
                universe0[i] = (byte)i;
                universe1[i] = (byte)(255 - i % 256);
            }

            ENetECubeDmxSend send = ENet2MessageCreator.CreateENetECubeDmxSend();
            send.PacketCount = 2;
            send.PacketHeader1 = Header(0, 513);
            send.PacketData1 = universe0;
            send.StartByte1 = 0x00;
            send.StartByteLength1 = 1;
            send.PacketHeader2 = Header(1, 513);
            send.PacketData2 = universe1;
            send.StartByte2 = 0xCC;
            send.StartByteLength2 = 1;
            send.SequenceNumber = 101;

            byte[] datagram = send.ToByteArray();
            var received = Assert.IsType<ENetECubeDmxSend>(ENet2MessageParser.Parse(datagram, datagram.Length));

            Assert.Equal(MessageLayer2ECube.Dmx, received.MessageLayer2);
            Assert.Equal(MessageLayer3ECubeDmx.Send, received.MessageLayer3);
            Assert.Equal(101u, received.SequenceNumber);
            Assert.Equal(2, received.PacketCount);
            Assert.Equal(ENetECubeDmxDataPacket.Magic, received.PacketHeader1.ECubeDmxDataPacketMagic);
            Assert.Equal((ushort)1, received.PacketHeader2.OutputPort);
            Assert.Equal(513, received.Payload1.Length);
            Assert.Equal(0x00, received.Payload1[0]);
            Assert.Equal(universe0, received.Payload1[1..]);
            Assert.Equal(0xCC, received.Payload2[0]);
            Assert.Equal(universe1, received.Payload2[1..]);
        }

        [Fact]
        public void SegmentedEpixFrameCarriesStartBytesOnlyInTheFirstSegment()
        {
            // An Epix port with 2048 slots: 2050 octets in segments of 1337 and 713, as
            // ENet2DmxInterfaceSympl segments it.
            byte[] data = new byte[2048];
            for (int i = 0; i < data.Length; ++i)
                data[i] = (byte)(i * 7);

            ENetECubeDmxSend first = ENet2MessageCreator.CreateENetECubeDmxSend();
            first.PacketHeader1 = Header(0, 1337, 0, 2, 0);
            first.PacketData1 = data;
            first.StartByteLength1 = 2;
            first.SourceOffset1 = 0 + 2 - 2;

            ENetECubeDmxSend second = ENet2MessageCreator.CreateENetECubeDmxSend();
            second.PacketHeader1 = Header(0, 713, 1, 2, 1337);
            second.PacketData1 = data;
            second.StartByteLength1 = 0;
            second.SourceOffset1 = 1337 + 0 - 2;

            byte[] d1 = first.ToByteArray();
            byte[] d2 = second.ToByteArray();
            byte[] p1 = ((ENetECubeDmxSend)ENet2MessageParser.Parse(d1, d1.Length)).Payload1;
            byte[] p2 = ((ENetECubeDmxSend)ENet2MessageParser.Parse(d2, d2.Length)).Payload1;

            Assert.Equal(new byte[] { 0, 0 }, p1[..2]);
            Assert.Equal(data[..1335], p1[2..]);
            Assert.Equal(data[1335..], p2);
        }

        [Fact]
        public void SensorDataMessageIsReportedAsTheControllersSensorInfo()
        {
            var message = new ENetECubeSensorData
            {
                SensorType = ECubeSensorType.Temperature,
                Unit = ECubeSensorUnit.Celsius,
                Prefix = ECubeSensorPrefix.Milli,
                Value = 23500
            };
            byte[] datagram = message.ToByteArray();

            var received = Assert.IsType<ENetECubeSensorData>(ENet2MessageParser.Parse(datagram, datagram.Length));
            SensorInfo info = SensorInfo.From("Chassis", new ENetECubeSensorValue(received));

            Assert.Equal("Chassis", info.Name);
            Assert.Equal(SensorType.Temperature, info.Type);
            Assert.Equal(23.5, info.Value, 6);
            Assert.Equal("°C", info.Unit);
        }

        [Fact]
        public void UnknownSensorTypeIsRefused()
        {
            var value = new ENetECubeSensorValue((ECubeSensorType)42, ECubeSensorUnit.None);

            Assert.Throws<System.ComponentModel.InvalidEnumArgumentException>(() => SensorInfo.From("x", value));
        }

        [Fact]
        public void SensorDataMessageBecomesTheControllersChassisReading()
        {
            var name = new StringPropertyDescriptor("Device name", PropertyAccess.ReadWrite, true, string.Empty, string.Empty, 32);
            var configuration = new ENet2DeviceConfigurationSymplPro(new ENetDeviceInfoECube(), name);
            byte[] datagram = new ENetECubeSensorData
            {
                SensorType = ECubeSensorType.Humidity,
                Unit = ECubeSensorUnit.Percent,
                Prefix = ECubeSensorPrefix.Deci,
                Value = 455
            }.ToByteArray();

            configuration.OnSensorData((ENetECubeSensorData)ENet2MessageParser.Parse(datagram, datagram.Length));

            ENetECubeSensorValue humidity = configuration.GetPropertyValue(ENet2DeviceConfigurationSymplPro.HumidityChassisProperty);
            Assert.Equal(45.5, humidity.ToDouble(), 6);
            SensorInfo info = SensorInfo.From("Humidity", humidity);
            Assert.Equal(SensorType.Humidity, info.Type);
            Assert.Equal("%", info.Unit);
            // The temperature keeps its initial reading.
            Assert.Equal(0.0, configuration.GetPropertyValue(ENet2DeviceConfigurationSymplPro.TemperatureChassisProperty).ToDouble());
        }
    }
}
