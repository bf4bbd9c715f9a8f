/*
 * Registers the core's services with the Autofac container, nearly all as single instances that
 * every consumer shares. Most entries bind a concrete type to one or more interfaces. Factory
 * lambdas are used where constructor arguments come from other services or from named parameters
 * passed at resolve time. Some choices depend on the running OS or on the hardware base reported
 * by IPlatformInformation. Activation handlers finish the wiring after construction: they
 * configure logging, attach temperature readers and DMX processors, and link ApplicationUpdate and
 * ShowFileManager with CoreLifetimeManager.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Torverex.Base.Data;
using Torverex.Base.Logging;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.Logging;
using Torverex.Contracts.Internal.RdmCommand;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Providers;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Repository;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Repository;
using Torverex.Scripting.Compatibility;
using Torverex.Sympholight.EDmx;
using SympholightCore.AppConfiguration;
using SympholightCore.Controllers.Platform;
using SympholightCore.Controllers.Temperature;
using SympholightCore.DaliSL;
using SympholightCore.Scripting.Management;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.LayoutImExPort;
using SympholightCore.Workflow;
using SympholightCore.Workflow.Blocks.Rdm.PersistentCommand;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using LayoutModel = Torverex.Devices.Arrangement.LayoutModel;
using SympholightCore.Scripting.Model;

namespace SympholightCore
{
    public class SympholightCoreModule: Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The base Module's Load is called first, before any of this module's registrations
            // are added.
            base.Load(builder);
            
            // One ScriptModel instance serves both IScriptModel and IScripting, so script state
            // seen through either interface is the same.
            builder.RegisterType<ScriptModel>().As<IScriptModel, IScripting>().SingleInstance();
            
            builder.RegisterType<DateTimeProvider>()
                   .As<Torverex.Base.Utils.IDateTimeProvider>()
                   .SingleInstance();

            // Built by a factory at first resolve, from the layout model, the ISystemModel
            // singleton and the devices manager, and then reused.
            builder.Register(x =>
                             {
                                 return new LayoutImExPorter(x.Resolve<LayoutModel>(),
                                                             x.Resolve<ISystemModel>(),
                                                             x.Resolve<IDevicesManager>());
                             })
                     
                     .As<LayoutImExPorter>()
                     .SingleInstance();

            // Needs three named string parameters at resolve time. Because the result is a
            // singleton, the directories passed on the first resolution are fixed for the process,
            // and parameters given on later resolves have no effect. The one object serves both
            // IPathHelper interfaces.
            builder.Register((c, p) =>
                              {
                                  return new PathHelper(
                                      p.Named<string>("commonRootDirectory"),
                                      p.Named<string>("settingsRootDirectory"),
                                      p.Named<string>("dataRootDirectory"));
                              }).As<IPathHelper>().As<Torverex.Base.Utils.IPathHelper>().SingleInstance();

            // A second launch hands its command line to the running instance through this.
            builder.RegisterType<SingleInstanceControl>()
                   .As<Torverex.Base.SingleInstance.ISingleInstanceControl>()
                   .AsSelf()
                   .SingleInstance();

            // The core's pool of distributed repositories; its show-saved repositories are an
            // editable model of the show.
            builder.RegisterType<Torverex.DistributedData.NetFramework.DataHubClient>()
                   .As<Torverex.DistributedData.InstanceRepositoryPool>()
                   .AsSelf()
                   .SingleInstance();

            // Registered only as itself, so consumers must ask for the concrete ServiceRunner
            // type.
            builder.RegisterType<Torverex.DistributedData.NetFramework.ServiceRunner>()
                   .AsSelf()
                   .SingleInstance();

            // One configuration object backs both the internal and the public configuration
            // interface.
            builder.RegisterType<SympholightConfiguration>()
                      .As<ISympholightConfigurationInternal, Torverex.Contracts.ISympholightConfiguration>()
                      .SingleInstance();

            builder.RegisterType<SympholightConfigurationBuilder>()
                      .As<ISympholightConfigurationBuilder>()
                      .SingleInstance();

            // OnActivating runs Configure before the instance is handed to the first consumer, so
            // no consumer can see unconfigured logging.
            builder.Register(x =>
                             {
                                 return new LogConfiguration(
                                     x.Resolve<IPlatformInformation>(),
                                     x.Resolve<ISympholightConfigurationInternal>(),
                                     x.Resolve<ILogAccessProvider>(),
                                     x.Resolve<ILogAccessProviderInternal>());
                             })
                   .As<ILogConfiguration>()
                   .SingleInstance()
                   .OnActivating(e => e.Instance.Configure());
            
            // The platform is chosen once, at first resolve. Windows NT gets WindowsPlatform. Unix
            // gets SymplCoreSPlatform only when the hardware base equals SymplCoreS exactly; for
            // example, Unix with SymplCoreM falls to UnknownPlatform. Every other OS also gets
            // UnknownPlatform.
            builder.Register<IPlatformFeatures>(c =>
                             {
                                 switch (Environment.OSVersion.Platform)
                                 {
                                     case PlatformID.Win32NT:
                                         return new WindowsPlatform(
                                             c.Resolve<IApplicationUpdate>(),
                                             c.Resolve<ISynchronizationTarget>(),
                                             c.Resolve<IPathHelper>());
                                     case PlatformID.Unix:
                                         var hardwareBase = c.Resolve<IPlatformInformation>().HardwareBase;
                                         if (hardwareBase == SympholightHardwareBase.SymplCoreS)
                                         {
                                             return new SymplCoreSPlatform();
                                         }
                                         return new UnknownPlatform();
                                     default:
                                         return new UnknownPlatform();
                                 }
                             })
                     .As<IPlatformFeatures>()
                     .SingleInstance();

            // Registered both as ISystemModel and as itself, so the concrete SystemModel that
            // ModelLifetimeManager resolves is the same object that other services get through
            // ISystemModel.
            builder.RegisterType<SystemModel>()
                   .As<ISystemModel>()
                   .AsSelf()
                   .SingleInstance();

            // ExternalModbusManager fetches the core's Modbus device store through IoC.
            builder.RegisterType<Torverex.Sympholight.Modbus.ModbusDeviceRepositorySympholight>()
                   .AsSelf()
                   .As<Torverex.DistributedData.DistributedRepository>()
                   .SingleInstance();

            // Gathers the design-time models and universe and sequence repositories. The runtime
            // workflow model is created only when the hardware base lacks the Server flag; a base
            // that includes Server passes false.
            builder.Register((c, p) => 
                             {
                                 return new ModelLifetimeManager(
                                     c.Resolve<SystemModel>(),
                                     c.Resolve<RdmDesignTimeModel>(),
                                     c.Resolve<IScriptModel>(),
                                     c.Resolve<LayoutModel>(),
                                     c.Resolve<ArtNetUniverseRepositorySympholight>(),
                                     c.Resolve<StreamingAcnUniverseRepositorySympholight>(),
                                     c.Resolve<SequenceRepositorySympholight>(),
                                     createRuntimeWorkflowModel: !(c.Resolve<IPlatformInformation>().HardwareBase.HasFlag(SympholightHardwareBase.Server)));
                             }).SingleInstance();

            // CoreLifetimeManager is assigned in OnActivated, after construction, rather than
            // passed to the constructor. Until that handler runs, the property is not set.
            builder.Register((c, p)=> 
                           {
                               return new ApplicationUpdate(c.Resolve<ISympholightFrontend>());
                           })
                           .As<IApplicationUpdate>()
                           .SingleInstance()
                           .OnActivated(x => x.Instance.CoreLifetimeManager = x.Context.Resolve<CoreLifetimeManager>());

            // The hardware base is copied as a value, and the engine is read from
            // CoreLifetimeManager, both at first resolve; later changes to either source are not
            // seen by this singleton.
            builder.Register(x =>
                             {
                                 return new SystemInformation(
                                     x.Resolve<IPlatformFeatures>(),
                                     x.Resolve<ISympholightConfigurationInternal>(),
                                     x.Resolve<IPlatformInformation>().HardwareBase,
                                     x.Resolve<IENetSympholightDataProvider>(),
                                     x.Resolve<CoreLifetimeManager>().Engine,
                                     x.Resolve<IPathHelper>());
                             })
                   .As<ISystemInformation>()
                   .SingleInstance();

            // Both temperature readers register as ITemperatureReader. Resolving
            // IEnumerable<ITemperatureReader> yields both, while a single ITemperatureReader
            // resolves to the later registration, LinuxTemperatureSensorReader.
            builder.RegisterType<LinuxSysfsTemperatureReader>()
                   .As<ITemperatureReader>()
                   .AsSelf()
                   .SingleInstance();

            builder.RegisterType<LinuxTemperatureSensorReader>()
                   .As<ITemperatureReader>()
                   .AsSelf()
                   .SingleInstance();

            // After activation the provider receives both readers, the sysfs reader first and the
            // sensor reader second.
            builder.RegisterType<ControllerTemperatureProvider>()
                   .As<IControllerTemperatureProvider>()
                   .SingleInstance()
                   .OnActivated(x =>
                                {
                                    x.Instance.RegisterTemperatureReader(x.Context.Resolve<LinuxSysfsTemperatureReader>());
                                    x.Instance.RegisterTemperatureReader(x.Context.Resolve<LinuxTemperatureSensorReader>());
                                });

            // DesignTimeContent is taken from the same ModelLifetimeManager singleton that is
            // passed first. Once the manager is built, OnActivated stores it on
            // CoreLifetimeManager, so the first resolve of IShowFileManager also fills that
            // property.
            builder.Register((c, p) =>
                             {
                                 return new ShowFileManager(
                                     c.Resolve<ModelLifetimeManager>(),
                                     c.Resolve<IPathHelper>(),
                                     c.Resolve<ModelLifetimeManager>().DesignTimeContent,
                                     c.Resolve<PackageManager>(),
                                     c.Resolve<MediaManager>(),
                                     c.Resolve<Torverex.Base.Utils.IDateTimeProvider>(),
                                     c.Resolve<IPlatformFeatures>(),
                                     c.Resolve<WorkflowScheduler>(),
                                     c.Resolve<RuntimeWorkflowModel>(),
                                     c.Resolve<IFixtureDeviceTypeRegistration>());
                             })
                   .As<IShowFileManager>()
                   .SingleInstance()
                   .OnActivated(x => x.Context.Resolve<CoreLifetimeManager>().ShowFileManager = x.Instance);

            // The web server and the web UI check logins against the core settings.
            builder.RegisterType<UserAuthorization>()
                   .As<IUserAuthorization>()
                   .SingleInstance();

            builder.RegisterType<TimezoneUpdateCheck>()
                   .As<ITimezoneUpdateCheck>()
                   .SingleInstance();

            builder.RegisterType<ExternalDaliManager>()
                   .AsSelf()
                   .As<IExternalDaliManager>()
                   .SingleInstance();
            
            builder.RegisterType<DaliAccessProvider>()                
                   .AsSelf()
                   .As<IDaliAccessProvider>()
                   .SingleInstance();

            builder.RegisterType<WorkflowScheduler>()
                   .AsSelf()
                   .SingleInstance();

            builder.RegisterType<PersistentWorkflowTemplateImporter>()
                   .As<IPersistentWorkflowTemplateImporter>()
                   .SingleInstance();

            // As with SystemModel, the concrete type and IRuntimeWorkflowModelInternal share one
            // instance. ShowFileManager resolves the concrete type and
            // WorkflowRuntimeModelProvider uses the interface, so both see the same model.
            builder.RegisterType<RuntimeWorkflowModel>()
                   .As<IRuntimeWorkflowModelInternal>()        
                   .AsSelf()
                   .SingleInstance();

            builder.RegisterType<WorkflowRuntimeModelProvider>()
                   .As<IWorkflowRuntimeModelProvider>()        
                   .SingleInstance();


            builder.RegisterType<RepositoryContainer>()
                   .As<IRepositoryContainer>()
                   .SingleInstance();
            
            builder.RegisterType<DistributedLightingSystem>()
                   .As<IDistributedLightingSystem>()
                   .AsSelf()                
                   .SingleInstance();

            builder.RegisterType<RdmCommandTemplateLibraryManager>()
                   .As<IRdmCommandTemplateLibraryManager>()        
                   .SingleInstance();

            builder.RegisterType<RdmCommandTemplateLibraryReader>()
                   .As<IRdmCommandTemplateLibraryReader>()
                   .SingleInstance();

            // The scripting-assembly provider is picked when Load runs, not when it is resolved:
            // the Unix variant on Unix and the default variant everywhere else.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                builder.RegisterType<AdditionalScriptingAssembliesCollectionProviderUnix>()
                   .As<IAdditionalScriptingAssembliesCollectionProvider>()
                   .SingleInstance();
            }
            else
            {
                builder.RegisterType<AdditionalScriptingAssembliesCollectionProvider>()
                   .As<IAdditionalScriptingAssembliesCollectionProvider>()
                   .SingleInstance();
            }

            // One settings container is exposed both as ISettingsContainer and as IEditableModel.
            builder.RegisterType<ShowSettingsContainer>()
                   .As<ISettingsContainer, IEditableModel>()
                   .SingleInstance();

            // On activation the dispatcher receives every registered IDmxProcessor. If no
            // processor is registered, the container passes an empty sequence.
            builder.RegisterType<DmxDispatcher>()
                   .SingleInstance()
                   .AsSelf()
                   .OnActivated(args => args.Instance.RegisterDmxProcessors(args.Context.Resolve<IEnumerable<Torverex.Devices.Contracts.Internal.eDMX.IDmxProcessor>>()));

            // Each of the four repositories is also registered as IStoredRepository, so
            // IEnumerable<IStoredRepository> collects all four. Each can also be resolved by its
            // generic Repository base type or by its own type.
            builder.RegisterType<ControllerRepository>()
                   .As<Repository<Torverex.Devices.Repository.Controller>>()
                   .As<IStoredRepository>()
                   .AsSelf()
                   .SingleInstance();

            builder.RegisterType<FixtureRepository>()
                   .As<Repository<Fixture>>()
                   .As<IStoredRepository>()
                   .AsSelf()
                   .SingleInstance();

            builder.RegisterType<LayoutRepository>()
                .As<Repository<Torverex.Devices.Repository.Layout>>()
                .As<IStoredRepository>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<EffectRepository>()
                   .As<Repository<BlendedEffect>>()
                   .As<IStoredRepository>()
                   .AsSelf()
                   .SingleInstance();

            // With no SingleInstance here, the container builds a new SystemModelObservers on
            // every resolve, and with it whatever its constructor dependency's own registration
            // provides.
            builder.RegisterType<SystemModelObservers>();
        }
    }
}
