namespace Torverex.Sympholight.Scripting.Providers
{
	using Sympholight.Scripting.Management;
	using System;
	using System.Reflection;
	using Torverex.Contracts;
	using Torverex.License.Contracts.Internal;

	/// <summary>
	/// Each getter checks the licence and then passes the value straight through from the host's
	/// system information without changing it.
	/// </summary>
	internal sealed class SystemInformation : ISystemInformation
	{
		#region Create + Cleanup
		//---------------------------------------------------

		internal SystemInformation()
		{
		}

		//---------------------------------------------------
		#endregion

		public string Name
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.Name;
			}
		}

		public string HardwareDescription
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.HardwareDescription;
			}
		}

		public string SystemVersion
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.SystemVersion;
			}
		}

		public float EngineFps
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.EngineFps;
			}
		}

		public long LatePacketsCount
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.LatePacketsCount;
			}
		}

		/// <summary>
		/// System CPU load in percentage 0.f-100.f or &lt; 0.f if not available.
		/// </summary>
		public double? CpuLoad
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.CpuLoad;
			}
		}

		/// <summary>
		/// Relative amount of utilized memory in percent (0-100%) or &lt; 0.f if not available.
		/// </summary>
		public double? MemoryUsage
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.MemoryUsage;
			}
		}

		/// <summary>
		/// Size of total assignable memory in MB or &lt; 0.f if not available.
		/// </summary>
		public double? MemoryTotal
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.MemoryTotal;
			}
		}

		public TimeSpan SystemUpTime
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.SystemUpTime;
			}
		}

		/// <summary>
		/// The amount of utilized disk space at the main data path in gigabytes on basis of 10^9 byte.
		/// </summary>
		public int UsedDiskSpace
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.UsedDiskSpace;
			}
		}

		/// <summary>
		/// Descriptive string of available disk space at the main data path.
		/// This is complemented according to the system's standards, e.g. with the unit "GiB" or "GB".
		/// </summary>
		public string AvailableDiskSpaceDescription
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.SystemInformation.AvailableDiskSpaceDescription;
			}
		}
	}
}
