using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Logic.Args;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.StateMachine;
using Torverex.Devices.Rdm.Structs;
using Xunit;
using Xunit.Abstractions;

namespace Torverex.Tests.Devices
{
  public class RdmEngineTests
  {
    private readonly ITestOutputHelper _output;

    static RdmEngineTests()
    {
      Memory = new log4net.Appender.MemoryAppender();
      log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository("Log"), Memory);
      log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(RdmEngineTests).Assembly), Memory);
    }

    internal static log4net.Appender.MemoryAppender Memory;

    private void DumpLog()
    {
      foreach (var e in Memory.PopAllEvents().GroupBy(e => e.LoggerName + e.RenderedMessage.Substring(0, Math.Min(40, e.RenderedMessage.Length))).Select(g => g.First()).Take(40))
      {
        _output.WriteLine($"{e.Level} {e.LoggerName}: {e.RenderedMessage} {e.ExceptionObject}");
      }
    }

    public RdmEngineTests(ITestOutputHelper output)
    {
      _output = output;
    }

    private sealed class Line : IDisposable
    {
      public RdmRunTimeModel RunTimeModel;
      public RdmModelManager ModelManager;
      public RdmManager Manager;
      public RdmStandInController Controller;
      public RdmPortDevice Port;
      public readonly System.Collections.Concurrent.ConcurrentBag<uint?> Described = new System.Collections.Concurrent.ConcurrentBag<uint?>();

      public Line(params RdmStandInResponder[] responders)
      {
        RunTimeModel = new RdmRunTimeModel(null);
        ModelManager = new RdmModelManager(new RdmDesignTimeModel(), RunTimeModel);
        Manager = new RdmManager(ModelManager);
        Controller = new RdmStandInController(Guid.NewGuid(), Manager, responders);
        Manager.AddController(Controller);
        Port = new RdmPortDevice(new RdmStateContext(), Controller, 0, 1);
        Controller.Port = Port;
        Controller.AddPort(Port);
        // What the DMX/RDM interface does with a port's discovery events: a device whose
        // discovery starts is added to the run-time model.
        Port.Engine.RdmDeviceDiscoveryEvent += (sender, e) =>
        {
          if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryStarted)
          {
            RunTimeModel.AddTopologyElement(e.Element);
          }
          else if (e.EventType == RdmDeviceDiscoveryEventType.DiscoveryCompleted)
          {
            Described.Add(e.Element.Id.DeviceId);
          }
        };
        Port.Enable();
      }

      public RdmTopologyElement Device(RdmStandInResponder responder)
        => RunTimeModel.FindTopologyElements(responder.UniqueId.ToFixtureIdentifier()).FirstOrDefault(e => e.Id.IsRootDevice());

      public void Dispose()
      {
        Port.Disable();
        Manager.Dispose();
      }
    }

    private static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
    {
      var sw = Stopwatch.StartNew();
      while (sw.ElapsedMilliseconds < milliseconds)
      {
        if (condition()) return true;
        Thread.Sleep(50);
      }
      return condition();
    }

    private static object Value(RdmTopologyElement device, string element, string attribute)
      => device?.GetAttribute(element, attribute)?.GetCurrentValue();

    /// <summary>
    /// A run-time model with a controller, one port and two root devices on it, as a discovery
    /// builds it.
    /// </summary>
    private static RdmTopologyElement[] PortWithTwoDevices(out RdmTopologyElement port)
    {
      var model = new RdmRunTimeModel(null);
      new RdmModelManager(new RdmDesignTimeModel(), model);
      var controllerId = Guid.NewGuid();
      model.AddTopologyElement(new RdmTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.Controller), DateTime.Now, model));
      port = new RdmTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.Port) { PortId = 0 }, DateTime.Now, model);
      model.AddTopologyElement(port);
      var devices = new[] { 0x101u, 0x102u }.Select(id => new RdmTopologyElement(new RdmModelElementId(controllerId, RdmModelElementTarget.RootDevice) { PortId = 0, ManufacturerId = 0x4A4C, DeviceId = id }, DateTime.Now, model)).ToArray();
      foreach (var device in devices)
      {
        model.AddTopologyElement(device);
      }
      return devices;
    }

    private static RdmStatusMessageWrapper StatusMessage(RdmStatusMessageType type)
      => new RdmStatusMessageWrapper(new RdmStatusMessage { StatusType = type, StatusMessageId = (RdmStatusMessageId)0x8001, Value1 = 3 }, null);

    [Fact]
    public void PortStatus_StaysErrorWhileOneOfItsDevicesReportsAnError()
    {
      var devices = PortWithTwoDevices(out var port);
      RdmModelHelper.SaveStatusMessage(devices[0], null, StatusMessage(RdmStatusMessageType.Error));
      RdmModelHelper.SaveStatusMessage(devices[1], null, StatusMessage(RdmStatusMessageType.Error));

      RdmModelHelper.SaveStatusMessage(devices[0], null, StatusMessage(RdmStatusMessageType.ErrorCleared));

      Assert.Equal(RdmFilterStatusType.ShowOk, devices[0].Status);
      Assert.Equal(RdmFilterStatusType.ShowError, port.Status);
    }

    [Fact]
    public void RepeatedStatusMessageWithoutDescription_IsStoredOnceAndCounted()
    {
      var device = PortWithTwoDevices(out _)[0];

      RdmModelHelper.SaveStatusMessage(device, null, StatusMessage(RdmStatusMessageType.Warning));
      RdmModelHelper.SaveStatusMessage(device, null, StatusMessage(RdmStatusMessageType.Warning));

      var stored = device.GetElement(RdmStaticDefs.StatusMessages).AttributesReadOnly.Values;
      Assert.Single(stored);
      Assert.Equal(1UL, ((Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmStatusMessageAttribute)stored.Single()).Value.Occurrences);
    }

    /// <summary>A STATUS_MESSAGES GET reply frame (E1.20) of one message, parsed as the port parses it.</summary>
    private static RdmResponse StatusReply(RdmStandInResponder from, byte responseType, byte statusMessageId)
    {
      var frame = new byte[24 + 9 + 2];
      frame[0] = 0xCC;
      frame[1] = 0x01;
      frame[2] = 24 + 9;
      for (int i = 0; i < 6; i++) frame[9 + i] = (byte)(from.Uid >> (8 * (5 - i)));
      frame[16] = responseType;
      frame[20] = 0x21; // GET_COMMAND_RESPONSE
      frame[22] = 0x30; // STATUS_MESSAGES
      frame[23] = 9;
      frame[26] = (byte)RdmStatusMessageType.Warning;
      frame[27] = statusMessageId; // read in host order, as the port reads it
      return RdmResponseHelper.GetRdmResponseFromResponse(frame, frame.Length, 0, 0);
    }

    [Fact]
    public void StatusMessagesOfADeviceWhoseOverflowBrokeOff_AreNotStoredUnderTheNextDevice()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101);
      var b = new RdmStandInResponder(0x4A4C, 0x00000202);
      var model = new RdmRunTimeModel(null);
      using (var manager = new RdmManager(new RdmModelManager(new RdmDesignTimeModel(), model)))
      {
        var port = new RdmPortDevice(new RdmStateContext(), new RdmStandInController(Guid.NewGuid(), manager), 0, 1);
        foreach (var responder in new[] { a, b })
        {
          model.AddTopologyElement(new RdmTopologyElement(responder.UniqueId.ToRootDeviceModelElementId(port), DateTime.Now, model));
        }
        var state = new RdmParameterValuesDiscoveryState(port);
        var request = new Torverex.Devices.Rdm.RdmRequests.DefaultBytePayloadGetParameterRequest(port)
          .BuildRequest(a.UniqueId, new byte[] { 0x02 }, (ushort)RdmParameterId.StatusMessages);

        // a sends the first part of its messages (ACK_OVERFLOW) and is not heard again; b then
        // reports one message (ACK).
        state.HandleRdmResponse(request, StatusReply(a, 0x03, 0x01));
        state.HandleRdmResponse(request, StatusReply(b, 0x00, 0x02));

        var stored = model.GetTopologyElement(b.UniqueId.ToRootDeviceModelElementId(port)).GetElement(RdmStaticDefs.StatusMessages).AttributesReadOnly.Values;
        Assert.Single(stored);
      }
    }

    [Fact]
    public void ValueReadForAnAttributeWithoutValue_IsStored()
    {
      var device = PortWithTwoDevices(out _)[0];
      var model = device.RdmRunTimeModel;
      var empty = new RdmElement(DateTime.Now, "DeviceLabel", RdmParameterPriority.Rare, model, device);
      empty.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmStringAttribute("DeviceLabel", model, empty, null, DateTime.Now));
      device.AddElement(empty);

      var read = new RdmElement(DateTime.Now, "DeviceLabel", RdmParameterPriority.Rare, model, device);
      read.AddAttribute(new Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmStringAttribute("DeviceLabel", model, read, "Spot 1", DateTime.Now));
      device.AddElement(read);

      Assert.Equal("Spot 1", Value(device, "DeviceLabel", "DeviceLabel"));
    }

    [Fact]
    public void Discovery_ReadsParametersAndSensors()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101) { Label = "Spot 1", DmxStartAddress = 17, SensorValue = 215 };
      using (var line = new Line(a))
      {
        bool read = WaitFor(() => Value(line.Device(a), "SensorValue 0", "PresentValue") != null
                                  && Value(line.Device(a), "DeviceLabel", "DeviceLabel") != null);
        DumpLog();
        Assert.True(read);
        var device = line.Device(a);
        Assert.Equal("Spot 1", Value(device, "DeviceLabel", "DeviceLabel"));
        Assert.Equal((ushort)17, Value(device, "DmxStartAddress", "DmxStartAddress"));
        Assert.Equal((ushort)0x0102, Value(device, "DeviceInfo", "DeviceModelID"));
        Assert.Equal((short)215, Value(device, "SensorValue 0", "PresentValue"));
        Assert.Equal((short)500, Value(device, "SensorDefinition 0", "NormalMaximumValue"));
      }
    }

    [Fact]
    public void SettingAParameterInTheModel_SendsSetToTheDevice()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101) { DmxStartAddress = 17 };
      using (var line = new Line(a))
      {
        Assert.True(WaitFor(() => Value(line.Device(a), "DmxStartAddress", "DmxStartAddress") != null));
        var attribute = (Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmUInt16Attribute)line.Device(a).GetAttribute("DmxStartAddress", "DmxStartAddress");

        attribute.Value = 42;

        bool written = WaitFor(() => a.DmxStartAddress == 42, 10000);
        DumpLog();
        Assert.True(written);
        Assert.True(WaitFor(() => attribute.ValueState == Torverex.Devices.Rdm.Enum.RdmValueState.Confirmed, 10000));
      }
    }

    [Fact]
    public void RefusedSet_RevertsTheModelValue()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101) { DmxStartAddress = 17, RefuseSets = true };
      using (var line = new Line(a))
      {
        Assert.True(WaitFor(() => Value(line.Device(a), "DmxStartAddress", "DmxStartAddress") != null));
        var attribute = (Torverex.Devices.Rdm.Model.AttributeDefinitions.RdmUInt16Attribute)line.Device(a).GetAttribute("DmxStartAddress", "DmxStartAddress");

        attribute.Value = 42;

        bool reverted = WaitFor(() => attribute.Value == 17 && attribute.ValueState == Torverex.Devices.Rdm.Enum.RdmValueState.Confirmed, 10000);
        DumpLog();
        Assert.True(reverted);
        Assert.Equal((ushort)17, a.DmxStartAddress);
      }
    }

    [Fact]
    public void ResponderLeavingTheLine_IsReportedLost()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101);
      var b = new RdmStandInResponder(0x4A4C, 0x00000202);
      using (var line = new Line(a, b))
      {
        // b leaves once its discovery has read it: a responder leaving during its own reading is
        // skipped by the discovery's timeouts and is reported lost only by the later polling.
        Assert.True(WaitFor(() => line.Described.Contains(a.UniqueId.DeviceId) && line.Described.Contains(b.UniqueId.DeviceId), 60000));
        var lost = new System.Collections.Concurrent.ConcurrentBag<RdmUniqueId>();
        line.Port.Engine.RdmDeviceLost += (sender, e) => lost.Add(e.Identifier.RdmUniqueId);

        line.Controller.Responders.Remove(b);

        bool reported = WaitFor(() => lost.Contains(b.UniqueId), 30000);
        DumpLog();
        Assert.True(reported);
        Assert.DoesNotContain(a.UniqueId, lost);
      }
    }

    [Fact]
    public void ChangedSensorValue_IsReadAgain()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101) { SensorValue = 215 };
      using (var line = new Line(a))
      {
        Assert.True(WaitFor(() => (short?)Value(line.Device(a), "SensorValue 0", "PresentValue") == 215));

        a.SensorValue = -12;

        bool updated = WaitFor(() => (short?)Value(line.Device(a), "SensorValue 0", "PresentValue") == -12, 30000);
        DumpLog();
        Assert.True(updated);
      }
    }

    [Fact]
    public void RefusedSensorDefinition_DoesNotHoldUpTheDiscovery()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101) { SensorValue = 215, RefuseSensorDefinition = true };
      using (var line = new Line(a))
      {
        // The NACKed definition counts down the one sensor, so the discovery goes on to the value.
        bool read = WaitFor(() => (short?)Value(line.Device(a), "SensorValue 0", "PresentValue") == 215);
        DumpLog();
        Assert.True(read);
      }
    }

    [Fact]
    public void RefusedSlotDescription_DoesNotEndTheSlotWalk()
    {
      // a describes its slots 0 and 1 of 4 and refuses 3 and 2; b, found after a, has a footprint of 1.
      var a = new RdmStandInResponder(0x4A4C, 0x00000101) { SupportsSlotDescription = true, Footprint = 4, DescribedSlots = 2 };
      var b = new RdmStandInResponder(0x4A4C, 0x80000202) { SupportsSlotDescription = true, Footprint = 1 };
      using (var line = new Line(a, b))
      {
        bool read = WaitFor(() => line.Described.Contains(a.UniqueId.DeviceId) && line.Described.Contains(b.UniqueId.DeviceId), 60000);
        DumpLog();
        Assert.True(read);
        Assert.Equal(new ushort[] { 0, 1, 2, 3 }, a.SlotDescriptionRequests.Distinct().OrderBy(s => s).ToArray());
        Assert.Equal(new ushort[] { 0 }, b.SlotDescriptionRequests.Distinct().ToArray());
      }
    }

    [Fact]
    public void Discovery_FindsEveryResponderOfTheLine()
    {
      var a = new RdmStandInResponder(0x4A4C, 0x00000101);
      var b = new RdmStandInResponder(0x4A4C, 0x80000202);
      using (var line = new Line(a, b))
      {
        bool found = WaitFor(() => line.Device(a) != null && line.Device(b) != null);
        DumpLog();
        Assert.True(found);
      }
    }
  }
}
