/*
 * Registers the content model's services in an Autofac container: a media manager rooted at a
 * "MediaLibrary" folder under the local data path, design-time and runtime content, a package
 * manager built on that media manager, and the media exchange, provider and importer services.
 * Every registration except the package manager is a single instance, so all resolvers share one
 * object of each.
 */
using System.ServiceModel;
using Autofac;
using Torverex.Content.AbstractionLayer;
using Torverex.Content.MediaLibrary;
using Torverex.Content.MediaLibrary.Importer;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Controllers.Platform;
using Torverex.Content.Model;


namespace Torverex.Content
{
    sealed class ContentModelModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.Register(c =>
                             { return new MediaManager(
                                 c.Resolve<IPathHelper>().GetPath(RootPathKind.LocalData, VersionedPath.None, "MediaLibrary")); })
            .SingleInstance();


            builder.Register(x => new DesignTimeContent("Main DesignTimeContent"))
                .AsSelf()
                .SingleInstance();
            builder.RegisterType<RuntimeContent>()
                .AsSelf()
                .SingleInstance();

            // Without SingleInstance, Autofac builds a new PackageManager on every resolve, each
            // sharing the single MediaManager; the flag is true only when the resolved platform
            // features implement ISymplCorePlatform.
            builder.Register(c =>
            {
                var mediaManager = c.Resolve<MediaManager>();
                return new PackageManager(mediaManager, (c.Resolve<IPlatformFeatures>() is ISymplCorePlatform));
            });


            builder.RegisterType<MediaContentExchanger>()
                .As<IMediaContentExchanger>()
                .SingleInstance();
            builder.RegisterType<DesignTimeContentProvider>()
                .As<IDesignTimeContentProvider>()
                .SingleInstance();
            builder.RegisterType<MediaLibraryProvider>()
                .As<IMediaLibraryProvider>()
                .WithParameter(TypedParameter.From(log4net.LogManager.GetLogger(typeof(MediaLibraryProvider))))
                .SingleInstance();

            builder.RegisterType<MediaImporterFactory>()
                .SingleInstance();
        }
    }
}
