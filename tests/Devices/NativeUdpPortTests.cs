using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using Torverex.Devices.Net;
using Torverex.Fundamentals.Memory;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class NativeUdpPortTests
  {
    private sealed class Callback : IUdpPortCallback
    {
      public readonly ManualResetEventSlim Started = new();
      public readonly ManualResetEventSlim Received = new();
      public byte[] Data;

      public void SendDiscoveryMessage() => Started.Set();

      public unsafe void HandleReceivedLocalMessage(byte* buffer, int receivedLength)
      {
        Data = new ReadOnlySpan<byte>(buffer, receivedLength).ToArray();
        Received.Set();
      }

      public unsafe void HandleReceivedMessage(SockAddrIn* senderIp, byte* buffer, int receivedLength) => HandleReceivedLocalMessage(buffer, receivedLength);

      public void SendDisconnectAll() { }
    }

    private static int FreeUdpPort()
    {
      using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
      return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    [Fact]
    public unsafe void PortReceivesDatagramsAndSendsBuffers()
    {
      if (!OperatingSystem.IsLinux())
        return;

      uint loopback = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes(), 0);
      uint mask = BitConverter.ToUInt32(IPAddress.Parse("255.0.0.0").GetAddressBytes(), 0);
      int portNumber = FreeUdpPort();
      var callback = new Callback();

      using var port = NativeUdpPort.Create(NullLogger.Instance, callback, new SockAddrIn(new InAddr(loopback), 0), new SockAddrIn(new InAddr(mask), 0), (ushort)portNumber, "lo");
      Assert.True(callback.Started.Wait(5000), "receive socket did not come up");

      using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        sender.Send(new byte[] { 1, 2, 3 }, 3, new IPEndPoint(IPAddress.Loopback, portNumber));
      Assert.True(callback.Received.Wait(5000), "datagram not handed to the callback");
      Assert.Equal(new byte[] { 1, 2, 3 }, callback.Data);

      using var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
      listener.Client.ReceiveTimeout = 5000;
      using var buffer = new Unmanaged<SendBuffer>(1);
      buffer.Item->Receiver = new SockAddrIn(new InAddr(loopback), (ushort)IPAddress.HostToNetworkOrder((short)((IPEndPoint)listener.Client.LocalEndPoint).Port));
      buffer.Item->UsedLength = 2;
      buffer.Item->Buffer[0] = 0x41;
      buffer.Item->Buffer[1] = 0x42;
      Assert.True(port.SendMessage(buffer.Item));
      IPEndPoint from = null;
      Assert.Equal(new byte[] { 0x41, 0x42 }, listener.Receive(ref from));
    }
  }
}
