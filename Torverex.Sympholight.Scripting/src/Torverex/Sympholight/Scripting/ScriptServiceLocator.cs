/*
 * Keeps process-wide static references to host services for the script-facing wrappers, which read
 * them to check licences and forward calls. Every static property is write-once: a setter stores
 * its value only while the field is still null and the value is not null, later assignments are
 * silently ignored, and getters return null until then. The host therefore has to populate these
 * before building wrappers such as UserBackgroundJobs, UserStorage or WorkflowBlocks. The instance
 * side implements IScriptServiceLocator and IDisposable but holds no instance state of its own.
 */
using System;

using Autofac;

using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class ScriptServiceLocator : IScriptServiceLocator, IDisposable
    {
        /// <summary>
        /// All of these fields are static, so every instance shares them. No code here clears them,
        /// so the first value set stays for the rest of the process.
        /// </summary>
        private static ILicenseManager licenseManager;
        private static IControllerInfos controllerInfos;
        private static IDevices devices;
        private static ILayoutContentProvider layoutContentProvider;
        private static ILogAccessProvider logAccessProvider;
        private static IMediaLibraryProvider mediaLibraryProvider;
        private static IRuntimeContentProvider runtimeContentProvider;
        private static Torverex.Contracts.ISystemInformation systemInformation;
        private static IWorkflowRuntimeModelProvider workflowRuntimeModelProvider;
        private static IRdm rdm;
        private static IRdmCommandBuilder rdmCommandBuilder;
        private static ISympholightConfiguration configuration;
        private static IDmxUniverseMerger dmxUniverseMerger;
        private static IScripting scripting;
        private static IUserJobFactory userJobFactory;
        private static IUserJobs userJobs;
        private static IUserStorage userStorage;
        private static IMediaContentExchanger mediaContentExchanger;
        private static IDesignTimeContentProvider designTimeContentProvider;

        public ScriptServiceLocator()
        {
        }

        /// <summary>
        /// Example of the write-once rule: setting provider A and then provider B leaves A in
        /// place, while setting null first leaves the field null, so a later non-null value is
        /// still accepted.
        /// </summary>
        internal static IDesignTimeContentProvider DesignTimeContentProvider
        {
            get
            {
                return designTimeContentProvider;
            }
            set
            {
                if (designTimeContentProvider == null && value != null)
                    designTimeContentProvider = value;
            }
        }

        /// <summary>
        /// The UserBackgroundJobs constructor reads this and throws if it is null, so it must be
        /// set before that wrapper is created.
        /// </summary>
        internal static IUserJobFactory UserJobFactory
        {
            get
            {
                return userJobFactory;
            }
            set
            {
                if (userJobFactory == null && value != null)
                    userJobFactory = value;
            }
        }

        internal static IUserJobs UserJobs
        {
            get
            {
                return userJobs;
            }
            set
            {
                if (userJobs == null && value != null)
                    userJobs = value;
            }
        }

        /// <summary>
        /// The UserStorage wrapper copies this value when it is constructed, so a wrapper built
        /// before the value was set keeps null even after it is set.
        /// </summary>
        internal static IUserStorage UserStorage
        {
            get
            {
                return userStorage;
            }
            set
            {
                if (userStorage == null && value != null)
                    userStorage = value;
            }
        }

        /// <summary>
        /// Every licensed wrapper member calls CheckMethodLicense on this first. While it is null,
        /// each of those calls fails with a NullReferenceException before doing any work.
        /// </summary>
        internal static ILicenseManager LicenseManager
        {
            get
            {
                return licenseManager;
            }
            set
            {
                if (licenseManager == null && value != null)
                    licenseManager = value;
            }
        }

        internal static IControllerInfos ControllerInfos
        {
            get
            {
                return controllerInfos;
            }
            set
            {
                if (controllerInfos == null && value != null)
                    controllerInfos = value;
            }
        }

        internal static IDevices Devices
        {
            get
            {
                return devices;
            }
            set
            {
                if (devices == null && value != null)
                    devices = value;
            }
        }

        internal static ILayoutContentProvider LayoutContentProvider
        {
            get
            {
                return layoutContentProvider;
            }
            set
            {
                if (layoutContentProvider == null && value != null)
                    layoutContentProvider = value;
            }
        }

        internal static ILogAccessProvider LogAccessProvider
        {
            get
            {
                return logAccessProvider;
            }
            set
            {
                if (logAccessProvider == null && value != null)
                    logAccessProvider = value;
            }
        }

        internal static IMediaLibraryProvider MediaLibraryProvider
        {
            get
            {
                return mediaLibraryProvider;
            }
            set
            {
                if (mediaLibraryProvider == null && value != null)
                    mediaLibraryProvider = value;
            }
        }

        internal static IMediaContentExchanger MediaContentExchanger
        {
            get
            {
                return mediaContentExchanger;
            }
            set
            {
                if (mediaContentExchanger == null && value != null)
                    mediaContentExchanger = value;
            }
        }

        internal static IRuntimeContentProvider RuntimeContentProvider
        {
            get
            {
                return runtimeContentProvider;
            }
            set
            {
                if (runtimeContentProvider == null && value != null)
                    runtimeContentProvider = value;
            }
        }

        /// <summary>
        /// Fully qualified to keep the contract interface apart from this namespace's
        /// SystemInformation class, which forwards every property to whatever is stored here.
        /// </summary>
        internal static Torverex.Contracts.ISystemInformation SystemInformation
        {
            get
            {
                return systemInformation;
            }
            set
            {
                if (systemInformation == null && value != null)
                    systemInformation = value;
            }
        }

        /// <summary>
        /// WorkflowBlock, ValueWorkflowBlock and WorkflowBlocks query this on every call instead of
        /// caching its results, so they always see the model as it is at that moment.
        /// </summary>
        internal static IWorkflowRuntimeModelProvider WorkflowRuntimeModelProvider
        {
            get
            {
                return workflowRuntimeModelProvider;
            }
            set
            {
                if (workflowRuntimeModelProvider == null && value != null)
                    workflowRuntimeModelProvider = value;
            }
        }

        internal static IRdm Rdm
        {
            get
            {
                return rdm;
            }
            set
            {
                if (rdm == null && value != null)
                    rdm = value;
            }
        }

        internal static IRdmCommandBuilder RdmCommandBuilder
        {
            get
            {
                return rdmCommandBuilder;
            }
            set
            {
                if (rdmCommandBuilder == null && value != null)
                    rdmCommandBuilder = value;
            }
        }

        internal static IDmxUniverseMerger DmxUniverseMerger
        {
            get
            {
                return dmxUniverseMerger;
            }
            set
            {
                if (dmxUniverseMerger == null && value != null)
                    dmxUniverseMerger = value;
            }
        }

        /// <summary>
        /// Same write-once rule as the rest: once a scripting service is stored, assigning a
        /// different one has no effect.
        /// </summary>
        internal static IScripting Scripting
        {
            get
            {
                return scripting;
            }
            set
            {
                if (scripting == null && value != null)
                    scripting = value;
            }
        }

        internal static ISympholightConfiguration Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                if (configuration == null && value != null)
                    configuration = value;
            }
        }

        /// <summary>
        /// Does nothing; the static services stay registered after an instance is disposed.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Raised only through OnBeforeDisposing, which passes this instance as sender and
        /// EventArgs.Empty as its arguments.
        /// </summary>
        public event EventHandler BeforeDisposing;

        private void OnBeforeDisposing()
        {
            BeforeDisposing?.Invoke(this, EventArgs.Empty);
        }
    }
}
