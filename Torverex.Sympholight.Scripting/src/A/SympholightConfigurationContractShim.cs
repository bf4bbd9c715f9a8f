/*
 * Gives scripts the application configuration as read-only ISympholightConfiguration properties.
 * Every getter calls CheckMethodLicense with LicenseApi.Scripting and its own MethodBase, then
 * returns the matching value from Shim.P. Name is the only value changed on the way out. The class
 * holds no fields, so every read calls Shim.P again.
 */
using Torverex.Contracts;
using Torverex.License;
using Torverex.License.Contracts.Internal;
using S;
using System;
using System.Reflection;

namespace A;

internal sealed class SympholightConfigurationContractShim : ISympholightConfiguration
{
    internal SympholightConfigurationContractShim()
    {
    }

    public string[] DisabledEnetIpAddresses
    {
        get
        {
            // Inside a getter, MethodBase.GetCurrentMethod() yields the get accessor, such as
            // get_DisabledEnetIpAddresses, so each property is checked under its own method.
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The array is passed on as Shim.P returns it; this getter makes no copy.
            return Shim.P.DisabledEnetIpAddresses;
        }
    }

    public string[] EnabledEnetIpAddresses
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.EnabledEnetIpAddresses;
        }
    }

    public string Name
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Two tokens are replaced in turn. First every user-name token becomes
            // Environment.UserName, then every computer-name token becomes
            // Environment.MachineName. Because of that order, computer-name token text inside the
            // user name is also replaced. A null Name throws NullReferenceException at the first
            // Replace.
            return Shim.P.Name.Replace(DecodeStrings.NAME_TOKEN_USER_NAME, Environment.UserName)
                .Replace(DecodeStrings.NAME_TOKEN_COMPUTER_NAME, Environment.MachineName);
        }
    }

    public Guid InstanceId
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.InstanceId;
        }
    }

    public byte EngineFps
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // A byte holds the frame rate, so values run from 0 to 255.
            return Shim.P.EngineFps;
        }
    }

    /// <summary>
    /// The webserver flag, address and port are three separate reads, each with its own check. A
    /// script reading all three gets three calls, not one snapshot.
    /// </summary>
    public bool IsWebserverEnabled
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.IsWebserverEnabled;
        }
    }

    public string WebserverIpAddress
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.WebserverIpAddress;
        }
    }

    public int WebserverPort
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.WebserverPort;
        }
    }

    public bool IsAutoRestoreProjectEnabled
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.IsAutoRestoreProjectEnabled;
        }
    }

    public int MaximumLogFileAge
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.MaximumLogFileAge;
        }
    }

    public string NtpServer
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.NtpServer;
        }
    }

    /// <summary>
    /// Nothing here ties the other backup values to this flag. IsBackupMaster, BackupPort and
    /// BackupPartnerAddress are returned whatever IsBackupEnabled holds.
    /// </summary>
    public bool IsBackupEnabled
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.IsBackupEnabled;
        }
    }

    public bool IsBackupMaster
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.IsBackupMaster;
        }
    }

    public int BackupPort
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.BackupPort;
        }
    }

    public string BackupProjectFilePath
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.BackupProjectFilePath;
        }
    }

    public string BackupPartnerAddress
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.BackupPartnerAddress;
        }
    }

    /// <summary>
    /// The directory string is passed on as given; no existence check or path normalization happens
    /// here.
    /// </summary>
    public string UserStorageDirectory
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.UserStorageDirectory;
        }
    }

    public bool IsAutomaticNodeReplacementEnabled
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.IsAutomaticNodeReplacementEnabled;
        }
    }

    public bool IsEbusDebuggingEnabled
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.IsEbusDebuggingEnabled;
        }
    }

    public string DataHubServer
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.DataHubServer;
        }
    }

    public bool ArtNetEnabled
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetEnabled;
        }
    }

    public bool ArtNetSync
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetSync;
        }
    }

    public bool ArtNetUseOptimizedTiming
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetUseOptimizedTiming;
        }
    }

    /// <summary>
    /// The MAC and IP allow and deny lists are four separate arrays. Each is passed through
    /// unchanged, and this class does not merge them or compare them with each other.
    /// </summary>
    public string[] ArtNetMacAllowList
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetMacAllowList;
        }
    }

    public string[] ArtNetMacDenyList
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetMacDenyList;
        }
    }

    public string[] ArtNetIpAllowList
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetIpAllowList;
        }
    }

    public string[] ArtNetIpDenyList
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetIpDenyList;
        }
    }

    public string ArtNetDefaultInterface
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.ArtNetDefaultInterface;
        }
    }

    public bool SacnEnabled
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.SacnEnabled;
        }
    }

    public bool SacnUseOptimizedTiming
    {
        get
        {
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.SacnUseOptimizedTiming;
        }
    }

    public string SacnLocalInterface
    {
        get
        {
            // As in every getter here, the check call comes before the read, so Shim.P is not
            // asked for the value until CheckMethodLicense has been called.
            Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return Shim.P.SacnLocalInterface;
        }
    }
}
