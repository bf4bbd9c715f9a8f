using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using Torverex.Contracts;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Static registry of host services for the script wrappers. Each slot can be filled once with
    /// a non-null value and keeps it for the rest of the process.
    /// </summary>
    internal sealed class ScriptServiceLocator : IScriptServiceLocator, IDisposable
    {
        public ScriptServiceLocator()
        {
        }

        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.License.Contracts.Internal.ILicenseManager LicenseManager
        {
            // Null until the host assigns it. Every wrapper calls CheckMethodLicense on it, so
            // scripts fail with NullReferenceException until it is set.
            get => licenseManager;

            // Write-once: a second assignment or a null is ignored silently, without an error.
            // Replacing a service therefore needs a new process.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (licenseManager == null && value != null)
                {
                    // The check and the store are not atomic. With two threads setting it at once,
                    // either value may be kept.
                    licenseManager = value;
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every ScriptServiceLocator instance and survives Dispose.
        /// </summary>
        private static ILicenseManager licenseManager = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Devices.IControllerInfos ControllerInfos
        {
            get => controllerInfos;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (controllerInfos == null && value != null)
                {
                    controllerInfos = value;
                }
            }
        }

        private static IControllerInfos controllerInfos = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Devices.IDevices Devices
        {
            get => devices;

            // Same write-once rule as LicenseManager. Later values are dropped.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (devices == null && value != null)
                {
                    devices = value;
                }
            }
        }

        private static IDevices devices = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Providers.ILayoutContentProvider LayoutContentProvider
        {
            get => layoutContentProvider;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (layoutContentProvider == null && value != null)
                {
                    layoutContentProvider = value;
                }
            }
        }

        private static ILayoutContentProvider layoutContentProvider = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Providers.ILogAccessProvider LogAccessProvider
        {
            get => logAccessProvider;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (logAccessProvider == null && value != null)
                {
                    logAccessProvider = value;
                }
            }
        }

        private static ILogAccessProvider logAccessProvider = null;

        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Internal.Content.IMediaLibraryProvider MediaLibraryProvider
        {
            get => mediaLibraryProvider;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (mediaLibraryProvider == null && value != null)
                {
                    mediaLibraryProvider = value;
                }
            }
        }

        private static IMediaLibraryProvider mediaLibraryProvider = null;

        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Content.IMediaContentExchanger MediaContentExchanger
        {
            get => mediaContentExchanger;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (mediaContentExchanger == null && value != null)
                {
                    mediaContentExchanger = value;
                }
            }
        }

        private static Torverex.Contracts.Content.IMediaContentExchanger mediaContentExchanger = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Providers.IRuntimeContentProvider RuntimeContentProvider
        {
            get => runtimeContentProvider;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (runtimeContentProvider == null && value != null)
                {
                    runtimeContentProvider = value;
                }
            }
        }

        private static IRuntimeContentProvider runtimeContentProvider = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.ISystemInformation SystemInformation
        {
            get => systemInformation;

            // Read by every ScriptSystemInformation getter. It must be set before scripts run, or
            // they get NullReferenceException.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (systemInformation == null && value != null)
                {
                    systemInformation = value;
                }
            }
        }

        private static Torverex.Contracts.ISystemInformation systemInformation = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Internal.UserAccess.IUserJobs UserJobs
        {
            get => userJobs;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (userJobs == null && value != null)
                {
                    userJobs = value;
                }
            }
        }

        private static IUserJobs userJobs = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Internal.UserAccess.IUserJobFactory UserJobFactory
        {
            get => userJobFactory;

            // ScriptUserBackgroundJobs throws in its constructor while this is still null.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (userJobFactory == null && value != null)
                {
                    userJobFactory = value;
                }
            }
        }

        private static Torverex.Contracts.Internal.UserAccess.IUserJobFactory userJobFactory = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.UserAccess.IUserStorage UserStorage
        {
            get => userStorage;

            // Read by ScriptUserStorage at construction. It must be set before that wrapper is
            // created.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (userStorage == null && value != null)
                {
                    userStorage = value;
                }
            }
        }

        private static Torverex.Contracts.UserAccess.IUserStorage userStorage = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Providers.IWorkflowRuntimeModelProvider WorkflowRuntimeModelProvider
        {
            get => workflowRuntimeModelProvider;

            // Used by all workflow block wrappers. It must be set before any of them is created or
            // called.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (workflowRuntimeModelProvider == null && value != null)
                {
                    workflowRuntimeModelProvider = value;
                }
            }
        }

        private static IWorkflowRuntimeModelProvider workflowRuntimeModelProvider = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Rdm.IRdm Rdm
        {
            get => rdm;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (rdm == null && value != null)
                {
                    rdm = value;
                }
            }
        }

        private static IRdm rdm = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Rdm.IRdmCommandBuilder RdmCommandBuilder
        {
            get => rdmCommandBuilder;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (rdmCommandBuilder == null && value != null)
                {
                    rdmCommandBuilder = value;
                }
            }
        }

        private static IRdmCommandBuilder rdmCommandBuilder = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.ISympholightConfiguration SympholightConfiguration
        {
            get => sympholightConfiguration;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (sympholightConfiguration == null && value != null)
                {
                    sympholightConfiguration = value;
                }
            }
        }

        private static ISympholightConfiguration sympholightConfiguration = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Internal.IDmxUniverseMerger DmxUniverseMerger
        {
            get => dmxUniverseMerger;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (dmxUniverseMerger == null && value != null)
                {
                    dmxUniverseMerger = value;
                }
            }
        }

        private static IDmxUniverseMerger dmxUniverseMerger = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.IScripting Scripting
        {
            get => scripting;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (scripting == null && value != null)
                {
                    scripting = value;
                }
            }
        }

        private static IScripting scripting = null;


        /// <summary>
        /// INTERNAL Resolve build in dependency DO NOT USE.
        /// </summary>
        internal static Torverex.Contracts.Providers.IDesignTimeContentProvider DesignTimeContentProvider
        {
            get => designTimeContentProvider;

            // Same write-once rule as LicenseManager.
            set
            {
                // Checking value true will prevent destruction of existing objects
                if (designTimeContentProvider == null && value != null)
                {
                    designTimeContentProvider = value;
                }
            }
        }

        private static IDesignTimeContentProvider designTimeContentProvider = null;

        /// <summary>
        /// Clears nothing and does not raise BeforeDisposing. The static services stay registered.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Never raised in this class.
        /// </summary>
        public event EventHandler BeforeDisposing;
    }
}
