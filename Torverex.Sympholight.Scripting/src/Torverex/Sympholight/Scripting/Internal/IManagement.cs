/*
 * Wraps the host's configuration, content-management and controller-information services in
 * script-facing classes that forward to static members of ScriptServiceLocator. Most members first
 * pass their own reflected MethodBase to ScriptServiceLocator.LicenseManager.CheckMethodLicense
 * under LicenseApi.Sympholight, and only then read or call the underlying service.
 * ScriptControllerInfo is the exception: it forwards without any check. Controller lookups return
 * ScriptControllerInfo wrappers and turn a null lookup into a ControllerInfoNotFoundException. All
 * classes read the locator at call time, except ScriptContentManagement, which captures its
 * exchanger in its constructor, so the locator must be populated before these objects are created
 * or used.
 */
using Torverex.Contracts.Content;
using Torverex.Contracts.Content.Effects;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Rdm;
using Torverex.License.Contracts.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Devices;
using Torverex.Contracts.UserAccess;
using Torverex.Contracts;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Exceptions;

namespace Torverex.Sympholight.Scripting.Internal
{
    /// <summary>
    /// Attribute whose constructor accepts a string and discards it, so an instance carries no data
    /// beyond its type.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }

    /// <summary>
    /// Read-only ISympholightConfiguration in which every getter follows one pattern: check the
    /// license for the getter's own method, then return the matching value from
    /// ScriptServiceLocator.SympholightConfiguration. Nothing is cached, so each read reflects that
    /// configuration object at the moment of the call, and Name is the only value that is
    /// transformed on the way out.
    /// </summary>
    internal sealed class ScriptConfiguration : ISympholightConfiguration
    {
        internal ScriptConfiguration()
        {
        }

        public String[] DisabledEnetIpAddresses
        {
            get
            {
                // MethodBase.GetCurrentMethod inside a property getter yields the accessor itself
                // (get_DisabledEnetIpAddresses here), so the license check is keyed per property,
                // and it happens before the configuration is touched.
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.DisabledEnetIpAddresses;
            }
        }

