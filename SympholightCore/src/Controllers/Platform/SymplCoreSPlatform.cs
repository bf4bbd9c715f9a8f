using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SympholightCore.Controllers.Platform
{
    /// <summary>
    /// Platform features of the SYMPL Core S controller (Linux): restart, power-off, date and NTP
    /// time through the system commands, processor and memory values from /proc.
    /// </summary>
    public class SymplCoreSPlatform : UnknownPlatform, Torverex.Contracts.Internal.Controllers.Platform.ISymplCorePlatform
    {
        private string _ntpServer;

        public override bool CanRestart => true;
        public override bool CanPowerOff => true;
        public override bool CanSetDateTime => true;
        public override bool CanGetProcessorLoad => File.Exists("/proc/loadavg");
        public override bool CanGetMemoryFree => File.Exists("/proc/meminfo");

        public override void PowerOff()
        {
            RunCommand("/sbin/poweroff", string.Empty);
        }

        public override void Restart()
        {
            RunCommand("/sbin/reboot", string.Empty);
        }

        public override void SetDateTime(DateTime dateTime)
        {
            RunCommand("/bin/date", "-s \"" + dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\"");
        }

        public override void SetNtpServer(string ntpServer)
        {
            _ntpServer = ntpServer;
        }

        public override bool SynchronizeTimeWithNtpServer()
        {
            return !string.IsNullOrEmpty(_ntpServer) && File.Exists("/usr/sbin/ntpdate") && RunCommand("/usr/sbin/ntpdate", "-u " + _ntpServer);
        }

        /// <summary>
        /// The one-minute load average of /proc/loadavg per core, in percent.
        /// </summary>
        public override uint GetProcessorLoad()
        {
            string[] values = File.ReadAllText("/proc/loadavg").Split(' ');
            double load = double.Parse(values[0], CultureInfo.InvariantCulture);
            return (uint)Math.Min(100, load * 100 / Environment.ProcessorCount);
        }

        public override uint GetFreeMemory()
        {
            string line = File.ReadAllLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemAvailable:", StringComparison.Ordinal));
            if (line == null)
            {
                return 0;
            }
            // "MemAvailable:   123456 kB"
            return (uint)(ulong.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1], CultureInfo.InvariantCulture) / 1024);
        }
    }
}
