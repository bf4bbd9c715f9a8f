using System;
using System.Reflection;
using Torverex.Contracts;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api
{
    /// <summary>
    /// The System Information API.
    /// </summary>
    /// <seealso cref="Torverex.Contracts.ISystemInformation" />
    /// <example>
    /// <para>This example shows how to get a system information.</para>
    /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\SystemInformationExamples.cs" region="Example_SystemInformation" language="csharp" />
    /// </example>
    sealed class SystemInformation : ISystemInformation
    {
        /// <summary>
        /// Gets the system name.
        /// </summary>
        /// <value>
        /// The system name.
        /// </value>
        public string Name
        {
            get
            {
                // Every getter in this class checks the license on each read and then returns the
                // hub's current value. Nothing is cached here.
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return Hub.Instance.Name;
            }
        }


        /// <summary>
        /// Gets the hardware description.
        /// </summary>
        /// <value>
        /// The hardware description.
        /// </value>
        public string HardwareDescription
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return Hub.Instance.HardwareDescription;
            }
        }

        /// <summary>
        /// Gets the system version.
        /// </summary>
        /// <value>
        /// The system version.
        /// </value>
        public string SystemVersion
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return Hub.Instance.SystemVersion;
            }
        }

        /// <summary>
        /// Gets the average count of rendered Engine frames per second over at least one second time.
        /// </summary>
        /// <value>
        /// Returns the average count of rendered engine frames per second.
        /// </value>
        public float EngineFps
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // The value comes straight from the hub.
                return Hub.Instance.EngineFps;
            }
        }

        /// <summary>
        /// Gets the counter for total count of packets which was sent too late.
        /// </summary>
        /// <value>
        /// Returns the count of late packets.
        /// </value>
        public long LatePacketsCount
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // The value is passed through from the hub as given.
                return Hub.Instance.LatePacketsCount;
            }
        }


        #region Systeminformationen Windows

        /// <summary>
        /// Gets a value indicating the CPU Load in a range from [0.0-100.0].
        /// </summary>
        /// <value>
        /// The cpu load in percentage.
        /// </value>
        public double? CpuLoad
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Nullable: a null from the hub is returned as is, so scripts must handle it.
                return Hub.Instance.CpuLoad;
            }
        }


        /// <summary>
        /// Gets the used memory in MB.
        /// </summary>
        /// <value>
        /// The used memory in MB.
        /// </value>
        public double? MemoryUsage
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Nullable: a null from the hub is returned as is.
                return Hub.Instance.MemoryUsage;
            }
        }


        /// <summary>
        /// Gets the total memory installed on the machine.
        /// </summary>
        /// <value>
        /// Total memeory installed in MB.
        /// </value>
        public double? MemoryTotal
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Nullable: a null from the hub is returned as is.
                return Hub.Instance.MemoryTotal;
            }
        }

        /// <summary>
        /// Gets the system uptime.
        /// </summary>
        /// <value>
        /// The system uptime as TimeSpan.
        /// </value>
        public TimeSpan SystemUpTime
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // Read from the hub on each access, so two reads give different values.
                return Hub.Instance.SystemUpTime;
            }
        }

        /// <summary>
        /// Gets the total used disk space.
        /// </summary>
        /// <value>
        /// Total used disc space.
        /// </value>
        public int UsedDiskSpace
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // The hub's value is returned without unit conversion.
                return Hub.Instance.UsedDiskSpace;
            }
        }

        /// <summary>
        /// Gets a description of the available disk space.
        /// </summary>
        /// <value>
        /// Description of the available disk space.
        /// </value>
        public string AvailableDiskSpaceDescription
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return Hub.Instance.AvailableDiskSpaceDescription;
            }
        }

        #endregion
    }
}
