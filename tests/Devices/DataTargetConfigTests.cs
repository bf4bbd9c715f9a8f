using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Arrangement;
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

    [Fact]
    public void ALayoutWhoseImageIsNoPictureStillGivesARoomWithoutGeometry()
    {
      AppContext.SetSwitch("System.Drawing.EnableUnixSupport", true);
      var model = new LayoutModel();
      Layout layout = model.CreateLayout(Guid.NewGuid(), "Hall", 2, 100, 100, false);
      layout.AddItems(true, new LayoutImage(layout, "Plan", "", Convert.ToBase64String(Encoding.ASCII.GetBytes("no picture")), 800, 600));

      JObject snapshot = JObject.Parse(new CollectedConfigurationData(new[] { layout }).ToJsonString());

      JToken room = Assert.Single(snapshot["rooms"]);
      Assert.Equal("Hall", room["name"].Value<string>());
      Assert.Equal(0, room["width"].Value<double>());
      Assert.Equal(0, room["height"].Value<double>());
    }
  }
}
