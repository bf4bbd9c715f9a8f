using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.MDns;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Network;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// mDNS discovery as the core joins it: the SymplTrace repository asks the service discovery for
  /// its service, and a sensor controller that answers (here on 127.0.0.1:5353) becomes a live device.
  /// </summary>
  [Collection("MDns")]
  public class MDnsServiceDiscoveryTests
  {
    /// <summary>Keeps the live devices added; answers the rest with defaults.</summary>
    public class AddedDevices : DispatchProxy
    {
      public readonly BlockingCollection<ILiveDevice> Added = new BlockingCollection<ILiveDevice>();

      protected override object Invoke(MethodInfo targetMethod, object[] args)
      {
        if (targetMethod.Name == "AddLiveDevice")
          Added.Add((ILiveDevice)args[0]);
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
      }
    }

    private static void Name(List<byte> data, string name)
    {
      foreach (string label in name.Split('.'))
      {
        data.Add((byte)label.Length);
        data.AddRange(Encoding.ASCII.GetBytes(label));
      }
      data.Add(0);
    }

    private static void Record(List<byte> data, string owner, ushort type, List<byte> rdata)
    {
      Name(data, owner);
      data.AddRange(new byte[] { 0, (byte)type, 0x80, 1, 0, 0, 0, 120, 0, (byte)rdata.Count });
      data.AddRange(rdata);
    }

    /// <summary>A reply with two answers: PTR service -> instance, SRV instance -> host.</summary>
    private static byte[] Reply(string service, string instance, string host)
    {
      var data = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 2, 0, 0, 0, 0 };
      var ptr = new List<byte>();
      Name(ptr, instance);
      Record(data, service, 12, ptr);
      var srv = new List<byte> { 0, 0, 0, 0, 0x11, 0xC7 };
      Name(srv, host);
      Record(data, instance, 33, srv);
      return data.ToArray();
    }

    [Fact]
    public void SensorControllerAnsweringTheQueryBecomesALiveDevice()
    {
      // Discovery listens on the machine's Ethernet adapters; with none there is nothing to listen on.
      if (!NetworkInfo.Adapters.Any(a => a.Ipv4Addresses.Count > 0))
        return;
      // The controller's configuration logs to a repository named by 025's hidden-string getter.
      LogRepositories.Ensure("Torverex.SymplTrace", (string)typeof(SymplTraceConnection).Assembly.GetType("A.LFD")
        .GetMethod("K", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { 5051 }));
      IDevicesManager manager = DispatchProxy.Create<IDevicesManager, AddedDevices>();
      var added = ((AddedDevices)(object)manager).Added;

      using var discovery = new ServiceDiscovery();
      using var repository = new SymplTraceRepository(discovery, manager);
      repository.IsEnabled = true;
      using var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
      byte[] reply = Reply("_symplTraceTcp", "Tracer 42._symplTraceTcp", "trace42.local");

      // The discovery takes up the new service at its next query round (every 10 s); the answer
      // is repeated until it is taken.
      ILiveDevice device = null;
      for (int i = 0; i < 60 && device == null; i++)
      {
        responder.Send(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, 5353));
        added.TryTake(out device, 500);
      }

      var controller = Assert.IsType<LiveSymplTraceController>(device);
      Assert.Equal("trace42", controller.Identifier);
      var configuration = Assert.IsType<SymplTraceControllerDeviceConfiguration>(controller.DeviceConfiguration);
      Assert.Equal(IPAddress.Loopback, configuration.GetPropertyValue(SymplTraceControllerDeviceConfiguration.ReachableAddressProperty));
      Assert.Equal("Tracer 42", configuration.GetPropertyValue(configuration.NameProperty));
    }
  }

  /// <summary>
  /// Runs alone: the reply goes to 127.0.0.1:5353, which every service discovery of a core started
  /// by another test (in process or the console) also binds, and only one of them gets it.
  /// </summary>
  [CollectionDefinition("MDns", DisableParallelization = true)]
  public class MDnsCollection
  {
  }
}
