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
    public void TagDetectionRowHasTheSixHeaderColumns()
    {
      string dir = Path.Combine(Path.GetTempPath(), "filetarget-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      try
      {
        var target = new FileDataTarget("{\"DesktopPath\":\"" + dir.Replace("\\", "\\\\") + "\",\"PublishSubfolder\":\"Hall\",\"PublishFormat\":\"hybrid\"}");
        var detector = Guid.NewGuid();
        var time = new DateTime(2026, 12, 13, 14, 0, 0, 250, DateTimeKind.Utc);

        Assert.True(target.PushData(new List<CollectedData> { new CollectedTagData(detector, "Beacon", "aa:bb:cc:dd:ee:ff", time, 0.5) }));

        string[] lines = File.ReadAllText(Path.Combine(dir, "SensorData.csv")).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(lines[0].Split(';').Length, lines[1].Split(';').Length);
        Assert.Equal("2026-12-13T14:00:00.250;Hall;Beacon;" + detector + "/aa-bb-cc-dd-ee-ff;hybrid;0.5", lines[1]);
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    private sealed class FailingTarget : DataTarget
    {
      public FailingTarget() : base("test") { }

      public readonly System.Threading.ManualResetEventSlim Pushed = new System.Threading.ManualResetEventSlim();

      public override bool PushData(IReadOnlyCollection<CollectedData> data)
      {
        Pushed.Set();
        return false;
      }

      public override string GetConnectionStatus() => "failing";
    }

    [Fact]
    public void AFailedBatchThatCannotBeStoredStaysForTheNextSave()
    {
      string dir = Path.Combine(Path.GetTempPath(), "collector-" + Guid.NewGuid().ToString("N"));
      // A folder under the storage file's name: storing the failed batch throws.
      string blocked = Path.Combine(dir, "cbPConfig0.dtCfg");
      Directory.CreateDirectory(blocked);
      var device = Guid.NewGuid();
      var target = new FailingTarget();
      var collector = new DataCollector();
      try
      {
        collector.SetStorageDirectory(dir);
        collector.Target = target;
        collector.PushSensorData(device, TorverexSensorType.Temperature, 0, DateTime.UtcNow, 21.5);

        // The first transfer pass comes about 21 s after the start.
        Assert.True(target.Pushed.Wait(TimeSpan.FromSeconds(40)), "no transfer");
        System.Threading.Thread.Sleep(1000);
        Directory.Delete(blocked);
        collector.Dispose();

        Assert.Contains(device.ToString(), File.ReadAllText(blocked));
      }
      finally
      {
        collector.Dispose();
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