        public String[] EnabledEnetIpAddresses
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.EnabledEnetIpAddresses;
            }
        }

        public String Name
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                // Expands two placeholders in the returned copy: occurrences of StringTable.Get(1)
                // become Environment.UserName, then occurrences of StringTable.Get(6) become
                // Environment.MachineName. The second Replace runs on the output of the first, so
                // a user name that happens to contain the second placeholder is expanded as well.
                // The stored name is not changed, and a null configured Name makes this getter
                // throw.
                return ScriptServiceLocator.SympholightConfiguration.Name.Replace(StringTable.Get(1), Environment.UserName).Replace(StringTable.Get(6), Environment.MachineName);
            }
        }

        public Guid InstanceId
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.InstanceId;
            }
        }

        public Byte EngineFps
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                // The Byte type bounds the frame rate to 0–255; this getter passes the value
                // through without further range checks.
                return ScriptServiceLocator.SympholightConfiguration.EngineFps;
            }
        }

        public Boolean IsWebserverEnabled
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.IsWebserverEnabled;
            }
        }

        public String WebserverIpAddress
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.WebserverIpAddress;
            }
        }

        public Int32 WebserverPort
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.WebserverPort;
            }
        }

        public Boolean IsAutoRestoreProjectEnabled
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.IsAutoRestoreProjectEnabled;
            }
        }

        public Int32 AutoSaveInterval
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.AutoSaveInterval;
            }
        }

        public Int32 MaximumLogFileAge
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.MaximumLogFileAge;
            }
        }

        public String NtpServer
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.NtpServer;
            }
        }

        public Boolean IsBackupEnabled
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.IsBackupEnabled;
            }
        }

        public Boolean IsBackupMaster
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.IsBackupMaster;
            }
        }

        public Int32 BackupPort
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.BackupPort;
            }
        }

        public String BackupProjectFilePath
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.BackupProjectFilePath;
            }
        }

        public String BackupPartnerAddress
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.BackupPartnerAddress;
            }
        }

        public String UserStorageDirectory
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.UserStorageDirectory;
            }
        }

        public Boolean IsAutomaticNodeReplacementEnabled
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.IsAutomaticNodeReplacementEnabled;
            }
        }

        public Boolean IsEbusDebuggingEnabled
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.IsEbusDebuggingEnabled;
            }
        }

        public String DataHubServer
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.DataHubServer;
            }
        }

        public Boolean ArtNetEnabled
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetEnabled;
            }
        }

        public Boolean ArtNetSync
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetSync;
            }
        }

        public Boolean ArtNetUseOptimizedTiming
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetUseOptimizedTiming;
            }
        }

        /// <summary>
        /// The four Art-Net allow and deny lists are separate properties, each with its own license
        /// check; this class neither combines nor filters them.
        /// </summary>
        public String[] ArtNetMacAllowList
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetMacAllowList;
            }
        }

        public String[] ArtNetMacDenyList
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetMacDenyList;
            }
        }

        public String[] ArtNetIpAllowList
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetIpAllowList;
            }
        }

        public String[] ArtNetIpDenyList
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetIpDenyList;
            }
        }

        public String ArtNetDefaultInterface
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.ArtNetDefaultInterface;
            }
        }

        public Boolean SacnEnabled
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.SacnEnabled;
            }
        }

        public Boolean SacnUseOptimizedTiming
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                return ScriptServiceLocator.SympholightConfiguration.SacnUseOptimizedTiming;
            }
        }

        public String SacnLocalInterface
        {
            get
            {
                ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
                // Last of the pass-through getters; like the others, it returns the configured
                // interface string without validating it.
                return ScriptServiceLocator.SympholightConfiguration.SacnLocalInterface;
            }
        }
    }

    /// <summary>
    /// Script-facing IContentManagement that lists effects from
    /// ScriptServiceLocator.MediaLibraryProvider and applies or resets pending media-effect changes
    /// through the IMediaContentExchanger captured at construction. Of the three wrapper classes
    /// here, it is the only one marked LicenseOptions.Required, and every public method still
    /// performs its own per-method license check.
    /// </summary>
    [ScriptLicense(LicenseOptions.Required)]
    internal sealed class ScriptContentManagement : IContentManagement
    {
        #region Additional members
        /// <summary>
        /// Read once from the locator in the constructor; later changes to
        /// ScriptServiceLocator.MediaContentExchanger do not reach an instance that already exists.
        /// </summary>
        private readonly IMediaContentExchanger mediaContentExchanger;
        #endregion #region Additional members

        #region Implementation of IContentManagement

        internal ScriptContentManagement()
        {
            mediaContentExchanger = ScriptServiceLocator.MediaContentExchanger;
            // Fails at construction if the locator has no exchanger yet, so
            // ApplyMediaEffectChanges and ResetMediaEffectChanges never dereference null.
            // ScriptModule sets this locator member when the locator is activated, so instances
            // must be created after that.
            if (mediaContentExchanger == null) throw new NullReferenceException(StringTable.Get(11));
        }

        public IVideoEffect[] GetVideoEffects()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());

            var effects = ScriptServiceLocator.MediaLibraryProvider.GetEffects<IVideoEffect>();
            // SetLayoutAndGroupName is called on the collection before ToArray, so the returned
            // array is built only after that call has processed the effects.
            ScriptServiceLocator.MediaLibraryProvider.SetLayoutAndGroupName(effects);
            return effects.ToArray();
        }

        public IImageEffect[] GetImageEffects()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());

            // Same three steps as GetVideoEffects, with IImageEffect as the type argument.
            var effects = ScriptServiceLocator.MediaLibraryProvider.GetEffects<IImageEffect>();
            ScriptServiceLocator.MediaLibraryProvider.SetLayoutAndGroupName(effects);
            return effects.ToArray();
        }

        public IEffect[] GetEffects()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());

            // Same three steps again, with IEffect as the type argument.
            var effects = ScriptServiceLocator.MediaLibraryProvider.GetEffects<IEffect>();
            ScriptServiceLocator.MediaLibraryProvider.SetLayoutAndGroupName(effects);
            return effects.ToArray();
        }

        public bool ApplyMediaEffectChanges()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
            // Returns the exchanger's own result unchanged; apart from the license check, this
            // method adds nothing.
            return mediaContentExchanger.Apply();
        }

        public void ResetMediaEffectChanges()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
            // Uses the same exchanger instance as ApplyMediaEffectChanges, because both read the
            // field captured in the constructor.
            mediaContentExchanger.Reset();
        }

        #endregion #region Implementation of IContentManagement
    }

    /// <summary>
    /// Pass-through wrapper around one IControllerInfo whose wrapped reference never changes after
    /// construction. No getter performs a license check, and each returns the wrapped object's
    /// current value at call time, so the wrapper reflects live state rather than a snapshot.
    /// </summary>
    [ScriptLicense(LicenseOptions.None)]
    internal sealed class ScriptControllerInfo : IControllerInfo
    {
        #region Additional members
        private readonly IControllerInfo wrappedInfo;
        #endregion #region Additional members

        #region Implementation of IControllerInfo

        internal ScriptControllerInfo(IControllerInfo wrapped)
        {
            // A null argument throws ArgumentNullException, taking its parameter name from
            // StringTable.Get(100); this is what lets every getter below dereference wrappedInfo
            // without a null check.
            wrappedInfo = wrapped ?? throw new ArgumentNullException(StringTable.Get(100));
        }

        public Boolean IsOnline
        {
            get
            {
                return wrappedInfo.IsOnline;
            }
        }

        public Boolean IsAvailable
        {
            get
            {
                return wrappedInfo.IsAvailable;
            }
        }

        public Boolean IsInProject
        {
            get
            {
                return wrappedInfo.IsInProject;
            }
        }

        /// <summary>
        /// Nullable: a null from the wrapped info passes through unchanged, so callers have three
        /// states to handle.
        /// </summary>
        public Boolean? IsInBootLoader
        {
            get
            {
                return wrappedInfo.IsInBootLoader;
            }
        }

        public Boolean IsUpdateAvailable
        {
            get
            {
                return wrappedInfo.IsUpdateAvailable;
            }
        }

        public Boolean IsCriticalUpdateAvailable
        {
            get
            {
                return wrappedInfo.IsCriticalUpdateAvailable;
            }
        }

        /// <summary>
        /// The IPAddress object is returned as the wrapped info supplies it, and so is ConnectedTo
        /// below.
        /// </summary>
        public System.Net.IPAddress IpAddress
        {
            get
            {
                return wrappedInfo.IpAddress;
            }
        }

        public System.Net.IPAddress ConnectedTo
        {
            get
            {
                return wrappedInfo.ConnectedTo;
            }
        }

        public System.Net.NetworkInformation.PhysicalAddress MacAddress
        {
            get
            {
                return wrappedInfo.MacAddress;
            }
        }

        public String LiveName
        {
            get
            {
                return wrappedInfo.LiveName;
            }
        }

        public String DisplayName
        {
            get
            {
                return wrappedInfo.DisplayName;
            }
        }

        public String Type
        {
            get
            {
                return wrappedInfo.Type;
            }
        }

        public String Manufacturer
        {
            get
            {
                return wrappedInfo.Manufacturer;
            }
        }

        public String FirmwareVersion
        {
            get
            {
                return wrappedInfo.FirmwareVersion;
            }
        }

        public Guid Id
        {
            get
            {
                return wrappedInfo.Id;
            }
        }

        /// <summary>
        /// Returns the wrapped info's sensor array as is; its elements are not wrapped the way
        /// controller infos are.
        /// </summary>
        public ISensorInfo[] Sensors
        {
            get
            {
                return wrappedInfo.Sensors;
            }
        }

        #endregion #region Implementation of IControllerInfo
    }

    /// <summary>
    /// Script-facing controller lookup over ScriptServiceLocator.ControllerInfos. Every method
    /// checks the license first, even though the class is marked LicenseOptions.None. Single
    /// lookups either return a fresh ScriptControllerInfo or throw ControllerInfoNotFoundException,
    /// so they never return null.
    /// </summary>
    [ScriptLicense(LicenseOptions.None)]
    internal sealed class ScriptControllerInfos : IControllerInfos
    {
        #region Implementation of IControllerInfos

        public ScriptControllerInfos()
        {
        }

        public IControllerInfo GetControllerInfoByDisplayName(String displayName)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
            var info = ScriptServiceLocator.ControllerInfos.GetControllerInfoByDisplayName(displayName);
            // A null result is the only not-found signal handled here. A match is wrapped in a new
            // ScriptControllerInfo on each call, so two lookups of the same controller give
            // distinct wrapper objects. The exception message concatenates StringTable.Get(129),
            // the searched name and StringTable.Get(200); a null displayName adds nothing between
            // them.
            if (info != null)
                return new ScriptControllerInfo(info);
            else
                throw new ControllerInfoNotFoundException(StringTable.Get(129) + displayName + StringTable.Get(200));
        }

        public IControllerInfo GetControllerInfoByIp(String ip)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
            var info = ScriptServiceLocator.ControllerInfos.GetControllerInfoByIp(ip);
            // Same pattern as the display-name lookup; only the leading message string differs,
            // StringTable.Get(241) instead of 129.
            if (info != null)
                return new ScriptControllerInfo(info);
            else
                throw new ControllerInfoNotFoundException(StringTable.Get(241) + ip + StringTable.Get(200));
        }

        public IControllerInfo GetControllerInfoById(Guid id)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
            var info = ScriptServiceLocator.ControllerInfos.GetControllerInfoById(id);
            // Here the message is built with String.Format, inserting the Guid into the format
            // string from StringTable.Get(308) rather than concatenating.
            if (info != null)
                return new ScriptControllerInfo(info);
            else
                throw new ControllerInfoNotFoundException(String.Format(StringTable.Get(308), id));
        }

        public IControllerInfo[] GetControllerInfosByType(params ControllerTypeFilter[] controllerTypeFilter)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
            // Passes the filter array straight through and returns the locator's array as is, so,
            // unlike GetControllerInfos, its elements are not ScriptControllerInfo wrappers.
            // Because the parameter is params, a call with no arguments passes an empty array.
            return ScriptServiceLocator.ControllerInfos.GetControllerInfosByType(controllerTypeFilter);
        }

        public IControllerInfo[] GetControllerInfos()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Sympholight, System.Reflection.MethodBase.GetCurrentMethod());
            IList<IControllerInfo> infos = ScriptServiceLocator.ControllerInfos.GetControllerInfos();
            // Builds an array of equal length and wraps each element. For three infos, the loop
            // runs for index 0, 1 and 2 and returns three new wrappers, while an empty list yields
            // an empty array. A null element makes the ScriptControllerInfo constructor throw
            // ArgumentNullException and abandons the whole call.
            var result = new IControllerInfo[infos.Count];
            for (Int32 index = 0; index < infos.Count; index++)
            {
                result[index] = new ScriptControllerInfo(infos[index]);
            }
            return result;
        }

        #endregion #region Implementation of IControllerInfos
    }
}
