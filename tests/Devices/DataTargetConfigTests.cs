using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Torverex.Devices.DataCollection;
using Torverex.Devices.Description;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class DataTargetConfigTests
  {
    [Fact]
    public void TheUploadedTicketMakesAFileTargetThatWritesItsCsv()
    {
      string dir = Path.Combine(Path.GetTempPath(), "datatarget-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      try
      {
        // As the web UI stores an uploaded ticket: "DTA0" followed by the Json of the target.
        string ticket = "DTA0" + new JObject { ["ProtocolType"] = "gup", ["DesktopPath"] = dir, ["PublishSubfolder"] = "Hall" }.ToString();

        DataTarget target = DataTarget.CreateFromConfigData(ticket);

        Assert.Equal("File transfer to: " + dir, target.GetConnectionStatus());
        Assert.True(target.PushData(new List<CollectedData> { new CollectedSensorData(Guid.NewGuid(), TorverexSensorType.Power, 0, DateTime.UtcNow, 3) }));
        Assert.Contains(";Hall;Power;", File.ReadAllText(Path.Combine(dir, "SensorData.csv")));
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void AStringWithoutThePrefixIsNoTargetAndAnUnknownProtocolNeverSucceeds()
    {
      Assert.Null(DataTarget.CreateFromConfigData("{\"ProtocolType\":\"gup\"}"));

      DataTarget target = DataTarget.CreateFromConfigData("DTA0{\"ProtocolType\":\"ftp\"}");
      Assert.False(target.PushData(new List<CollectedData>()));
    }
  }
}
