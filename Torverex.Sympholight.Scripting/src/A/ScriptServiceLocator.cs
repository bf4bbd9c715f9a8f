/*
 * Holds the host services that the script API classes fetch through static properties. Every
 * property is write-once. Its setter stores a value only while the field is still null and ignores
 * null, so the first non-null assignment wins and later ones are dropped without notice. Getters
 * return null until the host has set them. LicenseManager is used without a null check by every
 * licensed script member, while ScriptDmx tolerates a missing merger. The instance members carry
 * no state.
 */
namespace A {
    using Autofac;
    using License.Contracts;
    using Torverex.Contracts;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Devices;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.UserAccess;
    using Torverex.Contracts.Providers;
    using Torverex.Contracts.Rdm;
    using Torverex.Contracts.UserAccess;
    using System;
    
    
    internal sealed class ScriptServiceLocator : IScriptServiceLocator, IDisposable {
        
        /// <summary>
        /// All fields are static, so one set of services is shared by every script object in the
        /// app domain.
        /// </summary>
        private static ILicenseManager licenseManager;
        
        private static IControllerInfos controllerInfos;
        
        private static ILayoutContentProvider layoutContentProvider;
        
        private static ILogAccessProvider logAccessProvider;
        
        private static IMediaLibraryProvider mediaLibraryProvider;
        
        private static IRuntimeContentProvider runtimeContentProvider;
        
        private static ISystemInformation systemInformation;
        
        private static IWorkflowRuntimeModelProvider workflowRuntimeModelProvider;
        
        private static IRdm rdm;
        
        private static IRdmCommandBuilder rdmCommandBuilder;
        
        private static ISympholightConfiguration sympholightConfiguration;
        
        private static IDmxUniverseMerger dmxUniverseMerger;
        
        private static IScripting scripting;
        
        private static IUserJobFactory userJobFactory;
        
        private static IUserJobs userJobs;
        
        private static IUserStorage userStorage;
        
        private static IMediaContentExchanger mediaContentExchanger;
        
        private static IDesignTimeContentProvider designTimeContentProvider;
        
        /// <summary>
        /// Instances hold nothing. Every service lives in the static fields below.
        /// </summary>
        public ScriptServiceLocator() {
        }
        
        internal static IDesignTimeContentProvider DesignTimeContentProvider {
            get {
                return designTimeContentProvider;
            }
            set {
                // Example: setting A and then B leaves A. Setting null first leaves the field
                // null, and a later A is then stored.
                if (object.ReferenceEquals(designTimeContentProvider, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        designTimeContentProvider = value;
                    }
                }
            }
        }
        
        internal static IUserJobFactory UserJobFactory {
            get {
                return userJobFactory;
            }
            set {
                if (object.ReferenceEquals(userJobFactory, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        userJobFactory = value;
                    }
                }
            }
        }
        
        internal static IUserJobs UserJobs {
            get {
                return userJobs;
            }
            set {
                if (object.ReferenceEquals(userJobs, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        userJobs = value;
                    }
                }
            }
        }
        
        internal static IUserStorage UserStorage {
            get {
                return userStorage;
            }
            set {
                if (object.ReferenceEquals(userStorage, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        userStorage = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Needed before any licensed script member runs, because they all call CheckMethodLicense
        /// on this without a null check.
        /// </summary>
        internal static ILicenseManager LicenseManager {
            get {
                return licenseManager;
            }
            set {
                if (object.ReferenceEquals(licenseManager, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        licenseManager = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Queried by ScriptControllerInfos, which calls it without a null check.
        /// </summary>
        internal static IControllerInfos ControllerInfos {
            get {
                return controllerInfos;
            }
            set {
                if (object.ReferenceEquals(controllerInfos, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        controllerInfos = value;
                    }
                }
            }
        }
        
        internal static ILayoutContentProvider LayoutContentProvider {
            get {
                return layoutContentProvider;
            }
            set {
                if (object.ReferenceEquals(layoutContentProvider, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        layoutContentProvider = value;
                    }
                }
            }
        }
        
        internal static ILogAccessProvider LogAccessProvider {
            get {
                return logAccessProvider;
            }
            set {
                if (object.ReferenceEquals(logAccessProvider, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        logAccessProvider = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Used by the effect queries in ScriptContentManagement.
        /// </summary>
        internal static IMediaLibraryProvider MediaLibraryProvider {
            get {
                return mediaLibraryProvider;
            }
            set {
                if (object.ReferenceEquals(mediaLibraryProvider, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        mediaLibraryProvider = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Read once by the ScriptContentManagement constructor, which throws if it is still null.
        /// </summary>
        internal static IMediaContentExchanger MediaContentExchanger {
            get {
                return mediaContentExchanger;
            }
            set {
                if (object.ReferenceEquals(mediaContentExchanger, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        mediaContentExchanger = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// The ScriptGrandmaster getter and setter read and write GrandMaster here.
        /// </summary>
        internal static IRuntimeContentProvider RuntimeContentProvider {
            get {
                return runtimeContentProvider;
            }
            set {
                if (object.ReferenceEquals(runtimeContentProvider, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        runtimeContentProvider = value;
                    }
                }
            }
        }
        
        internal static ISystemInformation SystemInformation {
            get {
                return systemInformation;
            }
            set {
                if (object.ReferenceEquals(systemInformation, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        systemInformation = value;
                    }
                }
            }
        }
        
        internal static IWorkflowRuntimeModelProvider WorkflowRuntimeModelProvider {
            get {
                return workflowRuntimeModelProvider;
            }
            set {
                if (object.ReferenceEquals(workflowRuntimeModelProvider, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        workflowRuntimeModelProvider = value;
                    }
                }
            }
        }
        
        internal static IRdm Rdm {
            get {
                return rdm;
            }
            set {
                if (object.ReferenceEquals(rdm, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        rdm = value;
                    }
                }
            }
        }
        
        internal static IRdmCommandBuilder RdmCommandBuilder {
            get {
                return rdmCommandBuilder;
            }
            set {
                if (object.ReferenceEquals(rdmCommandBuilder, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        rdmCommandBuilder = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// ScriptDmx relies on this never changing once set. Its Dispose unsubscribes from whatever
        /// this returns, which must be the merger its constructor subscribed to.
        /// </summary>
        internal static IDmxUniverseMerger DmxUniverseMerger {
            get {
                return dmxUniverseMerger;
            }
            set {
                if (object.ReferenceEquals(dmxUniverseMerger, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        dmxUniverseMerger = value;
                    }
                }
            }
        }
        
        internal static IScripting Scripting {
            get {
                return scripting;
            }
            set {
                if (object.ReferenceEquals(scripting, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        scripting = value;
                    }
                }
            }
        }
        
        internal static ISympholightConfiguration SympholightConfiguration {
            get {
                return sympholightConfiguration;
            }
            set {
                if (object.ReferenceEquals(sympholightConfiguration, null)) {
                    if (!object.ReferenceEquals(value, null)) {
                        sympholightConfiguration = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Empty, so disposing an instance leaves every static service in place.
        /// </summary>
        public void Dispose() {
        }
        
        public event EventHandler BeforeDisposing;
    }
}
