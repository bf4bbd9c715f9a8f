using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.SymplTrace;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class SymplTraceConnectionTests
  {
    /// <summary>The sensor controller's side: a listener on the controller's fixed port 4551, on a loopback address of its own.</summary>
    private static TcpListener StartController(out IPAddress address)
    {
      var random = new Random();
      for (var attempt = 0; ; attempt++)
      {
        address = new IPAddress(new byte[] { 127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
        var listener = new TcpListener(address, 4551);
        try
        {
          listener.Start();
          return listener;
        }
        catch (SocketException) when (attempt < 10)
        {
        }
      }
    }

    private static byte[] ReadExactly(NetworkStream stream, int count)
    {
      var buffer = new byte[count];
      var read = 0;
      while (read < count)
      {
        var n = stream.Read(buffer, read, count - read);
        Assert.True(n > 0, "controller side closed");
        read += n;
      }
      return buffer;
    }

    /// <summary>The live controller at the stand-in's address.</summary>
    internal static LiveSymplTraceController CreateLiveController(IPAddress address)
    {
      // The configuration logs to a repository named by 025's hidden-string getter.
      LogRepositories.Ensure((string)typeof(SymplTraceConnection).Assembly.GetType("A.LFD")
        .GetMethod("K", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { 5051 }));
      return new LiveSymplTraceController(new A.DevicesManager(null, DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.Threading.ISynchronizationTarget>(), DevicesManagerTests.DefaultProxy.Create<Torverex.Contracts.Internal.ISympholightConfigurationInternal>()),
        DevicesManagerTests.DefaultProxy.Create<ISystemDeviceType>(), "st-1", address, "SymplTrace 1");
    }

    [Fact]
    public void Connection_SendsAndReceivesFramedJsonMessages()
    {
      var listener = StartController(out var address);
      try
      {
        var live = CreateLiveController(address);
        var received = new ManualResetEventSlim(false);
        SymplTraceMessageReceivedEventArgs message = null;
        using (var connection = new SymplTraceConnection(live))
        {
          connection.MessageReceived += (s, e) => { message = e; received.Set(); };
          var accept = listener.AcceptTcpClientAsync();
          Assert.True(accept.Wait(TimeSpan.FromSeconds(10)), "no connection to the controller");
          using var client = accept.Result;
          client.ReceiveTimeout = 10000;
          var stream = client.GetStream();
          var sw = Stopwatch.StartNew();
          while (!connection.IsConnected && sw.ElapsedMilliseconds < 10000) Thread.Sleep(10);
          Assert.True(connection.IsConnected);

          // Outgoing: "DS", type and payload length little-endian, then the JSON payload.
          connection.SendMessage(SymplTraceMessageType.SetConfigRequest, new JObject { ["DEV_NAME"] = "Hall" });
          var header = ReadExactly(stream, 6);
          Assert.Equal((byte)'D', header[0]);
          Assert.Equal((byte)'S', header[1]);
          Assert.Equal((ushort)SymplTraceMessageType.SetConfigRequest, BitConverter.ToUInt16(header, 2));
          var payload = JObject.Parse(Encoding.UTF8.GetString(ReadExactly(stream, BitConverter.ToUInt16(header, 4))));
          Assert.Equal("Hall", payload["DEV_NAME"].Value<string>());

          // Incoming: the same frame from the controller raises MessageReceived.
          var json = Encoding.UTF8.GetBytes("{\"name\":\"ST-A\"}");
          var frame = new byte[6 + json.Length];
          frame[0] = (byte)'D';
          frame[1] = (byte)'S';
          BitConverter.GetBytes((ushort)SymplTraceMessageType.DeviceInfoResponse).CopyTo(frame, 2);
          BitConverter.GetBytes((ushort)json.Length).CopyTo(frame, 4);
          json.CopyTo(frame, 6);
          stream.Write(frame);

          Assert.True(received.Wait(TimeSpan.FromSeconds(10)), "no message received");
          Assert.Equal(SymplTraceMessageType.DeviceInfoResponse, message.MessageType);
          Assert.Equal("ST-A", message.Payload["name"].Value<string>());
        }
      }
      finally
      {
        listener.Stop();
      }
    }

    [Fact]
    public void Connection_ReportsTheLossWhenTheControllerCloses()
    {
      var listener = StartController(out var address);
      try
      {
        var live = CreateLiveController(address);
        var lost = new ManualResetEventSlim(false);
        using (var connection = new SymplTraceConnection(live))
        {
          connection.IsConnectedChanged += (s, e) => { if (!e.Value) lost.Set(); };
          var accept = listener.AcceptTcpClientAsync();
          Assert.True(accept.Wait(TimeSpan.FromSeconds(10)), "no connection to the controller");
          var sw = Stopwatch.StartNew();
          while (!connection.IsConnected && sw.ElapsedMilliseconds < 10000) Thread.Sleep(10);
          Assert.True(connection.IsConnected);

          // The controller closes the link: subscribers hear of it before the 5 s retry wait ends.
          accept.Result.Close();
          Assert.True(lost.Wait(TimeSpan.FromSeconds(4)), "no disconnected event");
          Assert.False(connection.IsConnected);
        }
      }
      finally
      {
        listener.Stop();
      }
    }
  }
}
