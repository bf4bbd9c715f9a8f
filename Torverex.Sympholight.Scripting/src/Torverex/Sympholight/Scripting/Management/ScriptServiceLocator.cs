/*
 * Holds the host services that scripting code reaches, as static references shared by the whole
 * process rather than owned by each locator instance. Startup code assigns each service through
 * its internal static setter, and script-side code reads it back through the matching getter.
 * Until a service is assigned its getter returns null, so any read that runs before startup wiring
 * sees no service. The instance side carries only an empty Dispose and a BeforeDisposing event.
 */
using Autofac;
using System;
using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Devices;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Management {

	/// <summary>
	/// Provides access to all services available to scripting.
	/// </summary>
	internal sealed class ScriptServiceLocator : IScriptServiceLocator, IDisposable {

		/// <summary>
		/// Every service is held in a static field, so all locator instances and the RDM wrappers
		/// share one set. A field stays null until its setter first receives a non-null value.
		/// </summary>
		static ILicenseManager _licenseManager;
		/// <summary>
		/// Each of these fields is assigned only inside its own property setter in this class, so
		/// reading the field directly and reading it through the property give the same value.
		/// </summary>
		static IControllerInfos _controllerInfoProvider;
		static IDevices _devicesProvider;
		static ILayoutContentProvider _layoutContentProvider;
		static ILogAccessProvider _logAccessProvider;
		static IMediaLibraryProvider _mediaLibraryProvider;
		static IRuntimeContentProvider _runtimeContentProvider;
		static ISystemInformation _systemInformation;
		static IWorkflowRuntimeModelProvider _workflowRuntimeModelProvider;
		static Torverex.Contracts.Rdm.IRdm _rdm;
		static Torverex.Contracts.Rdm.IRdmCommandBuilder _rdmCommandBuilder;
		static Torverex.Contracts.ISympholightConfiguration _configuration;
		static IDmxUniverseMerger _dmxUniverseMerger;
		static Torverex.Contracts.IScripting _scripting;
		static Torverex.Contracts.Internal.UserAccess.IUserJobFactory _userJobFactory;
		static Torverex.Contracts.Internal.UserAccess.IUserJobs _userJobs;
		static Torverex.Contracts.UserAccess.IUserStorage _userStorage;
		static Torverex.Contracts.Content.IMediaContentExchanger _mediaContentExchanger;
		static IDesignTimeContentProvider _designTimeContentProvider;
		static IDaliAccessProvider _daliAccessProvider;

		internal static IDesignTimeContentProvider DesignTimeContentProvider {
			get { 
				// Returns whatever the first successful set stored, or null if no non-null value
				// has arrived yet; the getter never creates or looks up a service itself.
				return ScriptServiceLocator._designTimeContentProvider; 
			}
			set {
				// Write-once rule: the first non-null value wins. Later assignments, including
				// null, are silently ignored, so a service cannot be replaced or cleared once set.
				// Every setter below follows the same rule.
				if (ScriptServiceLocator._designTimeContentProvider == null && value != null) {
					ScriptServiceLocator._designTimeContentProvider = value;
				}
			}
		}

		internal static Torverex.Contracts.Internal.UserAccess.IUserJobFactory UserJobFactory {
			get { 
				return ScriptServiceLocator._userJobFactory; 
			}
			set {
				// Example: assigning factory A, then factory B, then null leaves A stored, because
				// the second assignment fails the test on the field and the third fails the test
				// on value.
				if (ScriptServiceLocator._userJobFactory == null && value != null) {
					ScriptServiceLocator._userJobFactory = value;
				}
			}
		}

		internal static Torverex.Contracts.Internal.UserAccess.IUserJobs UserJobs {
			get { 
				return ScriptServiceLocator._userJobs; 
			}
			set {
				// UserJobs and UserJobFactory are stored independently, so one can be set while
				// the other is still null; code that needs both must check each.
				if (ScriptServiceLocator._userJobs == null && value != null) {
					ScriptServiceLocator._userJobs = value;
				}
			}
		}

		internal static Torverex.Contracts.UserAccess.IUserStorage UserStorage {
			get { 
				return ScriptServiceLocator._userStorage; 
			}
			set {
				if (ScriptServiceLocator._userStorage == null && value != null) {
					ScriptServiceLocator._userStorage = value;
				}
			}
		}

		/// <summary>
		/// The RDM wrappers call CheckMethodLicense through this property with no null check. It
		/// must be set before any wrapper member runs, or that member throws
		/// NullReferenceException.
		/// </summary>
		internal static ILicenseManager LicenseManager {
			// Once set, this returns the same instance for the rest of the process, so every
			// licensed call checks against one license manager.
			get { return ScriptServiceLocator._licenseManager; }
			set {
				if (ScriptServiceLocator._licenseManager == null && value != null) {
					ScriptServiceLocator._licenseManager = value;
				}
			}
		}

		internal static IDaliAccessProvider DaliAccessProvider {
			get { return ScriptServiceLocator._daliAccessProvider; }
			set {
				if (ScriptServiceLocator._daliAccessProvider == null && value != null) {
					ScriptServiceLocator._daliAccessProvider = value;
				}
			}
		}

		internal static IControllerInfos ControllerInfoProvider {
			get { return ScriptServiceLocator._controllerInfoProvider; }
			set {
				if (ScriptServiceLocator._controllerInfoProvider == null && value != null) {
					ScriptServiceLocator._controllerInfoProvider = value;
				}
			}
		}

		internal static IDevices DevicesProvider {
			get { return ScriptServiceLocator._devicesProvider; }
			set {
				if (ScriptServiceLocator._devicesProvider == null && value != null) {
					ScriptServiceLocator._devicesProvider = value;
				}
			}
		}

		internal static ILayoutContentProvider LayoutContentProvider {
			get { return ScriptServiceLocator._layoutContentProvider; }
			set {
				if (ScriptServiceLocator._layoutContentProvider == null && value != null) {
					ScriptServiceLocator._layoutContentProvider = value;
				}
			}
		}

		internal static ILogAccessProvider LogAccessProvider {
			get { return ScriptServiceLocator._logAccessProvider; }
			set {
				if (ScriptServiceLocator._logAccessProvider == null && value != null) {
					ScriptServiceLocator._logAccessProvider = value;
				}
			}
		}

		internal static IMediaLibraryProvider MediaLibraryProvider {
			get { return ScriptServiceLocator._mediaLibraryProvider; }
			set {
				if (ScriptServiceLocator._mediaLibraryProvider == null && value != null) {
					ScriptServiceLocator._mediaLibraryProvider = value;
				}
			}
		}

		internal static Torverex.Contracts.Content.IMediaContentExchanger MediaContentExchanger {
			get { return ScriptServiceLocator._mediaContentExchanger; }
			set {
				if (ScriptServiceLocator._mediaContentExchanger == null && value != null) {
					ScriptServiceLocator._mediaContentExchanger = value;
				}
			}
		}

		internal static IRuntimeContentProvider RuntimeContentProvider {
			get { return ScriptServiceLocator._runtimeContentProvider; }
			set {
				if (ScriptServiceLocator._runtimeContentProvider == null && value != null) {
					ScriptServiceLocator._runtimeContentProvider = value;
				}
			}
		}

		internal static ISystemInformation SystemInformation {
			get { return ScriptServiceLocator._systemInformation; }
			set {
				if (ScriptServiceLocator._systemInformation == null && value != null) {
					ScriptServiceLocator._systemInformation = value;
				}
			}
		}

		internal static IWorkflowRuntimeModelProvider WorkflowRuntimeModelProvider {
			get { return ScriptServiceLocator._workflowRuntimeModelProvider; }
			set {
				if (ScriptServiceLocator._workflowRuntimeModelProvider == null && value != null) {
					ScriptServiceLocator._workflowRuntimeModelProvider = value;
				}
			}
		}

		/// <summary>
		/// Rdm and RdmCommandBuilder are separate slots, and setting one does not set the other, so
		/// each must be assigned before code that needs it runs.
		/// </summary>
		internal static Torverex.Contracts.Rdm.IRdm Rdm {
			get { return ScriptServiceLocator._rdm; }
			set {
				if (ScriptServiceLocator._rdm == null && value != null) {
					ScriptServiceLocator._rdm = value;
				}
			}
		}

		/// <summary>
		/// RdmController and RdmPort build every outgoing command through this builder, except in
		/// the IRdmDeviceId overloads. It must be set before those sends run.
		/// </summary>
		internal static Torverex.Contracts.Rdm.IRdmCommandBuilder RdmCommandBuilder {
			get { return ScriptServiceLocator._rdmCommandBuilder; }
			set {
				if (ScriptServiceLocator._rdmCommandBuilder == null && value != null) {
					ScriptServiceLocator._rdmCommandBuilder = value;
				}
			}
		}

		internal static IDmxUniverseMerger DmxUniverseMerger {
			get { return ScriptServiceLocator._dmxUniverseMerger; }
			set {
				if (ScriptServiceLocator._dmxUniverseMerger == null && value != null) {
					ScriptServiceLocator._dmxUniverseMerger = value;
				}
			}
		}

		/// <summary>
		/// Holds the scripting service itself, so script-side code can reach it through the same
		/// locator as the other services.
		/// </summary>
		internal static Torverex.Contracts.IScripting Scripting {
			get { return ScriptServiceLocator._scripting; }
			set {
				if (ScriptServiceLocator._scripting == null && value != null) {
					ScriptServiceLocator._scripting = value;
				}
			}
		}

		internal static Torverex.Contracts.ISympholightConfiguration Configuration {
			get { return ScriptServiceLocator._configuration; }
			set {
				// Configuration follows the same write-once rule, so a configuration object
				// assigned later cannot replace the first one through this setter.
				if (ScriptServiceLocator._configuration == null && value != null) {
					ScriptServiceLocator._configuration = value;
				}
			}
		}

		/// <summary>
		/// The services are static and outlive any instance, so disposing one locator leaves them
		/// all in place.
		/// </summary>
		public void Dispose() {
		}

		/// <summary>
		/// Declared per instance, unlike the services, so handlers attach to one locator object and
		/// are not shared between instances.
		/// </summary>
		public event EventHandler BeforeDisposing;
		/// <summary>
		/// Passes this locator as sender and EventArgs.Empty as data; the method is private, so
		/// only code inside this class can raise the event.
		/// </summary>
		void OnBeforeDisposing() {
			// Without this check, raising the event with no handlers attached would throw
			// NullReferenceException, because an event with no subscribers is null.
			if (BeforeDisposing != null) {
				BeforeDisposing(this, EventArgs.Empty);
			}
		}

	}

}
