using System;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Structs;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class RdmRequestFrameTests
  {
    private static RdmRequest BuildGetDeviceLabel(byte[] payload)
    {
      var destination = new RdmRawUniqueId(new RdmUniqueId(0x1234, 0x56789ABC));
      var source = new RdmRawUniqueId(new RdmUniqueId(0x453A, 0x00000001));
      // The sub-device index is handed over in wire order, as the senders swap it on little-endian hosts.
      ushort subDevice = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(0x0102) : (ushort)0x0102;
      return new RdmRequest(1, destination, source, 7, 1, subDevice, RdmCommandClass.Get, RdmParameterId.DeviceLabel, (ushort)payload.Length, payload, 1, 1,
        new[] { RdmCommandClass.Timeout, RdmCommandClass.GetResponse }, 42);
    }

    [Fact]
    public void FrameHasWireLayoutAndBigEndianChecksum()
    {
      byte[] frame = BuildGetDeviceLabel(new byte[] { 0xAB, 0xCD }).Data;

      Assert.Equal(26 + 2, frame.Length);
      Assert.Equal(new byte[] { 0xCC, 0x01, 26, 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0x45, 0x3A, 0, 0, 0, 1, 7, 1, 0, 0x01, 0x02, 0x20, 0x00, 0x82, 2, 0xAB, 0xCD },
        frame.Take(26).ToArray());
      int sum = frame.Take(26).Sum(b => b);
      Assert.Equal((byte)(sum >> 8), frame[26]);
      Assert.Equal((byte)sum, frame[27]);
    }

    [Fact]
    public void HeaderReadBackFromFrameMatchesRequest()
    {
      RdmRequest request = BuildGetDeviceLabel(new byte[0]);
      RdmMessage header = request.Data.SubArray(1, 23).ReadStructFromBytes<RdmMessage>();

      Assert.Equal(RdmParameterId.DeviceLabel, header.ParameterId);
      Assert.Equal(RdmCommandClass.Get, header.CommandClass);
      Assert.Equal(24, header.Length);
      Assert.Equal(0, header.PayloadLength);
      Assert.Equal(request.RequestStruct.Destination.DeviceID, header.Destination.DeviceID);
      Assert.Equal((ushort)0x0102, RdmEndian.SwapUInt16(header.SubDeviceIndex));
    }

    [Fact]
    public void RealTimeClockSetToASubDevice_AddressesThatSubDevice()
    {
      var manager = new RdmManager(new Torverex.Devices.Rdm.Model.RdmModelManager(new Torverex.Devices.Rdm.Model.DesignTimeModel.RdmDesignTimeModel(), new Torverex.Devices.Rdm.Model.RunTimeModel.RdmRunTimeModel(null)));
      try
      {
        var controller = new RdmStandInController(Guid.NewGuid(), manager);
        var port = new RdmPortDevice(new Torverex.Devices.Rdm.StateMachine.RdmStateContext(), controller, 0, 1);
        var task = new Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Write.RdmWriteDateTimeParameterValueTask(
          new RdmIdentifier(0x1234, 0x56789ABC, 3), port, RdmParameterId.RealTimeClock, new DateTime(2026, 5, 17, 12, 30, 0));

        Assert.True(task.Run());

        Assert.True(controller.Sent.TryDequeue(out byte[] frame));
        Assert.Equal(0x30, frame[20]);                                // SET_COMMAND
        Assert.Equal(new byte[] { 0x06, 0x03 }, frame.Skip(21).Take(2).ToArray()); // REAL_TIME_CLOCK
        Assert.Equal(new byte[] { 0x00, 0x03 }, frame.Skip(18).Take(2).ToArray()); // sub-device 3
      }
      finally
      {
        manager.Dispose();
      }
    }

    [Fact]
    public void PayloadLongerThanRdmAllowsIsRejected()
    {
      Assert.Throws<ArgumentOutOfRangeException>(() => BuildGetDeviceLabel(new byte[232]));
    }
  }
}
