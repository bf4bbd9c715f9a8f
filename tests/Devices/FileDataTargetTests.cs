using System;
using System.Collections.Generic;
using System.IO;
using A;
using Torverex.Devices.DataCollection;
using Torverex.Devices.Description;
using Xunit;

namespace Torverex.Tests.Devices
{
  public class FileDataTargetTests
  {
    [Fact]
    public void SensorDataIsAppendedToTheCsvFileWithOneHeader()
    {
      string dir = Path.Combine(Path.GetTempPath(), "filetarget-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      try
      {
        var target = new FileDataTarget("{\"DesktopPath\":\"" + dir.Replace("\\", "\\\\") + "\",\"PublishSubfolder\":\"Hall\",\"PublishFormat\":\"hybrid\"}");
        var device = Guid.NewGuid();
        var time = new DateTime(2026, 12, 13, 14, 0, 0, 250, DateTimeKind.Utc);

        Assert.True(target.PushData(new List<CollectedData> { new CollectedSensorData(device, TorverexSensorType.Power, 0, time, 1.5) }));
        Assert.True(target.PushData(new List<CollectedData> { new CollectedSensorData(device, TorverexSensorType.Energy, 0, time.AddSeconds(1), 2) }));

        string[] lines = File.ReadAllText(Path.Combine(dir, "SensorData.csv")).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(new[]
        {
          "Index;DataType;SensorType;SourceDevice;FormatEncoding;Value",
          "2026-12-13T14:00:00.250;Hall;Power;" + device + ";hybrid;1.5",
          "2026-12-13T14:00:01.250;Hall;Energy;" + device + ";hybrid;2",
        }, lines);
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void AnUnwritableDirectoryFailsThePush()
    {
      string missing = Path.Combine(Path.GetTempPath(), "filetarget-missing-" + Guid.NewGuid().ToString("N"));
      var target = new FileDataTarget("{\"DesktopPath\":\"" + missing.Replace("\\", "\\\\") + "\"}");

      Assert.False(target.PushData(new List<CollectedData> { new CollectedSensorData(Guid.NewGuid(), TorverexSensorType.Power, 0, DateTime.UtcNow, 1) }));
    }
  }
}
