using System.Collections.Concurrent;
using Torverex.Modbus.Devices;

namespace Torverex.Tests.Modbus
{
  /// <summary>
  /// A Modbus RTU slave on the far side of the serial bus: takes the frames that a serial device
  /// sends through SendDataFrameToDevice and answers them through ReceiveDataFrameFromDevice, from
  /// its own registers and coils. Answer can be replaced to send broken or exception frames.
  /// </summary>
  internal sealed class ModbusDeviceStandIn
  {
    private readonly ISerialModbusDevice _device;

    public ModbusDeviceStandIn(ISerialModbusDevice device)
    {
      _device = device;
      _device.SendDataFrameToDevice += HandleSendDataFrameToDevice;
    }

    public ConcurrentDictionary<ushort, ushort> Registers { get; } = new ConcurrentDictionary<ushort, ushort>();

    public ConcurrentDictionary<ushort, bool> Coils { get; } = new ConcurrentDictionary<ushort, bool>();

    public BlockingCollection<byte[]> Requests { get; } = new BlockingCollection<byte[]>();

    public Func<byte[], byte[]> Answer { get; set; }

    public void Detach()
    {
      _device.SendDataFrameToDevice -= HandleSendDataFrameToDevice;
    }

    private void HandleSendDataFrameToDevice(object sender, DataFameEventArgs e)
    {
      byte[] request = e.DataFrameBytes;
      Requests.Add(request);
      byte[] answer = (Answer ?? AnswerFromMemory)(request);
      if (answer != null)
      {
        // The bus answers a little later, on another thread (not a pool thread, which a busy
        // machine may hand out late).
        new Thread(() =>
        {
          Thread.Sleep(5);
          _device.ReceiveDataFrameFromDevice(answer);
        }) { IsBackground = true }.Start();
      }
    }

    public byte[] AnswerFromMemory(byte[] request)
    {
      if (!CheckCrc(request)) return null;
      byte function = request[1];
      ushort address = (ushort)((request[2] << 8) | request[3]);
      ushort word = (ushort)((request[4] << 8) | request[5]);
      var pdu = new List<byte> { request[0], function };
      switch (function)
      {
        case 0x01:
          var bits = new byte[(word + 7) / 8];
          for (int i = 0; i < word; i++)
          {
            if (Coils.TryGetValue((ushort)(address + i), out bool on) && on) bits[i / 8] |= (byte)(1 << (i % 8));
          }
          pdu.Add((byte)bits.Length);
          pdu.AddRange(bits);
          break;
        case 0x03:
          pdu.Add((byte)(word * 2));
          for (int i = 0; i < word; i++)
          {
            Registers.TryGetValue((ushort)(address + i), out ushort value);
            pdu.Add((byte)(value >> 8));
            pdu.Add((byte)value);
          }
          break;
        case 0x05:
          Coils[address] = word == 0xFF00;
          pdu.AddRange(request.Skip(2).Take(4));
          break;
        case 0x06:
          Registers[address] = word;
          pdu.AddRange(request.Skip(2).Take(4));
          break;
        default:
          pdu[1] = (byte)(function | 0x80);
          pdu.Add(0x01);
          break;
      }
      return WithCrc(pdu.ToArray());
    }

    /// <summary>
    /// Modbus CRC16 (start 0xFFFF, reflected polynomial 0xA001), low byte first on the wire.
    /// </summary>
    public static ushort Crc(byte[] data, int count)
    {
      ushort crc = 0xFFFF;
      for (int i = 0; i < count; i++)
      {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
        {
          crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
        }
      }
      return crc;
    }

    public static byte[] WithCrc(byte[] frame)
    {
      ushort crc = Crc(frame, frame.Length);
      return frame.Concat(new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) }).ToArray();
    }

    public static bool CheckCrc(byte[] frame)
    {
      if (frame.Length < 4) return false;
      ushort crc = Crc(frame, frame.Length - 2);
      return frame[frame.Length - 2] == (byte)(crc & 0xFF) && frame[frame.Length - 1] == (byte)(crc >> 8);
    }
  }
}
