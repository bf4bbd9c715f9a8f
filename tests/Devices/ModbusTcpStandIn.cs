using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// A Modbus TCP server on loopback: reads MBAP frames and answers read holding/input registers
  /// from Registers. Answer can be replaced to send exception frames or nothing (null).
  /// </summary>
  internal sealed class ModbusTcpStandIn : IDisposable
  {
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource _stop = new CancellationTokenSource();
    private TcpClient _client;

    public ModbusTcpStandIn()
    {
      _listener.Start();
      Task.Run(ServeAsync);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public ConcurrentDictionary<ushort, ushort> Registers { get; } = new ConcurrentDictionary<ushort, ushort>();

    public BlockingCollection<byte[]> Requests { get; } = new BlockingCollection<byte[]>();

    public Func<byte[], byte[]> Answer { get; set; }

    /// <summary>Bytes per write of an answer; 0 writes it at once.</summary>
    public int Segment { get; set; }

    /// <summary>Drops the connection to the client.</summary>
    public void DropClient() => _client?.Close();

    public void Dispose()
    {
      _stop.Cancel();
      _client?.Close();
      _listener.Stop();
    }

    private async Task ServeAsync()
    {
      try
      {
        _client = await _listener.AcceptTcpClientAsync(_stop.Token);
        _client.NoDelay = true;
        NetworkStream stream = _client.GetStream();
        while (!_stop.IsCancellationRequested)
        {
          byte[] header = new byte[7];
          if (!await ReadExactly(stream, header)) return;
          int length = (header[4] << 8) | header[5];
          byte[] frame = new byte[6 + length];
          Array.Copy(header, frame, 7);
          if (!await ReadExactly(stream, new Memory<byte>(frame, 7, length - 1))) return;
          Requests.Add(frame);
          byte[] answer = (Answer ?? AnswerFromRegisters)(frame);
          // With a segment size, the answer goes out in pieces with a pause between them, as TCP
          // may deliver it.
          int segment = Segment > 0 ? Segment : int.MaxValue;
          for (int sent = 0; answer != null && sent < answer.Length; sent += segment)
          {
            if (sent > 0) await Task.Delay(50, _stop.Token);
            await stream.WriteAsync(answer.AsMemory(sent, Math.Min(answer.Length - sent, segment)), _stop.Token);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    private async Task<bool> ReadExactly(NetworkStream stream, Memory<byte> buffer)
    {
      int read = 0;
      while (read < buffer.Length)
      {
        int n = await stream.ReadAsync(buffer.Slice(read), _stop.Token);
        if (n == 0) return false;
        read += n;
      }
      return true;
    }

    public byte[] AnswerFromRegisters(byte[] request)
    {
      byte function = request[7];
      if (function != 0x03 && function != 0x04) return Exception(request, 0x01);
      int address = (request[8] << 8) | request[9];
      int count = (request[10] << 8) | request[11];
      byte[] pdu = new byte[2 + count * 2];
      pdu[0] = function;
      pdu[1] = (byte)(count * 2);
      for (int i = 0; i < count; i++)
      {
        Registers.TryGetValue((ushort)(address + i), out ushort value);
        pdu[2 + i * 2] = (byte)(value >> 8);
        pdu[3 + i * 2] = (byte)value;
      }
      return Frame(request, pdu);
    }

    public static byte[] Exception(byte[] request, byte code) => Frame(request, new byte[] { (byte)(request[7] | 0x80), code });

    /// <summary>MBAP header of the request (transaction, protocol, unit) around the answer PDU.</summary>
    public static byte[] Frame(byte[] request, byte[] pdu)
    {
      byte[] frame = new byte[7 + pdu.Length];
      Array.Copy(request, frame, 4);
      frame[4] = (byte)((pdu.Length + 1) >> 8);
      frame[5] = (byte)(pdu.Length + 1);
      frame[6] = request[6];
      Array.Copy(pdu, 0, frame, 7, pdu.Length);
      return frame;
    }
  }
}
