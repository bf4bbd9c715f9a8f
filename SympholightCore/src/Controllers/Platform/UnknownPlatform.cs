using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Torverex.Contracts.Internal;

namespace SympholightCore.Controllers.Platform
{
    /// <summary>
    /// Platform features of a platform that is not known: no restart, power-off, update, date or
    /// network control; only the values that .NET itself reports (processor cores, memory).
    /// </summary>
    public class UnknownPlatform : IPlatformFeatures
    {
        #region Properties
        public virtual bool CanRestart => false;
        public virtual bool CanPowerOff => false;
        public virtual bool CanReset => false;
        public virtual bool CanTriggerUpdate => false;
        public virtual bool CanTriggerWebUpdate => false;
        public virtual bool CanSetDateTime => false;
        public virtual bool CanCaptureNetworkPackets => false;
        public bool IsInErrorState { get; protected set; }
        public virtual bool CanGetProcessorSpeed => false;
        public virtual bool CanGetProcessorCores => true;
        public virtual bool CanGetProcessorLoad => false;
        public virtual bool CanGetMemoryTotal => true;
        public virtual bool CanGetMemoryFree => false;
        public virtual bool CanGetPerformanceIndex => false;
        public virtual bool CanAccessDeviceStatistics => false;

        public virtual IReadOnlyDictionary<string, INetworkPortSettings> NetworkSettings { get; } = new Dictionary<string, INetworkPortSettings>();

        /// <summary>
        /// The third party licenses document next to the program, if it is there.
        /// </summary>
        public virtual string ThirdPartyLicensesDocumentPath => Path.Combine(AppContext.BaseDirectory, "ThirdPartyLicenses");

        public virtual string WebUpdateTargetPath => null;

        public virtual uint DeviceMinutes => 0;
        public virtual uint DeviceDutyMinutes => 0;
        public virtual ushort PowerCycles => 0;
        #endregion

        #region Methods
        public virtual void PowerOff()
        {
            throw new NotSupportedException("This platform cannot be powered off by the application.");
        }

        public virtual void Restart()
        {
            throw new NotSupportedException("This platform cannot be restarted by the application.");
        }

        public virtual void Reset()
        {
            throw new NotSupportedException("This platform cannot be reset by the application.");
        }

        public virtual bool CheckForUpdate()
        {
            return false;
        }

        public virtual void TriggerUpdate()
        {
            throw new NotSupportedException("This platform cannot trigger an update.");
        }

        public virtual void StartNetworkPacketCapture(string device = null)
        {
            throw new NotSupportedException("This platform cannot capture network packets.");
        }

        public virtual void StopAllNetworkPacketCaptures()
        {
        }

        public virtual void SetDateTime(DateTime dateTime)
        {
            throw new NotSupportedException("This platform cannot set the date and time.");
        }

        public virtual void SetNtpServer(string ntpServer)
        {
        }

        public virtual bool SynchronizeTimeWithNtpServer()
        {
            return false;
        }

        public virtual void ApplyNetworkSettings(string interfaceName, INetworkPortSettings settings)
        {
            throw new NotSupportedException("This platform cannot apply network settings.");
        }

        public virtual void VisualizeError(bool doVisualize = true)
        {
            IsInErrorState = doVisualize;
        }

        public virtual uint GetProcessorSpeedMHz()
        {
            return 0;
        }

        public virtual uint GetProcessorLoad()
        {
            return 0;
        }

        public virtual uint GetProcessorCores()
        {
            return (uint)Environment.ProcessorCount;
        }

        public virtual uint GetTotalMemory()
        {
            return (uint)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        }

        public virtual uint GetFreeMemory()
        {
            return 0;
        }

        public virtual uint GetPerformanceIndex()
        {
            return 0;
        }

        /// <summary>
        /// Runs a system command and waits for it; true when it ended with exit code 0.
        /// </summary>
        protected static bool RunCommand(string fileName, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
        #endregion
    }
}
