using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Xunit;

namespace Torverex.Tests.ENet
{
    /// <summary>
    /// A second Sympholight instance on loopback is seen by the first one's ENet discovery. Two
    /// ports in one subnet on one machine cannot both bind the subnet broadcast address, so the
    /// second instance's port has a narrower mask and its device info (built by its own discovery
    /// manager) goes to the first port directly, as its broadcast would.
    /// </summary>
    // ENetPortDiscoveryManager takes the protection service from the static IoC container that IoC tests rebuild and dispose
    [Collection("IoC")]
    public class SympholightInstanceDiscoveryTests
    {
        static SympholightInstanceDiscoveryTests()
        {
            LogRepositories.Ensure("ENet.Management.ENetPort", "Torverex.NotificationCenter", "ENet.Management.UdpScheduler", "Core", "Torverex.Log");
        }

        [Fact]
        public void ASecondInstanceOnLoopbackIsSeenAndItsOwnDeviceInfoIsNot()
        {
            if (!OperatingSystem.IsLinux())
                return;

            var mask = IPAddress.Parse("255.255.0.0");
            Guid firstId = Guid.NewGuid();
            Guid secondId = Guid.NewGuid();
            var firstPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.79.0.1"), mask);
            var secondPort = new ENetPort("lo", PhysicalAddress.None, IPAddress.Parse("127.79.1.1"), IPAddress.Parse("255.255.254.0"));
            ENetPortDiscoveryManager first = CreateInstance(firstPort, firstId, "first", out IENetSympholightDataProvider firstData);
            ENetPortDiscoveryManager second = CreateInstance(secondPort, secondId, "second", out IENetSympholightDataProvider secondData);
            using var found = new ManualResetEventSlim();
            IRemoteENet2DeviceSympholight seen = null;
            int selfSeen = 0;
            first.OnEvent += (s, e) =>
            {
                if (e.Event == ENetDiscoveryEvent.DeviceFound && e.Device is IRemoteENet2DeviceSympholight instance)
                {
                    if (instance.InstanceId == firstId)
                    {
                        Interlocked.Increment(ref selfSeen);
                    }
                    else if (instance.InstanceId == secondId)
                    {
                        seen = instance;
                        found.Set();
                    }
                }
            };

            try
            {
                firstPort.Enable();
                secondPort.Enable();
                first.Enable();
                second.Enable();

                // The first instance's own device info comes back to it unanswered; the second's
                // makes a remote Sympholight device. The port drops what it cannot send in time,
                // so both are sent again until the second instance is seen or 10 s have passed.
                var target = new IPEndPoint(firstPort.IpAddress, 31772);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (!found.IsSet && watch.ElapsedMilliseconds < 10000)
                {
                    secondPort.SendMessage(ENetPortDiscoveryManager.CreateENetDeviceInfoSympholight(first, firstData, "first", 0, Guid.Empty, DateTime.MinValue, string.Empty, Guid.Empty, 0, 0, new ENetTemperature(), new ENetTemperature()), target);
                    secondPort.SendMessage(ENetPortDiscoveryManager.CreateENetDeviceInfoSympholight(second, secondData, "second", 0, Guid.Empty, DateTime.MinValue, string.Empty, Guid.Empty, 0, 0, new ENetTemperature(), new ENetTemperature()), target);
                    found.Wait(250);
                }

                Assert.True(found.IsSet, "the second instance was not seen");
                Assert.Equal(IPAddress.Parse("127.79.1.1"), seen.IpAddress);
                Assert.Equal("second", seen.Name);
                Assert.Equal(0, Volatile.Read(ref selfSeen));
            }
            finally
            {
                first.Disable();
                second.Disable();
                secondPort.Disable();
                firstPort.Disable();
            }
        }

        private static ENetPortDiscoveryManager CreateInstance(ENetPort port, Guid instanceId, string name, out IENetSympholightDataProvider dataProvider)
        {
            dataProvider = DefaultsProxy.Create<IENetSympholightDataProvider>(new()
            {
                ["LocalName"] = _ => name,
                ["Configuration"] = _ => DefaultsProxy.Create<ISympholightConfigurationInternal>(new()
                {
                    ["InstanceId"] = _ => instanceId
                }),
                ["PlatformFeatures"] = _ => DefaultsProxy.Create<IPlatformFeatures>(),
                ["DateTimeProvider"] = _ => DefaultsProxy.Create<Torverex.Base.Utils.IDateTimeProvider>(),
            });
            var temperatures = DefaultsProxy.Create<IControllerTemperatureProvider>(new()
            {
                ["GetMaximumTemperature"] = _ => double.NaN
            });
            return new ENetPortDiscoveryManager(port, true, new VersionNo(1, 0, 0), new VersionNo(2, 0, 0), dataProvider, temperatures, ENetDeviceType.Sympholight);
        }
    }
}
