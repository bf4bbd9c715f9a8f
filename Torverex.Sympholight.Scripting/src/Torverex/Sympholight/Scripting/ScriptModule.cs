/*
 * Autofac module that registers ScriptServiceLocator as a singleton, exposed both as itself and as
 * IScriptServiceLocator. When that singleton is activated, the module fills the locator's static
 * members with services resolved from the container. The script wrappers read those statics, so
 * they work only after something has resolved the locator; ScriptContentManagement, for one,
 * throws on construction while MediaContentExchanger is still null.
 */
using Autofac;
using Torverex.Sympholight.Scripting.Management;
using Autofac.Core;
using Torverex.License.Contracts.Internal;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using Torverex.Contracts.Content;
using Torverex.Contracts.Rdm;
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Autofac module containing scripting implementations and registrations.
    /// </summary>
    public class ScriptModule : Module
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptModule()
        {
        }

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // OnActivated runs when the single instance is first created, so the statics are
            // filled once per container holding this registration. A second container built with
            // this module would overwrite them.
            builder.RegisterType<ScriptServiceLocator>().AsSelf().As<IScriptServiceLocator>().SingleInstance().OnActivated(args => OnScriptServiceLocatorActivated(args));
        }

        private static void OnScriptServiceLocatorActivated(IActivatedEventArgs<ScriptServiceLocator> e)
        {
            // Each Resolve goes through the activating context. If a service is not registered,
            // Autofac throws at that Resolve, and the assignments after it do not run, leaving the
            // later statics unset. LicenseManager, which most wrapper members check first, is
            // therefore assigned first.
            ScriptServiceLocator.LicenseManager = e.Context.Resolve<ILicenseManager>();
            ScriptServiceLocator.ControllerInfoProvider = e.Context.Resolve<IControllerInfos>();
            ScriptServiceLocator.DevicesProvider = e.Context.Resolve<IDevices>();
            ScriptServiceLocator.LayoutContentProvider = e.Context.Resolve<ILayoutContentProvider>();
            ScriptServiceLocator.LogAccessProvider = e.Context.Resolve<ILogAccessProvider>();
            ScriptServiceLocator.MediaLibraryProvider = e.Context.Resolve<IMediaLibraryProvider>();
            ScriptServiceLocator.RuntimeContentProvider = e.Context.Resolve<IRuntimeContentProvider>();
            ScriptServiceLocator.SystemInformation = e.Context.Resolve<ISystemInformation>();
            ScriptServiceLocator.WorkflowRuntimeModelProvider = e.Context.Resolve<IWorkflowRuntimeModelProvider>();
            ScriptServiceLocator.Rdm = e.Context.Resolve<IRdm>();
            ScriptServiceLocator.RdmCommandBuilder = e.Context.Resolve<IRdmCommandBuilder>();
            ScriptServiceLocator.DmxUniverseMerger = e.Context.Resolve<IDmxUniverseMerger>();
            ScriptServiceLocator.Scripting = e.Context.Resolve<IScripting>();
            ScriptServiceLocator.Configuration = e.Context.Resolve<ISympholightConfiguration>();
            ScriptServiceLocator.UserJobFactory = e.Context.Resolve<IUserJobFactory>();
            ScriptServiceLocator.UserJobs = e.Context.Resolve<IUserJobs>();
            ScriptServiceLocator.UserStorage = e.Context.Resolve<IUserStorage>();
            ScriptServiceLocator.MediaContentExchanger = e.Context.Resolve<IMediaContentExchanger>();
            ScriptServiceLocator.DesignTimeContentProvider = e.Context.Resolve<IDesignTimeContentProvider>();
            ScriptServiceLocator.DaliAccessProvider = e.Context.Resolve<IDaliAccessProvider>();
        }
    }
}
