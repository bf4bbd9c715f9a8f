/*
 * Exposes server settings to scripts as get-only properties that keep no state of their own. Each
 * getter calls CheckMethodLicense on ScriptServiceLocator.LicenseManager with LicenseApi.Getter
 * and the MethodBase of that same accessor. It then looks up ScriptServiceLocator.Configuration
 * again and returns the matching property. Nothing is cached, so a read returns what the settings
 * hold at that moment, and two reads can differ if the settings change between them. Only Name
 * reshapes its value; every other getter hands the value on as the settings return it.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System;

	using Torverex.Contracts;
	using Torverex.Sympholight.Scripting.Management;

	/// <summary>
	/// Read-only script view of the server settings. Every getter runs the licence check before
	/// touching the settings, so an unlicensed script is stopped before any value is read.
	/// </summary>
	internal sealed class Configuration : ISympholightConfiguration
	{
		/// <summary>
		/// Internal so scripts receive an instance through the scripting layer and cannot create
		/// their own.
		/// </summary>
		internal Configuration()
		{
		}

		/// <summary>
		/// The disabled and enabled Enet lists are separate settings read independently, and
		/// nothing here checks that an address appears in only one of them.
		/// </summary>
		public string[] DisabledEnetIpAddresses
		{
			get
			{
				// The check is keyed on the calling getter through reflection, so this call must
				// stay inside the getter it guards and not be moved into a shared helper.
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				// The array is returned as the settings hold it, with no copy made here.
				return ScriptServiceLocator.Configuration.DisabledEnetIpAddresses;
			}
		}

		public string[] EnabledEnetIpAddresses
		{
			get
			{
				// GetCurrentMethod resolves to this accessor, get_EnabledEnetIpAddresses, so each
				// getter passes its own MethodBase even though the call text is identical in all
				// of them.
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.EnabledEnetIpAddresses;
			}
		}

		public string Name
		{
			// Replace runs for %u first, so a user name that itself contains %h would then have
			// that part replaced by the machine name too. A null stored name makes the first
			// Replace throw NullReferenceException once the licence call has returned.
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				// Placeholders are expanded on each read and the stored name is left untouched,
				// for example "%u on %h" becomes the current user name, " on ", then the machine
				// name. Both placeholders are replaced wherever they appear.
				return ScriptServiceLocator.Configuration.Name
					.Replace("%u", Environment.UserName)
					.Replace("%h", Environment.MachineName);
			}
		}

		/// <summary>
		/// Guid is a value type, so the script gets its own copy, and Guid.Empty is returned as is
		/// with no check here.
		/// </summary>
		public Guid InstanceId
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.InstanceId;
			}
		}

		/// <summary>
		/// The frame rate is a byte, so it always lies between 0 and 255.
		/// </summary>
		public byte EngineFps
		{
			// A value of 0 is handed over like any other; this getter does not substitute a
			// default.
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				// Passed through unchanged, with no range check here.
				return ScriptServiceLocator.Configuration.EngineFps;
			}
		}

		public bool IsWebserverEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.IsWebserverEnabled;
			}
		}

		/// <summary>
		/// The address text is returned unparsed, so empty or malformed text reaches the script
		/// unchanged.
		/// </summary>
		public string WebserverIpAddress
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.WebserverIpAddress;
			}
		}

		/// <summary>
		/// Any int passes through, including values outside the 0 to 65535 TCP port range, because
		/// no bounds are applied here.
		/// </summary>
		public int WebserverPort
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.WebserverPort;
			}
		}

		public bool IsAutoRestoreProjectEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.IsAutoRestoreProjectEnabled;
			}
		}

		/// <summary>
		/// Returned as a raw int with no unit conversion or lower bound, so zero or negative values
		/// reach the script as stored.
		/// </summary>
		public int AutoSaveInterval
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.AutoSaveInterval;
			}
		}

		/// <summary>
		/// Like AutoSaveInterval, a raw int passed on without bounds or conversion.
		/// </summary>
		public int MaximumLogFileAge
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.MaximumLogFileAge;
			}
		}

		/// <summary>
		/// The server name is neither resolved nor validated here.
		/// </summary>
		public string NtpServer
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.NtpServer;
			}
		}

		public bool IsBackupEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.IsBackupEnabled;
			}
		}

		/// <summary>
		/// IsBackupEnabled and IsBackupMaster are separate reads, so a script that reads both gets
		/// two independent lookups of the settings rather than one consistent pair.
		/// </summary>
		public bool IsBackupMaster
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.IsBackupMaster;
			}
		}

		/// <summary>
		/// As with WebserverPort, the int is not range-checked before it is returned.
		/// </summary>
		public int BackupPort
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.BackupPort;
			}
		}

		/// <summary>
		/// The path is returned as stored, not normalised or checked for existence.
		/// </summary>
		public string BackupProjectFilePath
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.BackupProjectFilePath;
			}
		}

		public string BackupPartnerAddress
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.BackupPartnerAddress;
			}
		}

		/// <summary>
		/// No directory is created or checked here; the string goes out exactly as the settings
		/// hold it.
		/// </summary>
		public string UserStorageDirectory
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.UserStorageDirectory;
			}
		}

		public bool IsAutomaticNodeReplacementEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.IsAutomaticNodeReplacementEnabled;
			}
		}

		public bool IsEbusDebuggingEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.IsEbusDebuggingEnabled;
			}
		}

		/// <summary>
		/// Returned as stored text, with no resolution or format check.
		/// </summary>
		public string DataHubServer
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.DataHubServer;
			}
		}

		public bool ArtNetEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.ArtNetEnabled;
			}
		}

		public bool ArtNetSync
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.ArtNetSync;
			}
		}

		/// <summary>
		/// The ArtNet flags are independent reads, and this class does not tie ArtNetSync or
		/// ArtNetUseOptimizedTiming to ArtNetEnabled, so a script can see them true while
		/// ArtNetEnabled is false.
		/// </summary>
		public bool ArtNetUseOptimizedTiming
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.ArtNetUseOptimizedTiming;
			}
		}

		/// <summary>
		/// The allow and deny lists are handed over as stored. How a MAC or IP that appears in both
		/// lists is treated is left to the code that uses the lists.
		/// </summary>
		public string[] ArtNetMacAllowList
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.ArtNetMacAllowList;
			}
		}

		public string[] ArtNetMacDenyList
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.ArtNetMacDenyList;
			}
		}

		/// <summary>
		/// Like the MAC lists, the IP lists are plain string arrays whose entries are not parsed
		/// into addresses here.
		/// </summary>
		public string[] ArtNetIpAllowList
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.ArtNetIpAllowList;
			}
		}

		public string[] ArtNetIpDenyList
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.ArtNetIpDenyList;
			}
		}

		/// <summary>
		/// The interface is given as a string and is not matched against the machine's network
		/// adapters here.
		/// </summary>
		public string ArtNetDefaultInterface
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.ArtNetDefaultInterface;
			}
		}

		public bool SacnEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());

				return ScriptServiceLocator.Configuration.SacnEnabled;
			}
		}

		public bool SacnUseOptimizedTiming
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.SacnUseOptimizedTiming;
			}
		}

		/// <summary>
		/// As with ArtNetDefaultInterface, this interface string is passed on unchecked, and
		/// SacnUseOptimizedTiming above is read independently of SacnEnabled.
		/// </summary>
		public string SacnLocalInterface
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.SacnLocalInterface;
			}
		}

		/// <summary>
		/// A setting added to ISympholightConfiguration needs a getter here for the class to
		/// compile. Giving it the same licence call as its first statement guards it the same way
		/// as the rest.
		/// </summary>
		public bool IsLocalHistoryDatabaseEnabled
		{
			get
			{
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(
					License.Contracts.Internal.LicenseApi.Getter,
					System.Reflection.MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.Configuration.IsLocalHistoryDatabaseEnabled;
			}
		}
	}
}
