using System;
using System.Reflection;
using Torverex.Contracts;
using Torverex.License.Contracts.Internal;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Script-facing view of system status. Every getter runs the licence check first and only then
    /// reads the host's ISystemInformation, so an unlicensed call never touches the host service.
    /// </summary>
    internal sealed class ScriptSystemInformation : ISystemInformation
    {
        /// <summary>
        /// Internal so that only this assembly can create it. Scripts receive an instance and
        /// cannot make their own.
        /// </summary>
        internal ScriptSystemInformation()
        {
        }

        #region Implementation of ISystemInformation

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string Name
        {
            get
            {
                // If the licence check throws, the host value is never read. The check has to stay
                // above the return.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                // Throws NullReferenceException if the locator's SystemInformation was never set,
                // because the setter ignores null.
                return ScriptServiceLocator.SystemInformation.Name;
            }
        }

        /// <summary>
        /// Gets the name of the hardware.
        /// </summary>
        /// <value>The name of the hardware e.g. EASIXG+.</value>
        public string HardwareDescription
        {
            get
            {
                // Same order as Name: the licence check, then the host read.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.HardwareDescription;
            }
        }

        /// <summary>
        /// Gets the system version.
        /// </summary>
        /// <value>The system version.</value>
        public string SystemVersion
        {
            get
            {
                // Licence first, so an unlicensed script cannot learn the system version either.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.SystemVersion;
            }
        }

        /// <summary>
        /// Gets a value indicating the current fps of sympholight. The value will be equals the maximum screen refresh rate.
        /// </summary>
        /// <value>The actual engine FPS.</value>
        public float EngineFps
        {
            get
            {
                // The value is passed through unchanged from the host service, with no rounding or
                // clamping here.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.EngineFps;
            }
        }

        /// <summary>
        /// Gets the number of late streaming packets since last system start.
        /// </summary>
        /// <value>The number of late packets.</value>
        public long LatePacketsCount
        {
            get
            {
                // The value comes straight from the host counter. This wrapper neither caches nor
                // resets it.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.LatePacketsCount;
            }
        }

        /// <summary>
        /// Gets the cpu load in percent.
        /// If the property could not determined it returns null.
        /// </summary>
        /// <value>The cpu load in percent.</value>
        public double? CpuLoad
        {
            get
            {
                // Null from the host is passed on as null. Scripts must handle a missing reading.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.CpuLoad;
            }
        }

        /// <summary>
        /// Gets the memory usage in GB.
        /// If the property could not determined it returns null.
        /// </summary>
        /// <value>The memory usage in GB.</value>
        public double? MemoryUsage
        {
            get
            {
                // Nullable like CpuLoad. The unit is whatever the host reports, and nothing is
                // converted here.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.MemoryUsage;
            }
        }

        /// <summary>
        /// Gets the memory total in GB.
        /// If the property could not determined it returns null.
        /// </summary>
        /// <value>The memory total in GB.</value>
        public double? MemoryTotal
        {
            get
            {
                // Nullable. A script computing usage as MemoryUsage / MemoryTotal must check both
                // for null first.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.MemoryTotal;
            }
        }

        /// <summary>
        /// Gets the system uptime.
        /// </summary>
        /// <value>The system uptime.</value>
        public TimeSpan SystemUpTime
        {
            get
            {
                // Each read is a fresh host read, so two calls can return different spans.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.SystemUpTime;
            }
        }

        /// <summary>
        /// Gets the used disk space in percent.
        /// </summary>
        /// <value>The used disk space in percent of observed drive.</value>
        public int UsedDiskSpace
        {
            get
            {
                // Passed through unchanged. This getter does not check the range.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.UsedDiskSpace;
            }
        }

        /// <summary>
        /// Gets the human readable description of the available disk space.
        /// </summary>
        /// <value>Description of the available memory.</value>
        public string AvailableDiskSpaceDescription
        {
            get
            {
                // The text comes from the host as is, so scripts should not parse it for numbers.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Core, MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SystemInformation.AvailableDiskSpaceDescription;
            }
        }

        #endregion
    }
}
