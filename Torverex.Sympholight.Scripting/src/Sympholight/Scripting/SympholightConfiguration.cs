/*
 * Exposes the application configuration to scripts as read-only properties. Every getter runs the
 * scripting license check for itself and then reads ScriptingContext.Configuration again. Values
 * therefore reflect the configuration at the moment of each access, not when this object was
 * built. Only Name transforms its value; every other getter passes it through unchanged. Unlike
 * the other scripting wrappers, the class carries no LicenseRequirement attribute.
 */
using Torverex.Contracts;
using Torverex.License.Contracts.Internal;
using System;
using System.Reflection;

namespace Sympholight.Scripting;
sealed class SympholightConfiguration : ISympholightConfiguration
{
	/// <summary>
	/// Internal and empty, this constructor holds no state, but ScriptingContext must be ready
	/// before any getter runs.
	/// </summary>
	internal SympholightConfiguration()
	{
	}
	/// <summary>
	/// Arrays come straight from the configuration object with no copy made here, so a script that
	/// writes into one writes into whatever array the configuration returned.
	/// </summary>
	public string[] DisabledEnetIpAddresses
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.DisabledEnetIpAddresses;
		}
	}
	public string[] EnabledEnetIpAddresses
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.EnabledEnetIpAddresses;
		}
	}
	public string Name
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			// Replaces every occurrence of the two placeholders, case-sensitively, with the
			// current user and machine name. For example, "Show on %COMPUTERNAME%" on a machine
			// named STAGE1 reads "Show on STAGE1", while "%computername%" stays as written. A null
			// configured name throws at the first Replace.
			return ScriptingContext.Configuration.Name.Replace("%USERNAME%", Environment.UserName).Replace("%COMPUTERNAME%", Environment.MachineName);
		}
	}
	public Guid InstanceId
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.InstanceId;
		}
	}
	/// <summary>
	/// Being a byte, the value read here lies between 0 and 255; no further range check is applied.
	/// </summary>
	public byte EngineFps
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.EngineFps;
		}
	}
	public bool IsWebserverEnabled
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.IsWebserverEnabled;
		}
	}
	/// <summary>
	/// Address and port are separate live reads. A script combining them may see values from two
	/// configuration states if the configuration changes between the reads.
	/// </summary>
	public string WebserverIpAddress
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.WebserverIpAddress;
		}
	}
	public int WebserverPort
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.WebserverPort;
		}
	}
	public bool IsAutoRestoreProjectEnabled
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.IsAutoRestoreProjectEnabled;
		}
	}
	public int MaximumLogFileAge
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.MaximumLogFileAge;
		}
	}
	public string NtpServer
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.NtpServer;
		}
	}
	public bool IsBackupEnabled
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.IsBackupEnabled;
		}
	}
	/// <summary>
	/// Each backup setting is read independently; nothing here ties IsBackupMaster to
	/// IsBackupEnabled, so a script should check both.
	/// </summary>
	public bool IsBackupMaster
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.IsBackupMaster;
		}
	}
	public int BackupPort
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.BackupPort;
		}
	}
	public string BackupProjectFilePath
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.BackupProjectFilePath;
		}
	}
	public string BackupPartnerAddress
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.BackupPartnerAddress;
		}
	}
	public string UserStorageDirectory
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.UserStorageDirectory;
		}
	}
	public bool IsAutomaticNodeReplacementEnabled
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.IsAutomaticNodeReplacementEnabled;
		}
	}
	public bool IsEbusDebuggingEnabled
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.IsEbusDebuggingEnabled;
		}
	}
	/// <summary>
	/// DataHubServer, like NtpServer, is a plain string here; no name resolution or connection
	/// happens in this getter.
	/// </summary>
	public string DataHubServer
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.DataHubServer;
		}
	}
	public bool ArtNetEnabled
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetEnabled;
		}
	}
	public bool ArtNetSync
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetSync;
		}
	}
	public bool ArtNetUseOptimizedTiming
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetUseOptimizedTiming;
		}
	}
	/// <summary>
	/// The MAC and IP allow and deny lists are four separate reads; this class neither merges them
	/// nor decides which list wins.
	/// </summary>
	public string[] ArtNetMacAllowList
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetMacAllowList;
		}
	}
	public string[] ArtNetMacDenyList
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetMacDenyList;
		}
	}
	public string[] ArtNetIpAllowList
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetIpAllowList;
		}
	}
	public string[] ArtNetIpDenyList
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetIpDenyList;
		}
	}
	public string ArtNetDefaultInterface
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.ArtNetDefaultInterface;
		}
	}
	public bool SacnEnabled
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.SacnEnabled;
		}
	}
	public bool SacnUseOptimizedTiming
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.SacnUseOptimizedTiming;
		}
	}
	/// <summary>
	/// SacnLocalInterface is returned as the stored string and not parsed into an address, the same
	/// as ArtNetDefaultInterface.
	/// </summary>
	public string SacnLocalInterface
	{
		get
		{
			ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
			return ScriptingContext.Configuration.SacnLocalInterface;
		}
	}
}
