using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.DumRdmController;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// Stand-in of an RDM line: a controller device whose requests are answered by simulated
  /// ANSI E1.20 responders (discovery, mute, GET/SET of a few parameters, one sensor).
  /// Frames in both directions are wire frames.
  /// </summary>
  internal sealed class RdmStandInController : RdmControllerDevice
  {
    public RdmStandInController(Guid guid, RdmManager rdmManager, params RdmStandInResponder[] responders)
      : base(guid, rdmManager)
    {
      Responders = responders.ToList();
    }

    public List<RdmStandInResponder> Responders { get; }

    public RdmPortDevice Port { get; set; }

    /// <summary>Frames of every request sent, in order.</summary>
    public readonly System.Collections.Concurrent.ConcurrentQueue<byte[]> Sent = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();


    public override void SendRdmRequest(RdmRequest request)
    {
      Sent.Enqueue(request.Data);
      byte[] reply = Answer(request.Data);
      // No answer is reported as an empty packet, as an RDM interface reports a timeout.
      Port?.RdmMessageReceived(new RdmDatagram(request.SourcePort, reply ?? new byte[0], request.PacketId, (ushort)(reply?.Length ?? 0)));
    }

    protected override void OnDispose()
    {
    }

    private byte[] Answer(byte[] frame)
    {
      // Header (E1.20 table 6-1): dest 3..8, src 9..14, tn 15, port 16, count 17, sub 18..19, cc 20, pid 21..22, pdl 23
      ulong dest = ReadUid(frame, 3);
      byte cc = frame[20];
      ushort pid = (ushort)((frame[21] << 8) | frame[22]);
      byte pdl = frame[23];
      byte[] data = frame.Skip(24).Take(pdl).ToArray();

      if (cc == 0x10 && pid == 0x0001) // DISC_UNIQUE_BRANCH
      {
        ulong lower = ReadUid(data, 0), upper = ReadUid(data, 6);
        var inRange = Responders.Where(r => !r.Muted && r.Uid >= lower && r.Uid <= upper).ToList();
        if (inRange.Count == 0) return null;
        if (inRange.Count > 1) return new byte[] { 0xFE, 0xFE, 0x13, 0x77, 0x00, 0xAA, 0x5A, 0x01, 0x02 };
        return EncodeDiscoveryResponse(inRange[0].Uid);
      }

      var targets = Responders.Where(r => dest == 0xFFFFFFFFFFFF || r.Uid == dest).ToList();
      if (cc == 0x10 && (pid == 0x0002 || pid == 0x0003)) // DISC_MUTE / DISC_UN_MUTE
      {
        foreach (var r in targets) r.Muted = pid == 0x0002;
        if (dest == 0xFFFFFFFFFFFF || targets.Count == 0) return null;
        return BuildResponse(frame, targets[0], 0x00, new byte[] { 0x00, 0x00 });
      }

      if (targets.Count != 1 || dest == 0xFFFFFFFFFFFF) return null;
      var responder = targets[0];
      byte[] reply = cc == 0x20 ? responder.Get(pid, data) : cc == 0x30 ? responder.Set(pid, data) : null;
      ushort nackReason = responder.NackReason; // NACK_REASON_UNKNOWN_PID unless the responder gave another
      responder.NackReason = 0x0000;
      return reply == null
        ? BuildResponse(frame, responder, 0x02, new byte[] { (byte)(nackReason >> 8), (byte)nackReason })
        : BuildResponse(frame, responder, 0x00, reply);
    }

    private static byte[] BuildResponse(byte[] request, RdmStandInResponder responder, byte responseType, byte[] data)
    {
      var frame = new byte[24 + data.Length + 2];
      frame[0] = 0xCC;
      frame[1] = 0x01;
      frame[2] = (byte)(24 + data.Length);
      Array.Copy(request, 9, frame, 3, 6);             // destination = requester
      WriteUid(frame, 9, responder.Uid);               // source = responder
      frame[15] = request[15];                         // transaction number
      frame[16] = responseType;
      frame[17] = 0;
      frame[18] = request[18];
      frame[19] = request[19];
      frame[20] = (byte)(request[20] + 1);             // response command class
      frame[21] = request[21];
      frame[22] = request[22];
      frame[23] = (byte)data.Length;
      Array.Copy(data, 0, frame, 24, data.Length);
      ushort sum = 0;
      for (int i = 0; i < 24 + data.Length; i++) sum += frame[i];
      frame[frame.Length - 2] = (byte)(sum >> 8);
      frame[frame.Length - 1] = (byte)sum;
      return frame;
    }

    private static byte[] EncodeDiscoveryResponse(ulong uid)
    {
      var result = new List<byte> { 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xAA };
      ushort sum = 0;
      for (int i = 5; i >= 0; i--)
      {
        byte b = (byte)(uid >> (8 * i));
        byte b1 = (byte)(b | 0xAA), b2 = (byte)(b | 0x55);
        result.Add(b1);
        result.Add(b2);
        sum += b1;
        sum += b2;
      }
      result.Add((byte)((sum >> 8) | 0xAA));
      result.Add((byte)((sum >> 8) | 0x55));
      result.Add((byte)(sum | 0xAA));
      result.Add((byte)(sum | 0x55));
      return result.ToArray();
    }

    private static ulong ReadUid(byte[] b, int offset)
    {
      ulong v = 0;
      for (int i = 0; i < 6; i++) v = (v << 8) | b[offset + i];
      return v;
    }

    private static void WriteUid(byte[] b, int offset, ulong uid)
    {
      for (int i = 0; i < 6; i++) b[offset + i] = (byte)(uid >> (8 * (5 - i)));
    }
  }

  /// <summary>
  /// One simulated RDM responder: root device without sub-devices, one temperature sensor.
  /// </summary>
  internal sealed class RdmStandInResponder
  {
    public RdmStandInResponder(ushort manufacturerId, uint deviceId)
    {
      Uid = ((ulong)manufacturerId << 32) | deviceId;
    }

    public ulong Uid { get; }

    public RdmUniqueId UniqueId => new RdmUniqueId((ushort)(Uid >> 32), (uint)Uid);

    public bool Muted { get; set; }

    public ushort DmxStartAddress { get; set; } = 1;

    public string Label { get; set; } = "Stand-in";

    public short SensorValue { get; set; } = 215;

    public int SetCount;

    /// <summary>When set, every SET is answered with a NACK.</summary>
    public bool RefuseSets { get; set; }

    /// <summary>When set, SENSOR_DEFINITION is answered with a NACK.</summary>
    public bool RefuseSensorDefinition { get; set; }

    /// <summary>DMX footprint given in DEVICE_INFO.</summary>
    public ushort Footprint { get; set; } = 4;

    /// <summary>When set, SLOT_DESCRIPTION is in the supported parameters.</summary>
    public bool SupportsSlotDescription { get; set; }

    /// <summary>Slots from this number up have no description and are answered with NACK_REASON_DATA_OUT_OF_RANGE.</summary>
    public ushort DescribedSlots { get; set; } = ushort.MaxValue;

    /// <summary>Slot numbers asked with SLOT_DESCRIPTION, in order.</summary>
    public readonly System.Collections.Concurrent.ConcurrentQueue<ushort> SlotDescriptionRequests = new System.Collections.Concurrent.ConcurrentQueue<ushort>();

    /// <summary>Reason of the NACK sent when Get or Set returns null.</summary>
    public ushort NackReason { get; set; }

    public byte[] Get(ushort pid, byte[] data)
    {
      switch (pid)
      {
        case 0x0050: // SUPPORTED_PARAMETERS
          return SupportsSlotDescription ? Words(0x0082, 0x0200, 0x0201, 0x0121) : Words(0x0082, 0x0200, 0x0201);
        case 0x0060: // DEVICE_INFO
          return new byte[] { 0x01, 0x00, 0x01, 0x02, 0x01, 0x01, 0x00, 0x00, 0x00, 0x01, (byte)(Footprint >> 8), (byte)Footprint, 0x01, 0x01,
                              (byte)(DmxStartAddress >> 8), (byte)DmxStartAddress, 0x00, 0x00, 0x01 };
        case 0x0082: // DEVICE_LABEL
          return Encoding.ASCII.GetBytes(Label);
        case 0x00C0: // SOFTWARE_VERSION_LABEL
          return Encoding.ASCII.GetBytes("1.0");
        case 0x00F0: // DMX_START_ADDRESS
          return Words(DmxStartAddress);
        case 0x1000: // IDENTIFY_DEVICE
          return new byte[] { 0x00 };
        case 0x0200: // SENSOR_DEFINITION
          if (RefuseSensorDefinition) return null;
          return new byte[] { 0x00, 0x00, 0x01, 0x00, 0xFF, 0xD8, 0x03, 0xE8, 0x00, 0x00, 0x01, 0xF4, 0x02 }
            .Concat(Encoding.ASCII.GetBytes("Temp")).ToArray();
        case 0x0121: // SLOT_DESCRIPTION
        {
          ushort slot = (ushort)((data[0] << 8) | data[1]);
          SlotDescriptionRequests.Enqueue(slot);
          if (slot >= DescribedSlots)
          {
            NackReason = 0x0006; // NACK_REASON_DATA_OUT_OF_RANGE
            return null;
          }
          return Words(slot).Concat(Encoding.ASCII.GetBytes("Slot " + slot)).ToArray();
        }
        case 0x0201: // SENSOR_VALUE
          return new byte[] { 0x00, (byte)(SensorValue >> 8), (byte)SensorValue, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        default:
          return null;
      }
    }

    public byte[] Set(ushort pid, byte[] data)
    {
      if (RefuseSets) return null;
      switch (pid)
      {
        case 0x00F0:
          SetCount++;
          DmxStartAddress = (ushort)((data[0] << 8) | data[1]);
          return new byte[0];
        case 0x0082:
          SetCount++;
          Label = Encoding.ASCII.GetString(data);
          return new byte[0];
        case 0x1000:
          SetCount++;
          return new byte[0];
        default:
          return null;
      }
    }

    private static byte[] Words(params ushort[] values)
      => values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();
  }
}
