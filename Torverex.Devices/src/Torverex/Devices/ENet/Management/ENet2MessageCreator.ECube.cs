using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Serial.Topology;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The ECube messages of the functional interfaces (DMX, RDM, DALI, serial, EBus, digital and
    /// analog I/O) and of the file transfer. The layer selectors are set by the message classes;
    /// the session header is filled in when a connected device sends the message.
    /// </summary>
    public static partial class ENet2MessageCreator
    {
        #region ECube DMX

        internal static ENetECubeDmxSend CreateENetECubeDmxSend()
        {
            return new ENetECubeDmxSend();
        }

        internal static ENetECubeDmxSync CreateENetECubeDmxSync(uint frameId, uint nextFrameId)
        {
            return new ENetECubeDmxSync
            {
                FrameId = frameId,
                NextFrameId = nextFrameId
            };
        }

        internal static ENetECubeDmxListenerCfg CreateENetECubeDmxListenerCfg(ushort port, uint receiveLength, uint refreshInterval)
        {
            return new ENetECubeDmxListenerCfg
            {
                Port = port,
                ReceiveLength = receiveLength,
                RefreshInterval = refreshInterval
            };
        }

        internal static ENetECubeDmxListen CreateENetECubeDmxListen(ushort port, bool enable)
        {
            return new ENetECubeDmxListen
            {
                Port = port,
                Enable = enable
            };
        }

        internal static ENetECubeRdmSend CreateENetECubeRdmSend(uint packetId, ushort outputPort, byte[] rdmData)
        {
            return new ENetECubeRdmSend
            {
                PacketId = packetId,
                OutputPort = outputPort,
                PacketLength = (ushort)(rdmData?.Length ?? 0),
                RdmData = rdmData
            };
        }

        internal static ENetECubePictInfoRequest CreateENetECubePictInfoRequest(ushort port, byte index)
        {
            return new ENetECubePictInfoRequest
            {
                Port = port,
                Index = index
            };
        }

        #endregion

        #region ECube DALI

        internal static ENetECubeDaliCommand CreateENetECubeDaliCommand(byte lineNo, CommandPriority priority, ushort sendTimeout, byte bitCount, bool sendTwice, byte[] data)
        {
            return new ENetECubeDaliCommand
            {
                LineNo = lineNo,
                Priority = priority,
                SendTimeout = sendTimeout,
                BitCount = bitCount,
                SendTwice = sendTwice,
                Data = data
            };
        }

        #endregion

        #region ECube Serial

        internal static ENetECubeSerialConfig CreateENetECubeSerialConfig(byte port, uint baudrate, byte dataBits, SerialParity parity, byte stopBits)
        {
            return new ENetECubeSerialConfig
            {
                Port = port,
                Baudrate = baudrate,
                DataBits = dataBits,
                Parity = parity,
                StopBits = stopBits
            };
        }

        internal static ENetECubeSerialReceive CreateENetECubeSerialReceive(byte port, ECubeSerialRxFlags flags, uint watermark, uint timeout)
        {
            return new ENetECubeSerialReceive
            {
                Port = port,
                Flags = flags,
                Watermark = watermark,
                Timeout = timeout
            };
        }

        internal static ENetECubeSerialSend CreateENetECubeSerialSend(byte port, byte[] data)
        {
            return new ENetECubeSerialSend
            {
                Port = port,
                Data = data
            };
        }

        #endregion

        #region ECube EBus

        internal static ENetECubeEBusGetStatus CreateENetECubeEBusGetStatus()
        {
            return new ENetECubeEBusGetStatus();
        }

        internal static ENetECubeEBusWrite CreateENetECubeEBusWrite(ENetECubeEBusVariable[] variables)
        {
            return new ENetECubeEBusWrite
            {
                Variables = variables
            };
        }

        #endregion

        #region ECube Digital and Analog IO

        internal static ENetECubeDigitalIoRead CreateENetECubeDigitalIoRead(uint slotNumber, uint mask)
        {
            return new ENetECubeDigitalIoRead
            {
                SlotNumber = slotNumber,
                Mask = mask
            };
        }

        internal static ENetECubeDigitalIoWrite CreateENetECubeDigitalIoWrite(uint slotNumber, uint slotData, uint mask)
        {
            return new ENetECubeDigitalIoWrite
            {
                SlotNumber = slotNumber,
                SlotData = slotData,
                Mask = mask
            };
        }

        internal static ENetECubeAnalogIoRead CreateENetECubeAnalogIoRead(uint slotNumber)
        {
            return new ENetECubeAnalogIoRead
            {
                SlotNumber = slotNumber
            };
        }

        #endregion

        #region ECube File

        internal static ENetECubeFileOpen CreateENetECubeFileOpen(uint sequenceNumber, ENetECubeFileCommand command, uint fileSize, string fileName)
        {
            return new ENetECubeFileOpen
            {
                TransferSequenceNumber = sequenceNumber,
                Command = command,
                FileSize = fileSize,
                FileName = fileName
            };
        }

        internal static ENetECubeFileWrite CreateENetECubeFileWrite(uint sequenceNumber, ushort length, byte[] data)
        {
            return new ENetECubeFileWrite
            {
                TransferSequenceNumber = sequenceNumber,
                Length = length,
                Data = data
            };
        }

        internal static ENetECubeFileEndOfData CreateENetECubeFileEndOfData(uint sequenceNumber, uint fileSize, uint checksum)
        {
            return new ENetECubeFileEndOfData
            {
                TransferSequenceNumber = sequenceNumber,
                FileSize = fileSize,
                Checksum = checksum
            };
        }

        #endregion
    }
}
