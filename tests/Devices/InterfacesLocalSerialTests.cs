using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.Serial.Topology;
using Xunit;

namespace Torverex.Tests.Devices
{
  /// <summary>
  /// A pseudo terminal pair from libc stands in for a host RS-232 port: LocalSerialInterface opens
  /// the slave side through System.IO.Ports, the test reads the master side.
  /// </summary>
  internal sealed class PtyPair : IDisposable
  {
    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);

    public PtyPair()
    {
      int fd = posix_openpt(0x2 | 0x100); // O_RDWR | O_NOCTTY
      if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0) throw new IOException("no pseudo terminal");
      SlaveName = Marshal.PtrToStringAnsi(ptsname(fd));
      Master = new FileStream(new SafeFileHandle(fd, true), FileAccess.ReadWrite, 1);
    }

    public string SlaveName { get; }

    public FileStream Master { get; }

    public void Dispose() => Master.Dispose();
  }

  /// <summary>A devices manager that answers every call with its type's default (not muted).</summary>
  public class DefaultAnswers : System.Reflection.DispatchProxy
  {
    protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
      => targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
  }

  // LocalSerialInterface takes the protection service from the IoC container
  [Collection("IoC")]
  public class InterfacesLocalSerialTests
  {
    [Fact]
    public void PortThatTheSystemDoesNotListStaysClosedEvenWhenItExists()
    {
      if (!OperatingSystem.IsLinux()) return;
      using var pty = new PtyPair();
      Assert.True(File.Exists(pty.SlaveName));
      Assert.DoesNotContain(pty.SlaveName, System.IO.Ports.SerialPort.GetPortNames());

      var device = new SystemDevice(new SystemModel(), LocalSerialPortType.LocalSerialPort);
      var bus = device.FindSoleInterface(SerialRs232BusInterface.Type);
      bus.GetAttribute(SerialBusInterfaceAttributes.AttributePort).Value = pty.SlaveName;
      bus.GetAttribute(SerialBusInterfaceAttributes.AttributeActive).Value = true;
      var livePort = new LiveSerialPort(System.Reflection.DispatchProxy.Create<Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager, DefaultAnswers>(), device, pty.SlaveName,
        new StringPropertyDescriptor("Name", PropertyAccess.ReadWritePersistent, true, "Name", "Serial Port"));
      using var serial = new LocalSerialInterface(device, livePort);

      // The active configuration names an existing pseudo terminal, but LocalSerialInterface opens
      // only ports that SerialPort.GetPortNames lists: the port stays closed and offline, and
      // sending reports failure before the licence gate is reached.
      Assert.Equal("Serial Port: " + pty.SlaveName, livePort.Name);
      Assert.False(livePort.IsOnline);
      Assert.False(serial.SendData(0, new byte[] { 0x41, 0x42, 0x43 }));
      Assert.False(pty.Master.ReadAsync(new byte[16], 0, 16).Wait(300));
    }
  }
}
