/*
 * Autofac module that registers the content and media-library services with a container builder.
 * MediaManager is built from a versioned project-data path ending in a MediaLibrary folder.
 * PackageManager is built from that MediaManager and a flag that is true when the resolved
 * platform features object is an ISymplCorePlatform. Every other registration is a single instance
 * per container.
 */
namespace A {
    using Autofac;
    using Autofac.Core;
    using Torverex.Content.MediaLibrary;

    internal sealed class PackageManagerModule : Module {

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see
        /// cref="PackageManagerModule"/> class.
        /// </summary>
        public PackageManagerModule() {
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Apply the module to the given container builder.
        /// </summary>
        /// <param name="builder">
        /// Container builder.
        /// 
        /// </param>
        protected override void Load(ContainerBuilder builder) {
            base.Load(builder);

            // The path is asked of IPathHelper when MediaManager is first resolved, so IPathHelper
            // must be registered in the same container by then; SingleInstance keeps that first
            // path for the container's lifetime.
            builder.Register((e, @as) => new MediaManager(
                    e.Resolve<Torverex.Contracts.Internal.IPathHelper>().GetPath(
                        Torverex.Contracts.Internal.RootPathKind.ProjectDataVersioned,
                        Torverex.Contracts.Internal.VersionedPath.None,
                        new[] { "MediaLibrary" })))
                .SingleInstance();
            builder.Register(e => new Torverex.Content.Model.DesignTimeContent("DesignTimeContent"))
                .AsSelf()
                .SingleInstance();
            builder.RegisterType<Torverex.Content.Model.RuntimeContent>()
                .AsSelf()
                .SingleInstance();
            // No lifetime call here, so Autofac's default applies and each resolve creates a new
            // PackageManager; the platform check is redone each time.
            builder.Register((e, @as) => new PackageManager(
                    e.Resolve<Torverex.Content.MediaLibrary.MediaManager>(),
                    e.Resolve<Torverex.Contracts.Internal.IPlatformFeatures>() is Torverex.Contracts.Internal.Controllers.Platform.ISymplCorePlatform));
            // MC and ZE are registered only under their interfaces, so resolving them by their own
            // type fails.
            builder.RegisterType<MC>().As<Torverex.Contracts.Content.IMediaContentExchanger>().SingleInstance();
            builder.RegisterType<Torverex.Content.AbstractionLayer.DesignTimeContentProvider>().As<Torverex.Contracts.Providers.IDesignTimeContentProvider>().SingleInstance();
            builder.RegisterType<ZE>().As<Torverex.Contracts.Internal.Content.IMediaLibraryProvider>().SingleInstance();
            builder.RegisterType<Torverex.Content.MediaLibrary.Importer.MediaImporterFactory>().SingleInstance();
        }

        #endregion
    }
}
