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
      return new RdmRequest(1, destination, source, 7, 1, 0x0102, RdmCommandClass.Get, RdmParameterId.DeviceLabel, (ushort)payload.Length, payload, 1, 1,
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
    public void PayloadLongerThanRdmAllowsIsRejected()
    {
      Assert.Throws<ArgumentOutOfRangeException>(() => BuildGetDeviceLabel(new byte[232]));
    }
  }
}
