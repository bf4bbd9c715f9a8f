using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.SymplTrace;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class SymplTraceSensorHandlerTests
  {
    [Fact]
    public void SensorData_ReachesTheBoxItWasDescribedFor()
    {
      var live = SymplTraceConnectionTests.CreateLiveController(IPAddress.Parse("127.0.0.1"));
      // Not connected: every message the handler sends is dropped by the connection.
      using var connection = new SymplTraceConnection(live);
      using var handler = new SymplTraceSensorHandler(connection, live, null);

      IReadOnlyCollection<SensorBoxDeviceInfo> boxes = null;
      var data = new List<SymplTraceSensorData>();
      handler.SensorBusTopologyChanged += (s, e) => boxes = e.Value;
      handler.SensorDataTransmitted += (s, e) => data.Add(e.Value);

      // Values before any description are dropped.
      var values = JObject.Parse("{\"values\":[{\"device\":0,\"sensor\":1,\"timestamp\":\"2026/01/02 03:04:05.123\",\"value\":21.5,\"source\":\"Live\"}]}");
      handler.HandleSensorMessage(SymplTraceMessageType.CurrentSensorDataResponse, values);
      Assert.Empty(data);

      handler.HandleSensorMessage(SymplTraceMessageType.GetSensorDescResponse, JObject.Parse(
        "{\"devices\":[{\"index\":0,\"uid\":\"box-0\",\"type\":1,\"sensors\":[{\"sensor\":1,\"type\":1,\"description\":\"Temp\"}]}]}"));
      var box = Assert.Single(boxes);
      Assert.Equal("box-0", box.Identifier);
      // Box 0 gets the virtual relay and light level sensors after its own.
      Assert.Equal(new[] { TorverexSensorType.Temperature, TorverexSensorType.RelayState, TorverexSensorType.SymplLightLevel },
        box.Sensors.Select(x => x.Type).ToArray());

      handler.HandleSensorMessage(SymplTraceMessageType.CurrentSensorDataResponse, values);
      var reading = Assert.Single(data);
      Assert.Equal(21.5, reading.Value);
      Assert.Equal(TorverexSensorType.Temperature, reading.SensorType);
      Assert.Equal(SensorDataClassification.Live, reading.Classification);
      Assert.Same(box, reading.DeviceInfo.Parent);

      // A changed topology clears the boxes; values are dropped until a new description arrives.
      handler.HandleSensorMessage(SymplTraceMessageType.SensorDescUpdateNotify, null);
      Assert.Empty(boxes);
      handler.HandleSensorMessage(SymplTraceMessageType.CurrentSensorDataResponse, values);
      Assert.Single(data);
    }

    [Fact]
    public void SensorData_ReachesTheBoxOfItsIndex_WhenTheBoxesAreListedOutOfOrder()
    {
      var live = SymplTraceConnectionTests.CreateLiveController(IPAddress.Parse("127.0.0.1"));
      using var connection = new SymplTraceConnection(live);
      using var handler = new SymplTraceSensorHandler(connection, live, null);
      var data = new List<SymplTraceSensorData>();
      handler.SensorDataTransmitted += (s, e) => data.Add(e.Value);

      // The gateway lists box 1 before box 0; a value names its box by the box's index.
      handler.HandleSensorMessage(SymplTraceMessageType.GetSensorDescResponse, JObject.Parse(
        "{\"devices\":[{\"index\":1,\"uid\":\"box-1\",\"type\":1,\"sensors\":[{\"sensor\":1,\"type\":1,\"description\":\"Temp\"}]}," +
        "{\"index\":0,\"uid\":\"box-0\",\"type\":1,\"sensors\":[{\"sensor\":1,\"type\":1,\"description\":\"Temp\"}]}]}"));
      handler.HandleSensorMessage(SymplTraceMessageType.CurrentSensorDataResponse, JObject.Parse(
        "{\"values\":[{\"device\":1,\"sensor\":1,\"timestamp\":\"2026/01/02 03:04:05.123\",\"value\":21.5,\"source\":\"Live\"}]}"));

      var reading = Assert.Single(data);
      Assert.Equal("box-1", reading.DeviceInfo.Parent.Identifier);
    }
  }
}
