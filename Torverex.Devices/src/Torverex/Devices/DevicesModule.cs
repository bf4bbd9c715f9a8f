/*
 * Registers the device subsystem's services with Autofac, each registration as a singleton, so
 * every consumer shares one instance per registration. Device handlers are collected as
 * IEnumerable<IDeviceHandler> and handed to DevicesManager when it is first activated.
 * Bus-specific functional interface factories are wired into their repositories the same way.
 * ENetManager gets its interface filter from configuration after construction, and is enabled only
 * once ENetManagerObserver has been activated. The RDM runtime model is registered without an
 * accessor, and SympholightRdmManager sets itself into it on activation.
 */
using A;
using System.Collections.Generic;
using Autofac;
using Torverex.Base.Utils;
using Torverex.Contracts.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Providers;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Configuration;
using Torverex.Devices.Interfaces.AnalogIo;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces.EBus;
using Torverex.Devices.Interfaces.Modbus;
using Torverex.Devices.Interfaces.Relay;
using Torverex.Devices.Interfaces.Serial;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.DataCollection;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.DeviceManagement.Handlers;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Modbus.Management;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.RemoteControl;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Repository;

namespace Torverex.Devices
{
    public class DevicesModule : Module
    {
        public DevicesModule()
        {
        }

        /// <summary>
        /// Autofac calls this when the module is registered on a ContainerBuilder. Each call here
        /// only adds registrations, and nothing is built until the container resolves a service.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<BusInterfaceTypeFactory>().As<IBusInterfaceTypeFactory>().SingleInstance();
            builder.RegisterType<SystemDeviceTypeRegistration>().As<ISystemDeviceTypeRegistration>().SingleInstance();
            // Registered as its own type only, so consumers must ask for RepositoryUniverseMapping
            // itself rather than an interface.
            builder.RegisterType<RepositoryUniverseMapping>().SingleInstance();
            builder.RegisterType<ControllerFactory>().As<IStoredObjectFactory<Controller>>().SingleInstance();
            builder.RegisterType<FixtureFactory>().As<IStoredObjectFactory<Fixture>>().SingleInstance();

            builder.RegisterType<Arrangement.LayoutModel>().SingleInstance();
            builder.RegisterType<LayoutFactory>().As<IStoredObjectFactory<Layout>>().SingleInstance();

            builder.RegisterType<ControllerInfos>().As<IControllerInfos>().SingleInstance();
            // The namespace-qualified name picks the Devices class from DeviceManagement.
            builder.RegisterType<DeviceManagement.Devices>().As<IDevices>().SingleInstance();

            // The handlers are exposed only as IDeviceHandler. Resolving a single IDeviceHandler
            // returns the last registration, while IEnumerable<IDeviceHandler> returns all of them
            // in registration order.
            builder.RegisterType<ENetLegacyInterfaceHandler>().As<IDeviceHandler>().SingleInstance();
            builder.RegisterType<TiUsbInterfaceHandler>().As<IDeviceHandler>().SingleInstance();
            builder.RegisterType<SymplInterfaceHandler>().As<IDeviceHandler>().SingleInstance();

            // Two VirtualInterfaceHandler singletons share one service type and differ only in the bus
            // interface type passed in. Because they are built by lambda, each is its own
            // registration and both appear in IEnumerable<IDeviceHandler>.
            builder.Register(c => new VirtualInterfaceHandler(
                c.Resolve<IDevicesManagerInternal>(), (BusInterfaceType)SerialRs232BusInterface.Type, c.Resolve<ISynchronizationTarget>())).SingleInstance().As<IDeviceHandler>();
            // This is the second VirtualInterfaceHandler instance, tied to the Modbus TCP bus
            // interface type.
            builder.Register(c => new VirtualInterfaceHandler(
                c.Resolve<IDevicesManagerInternal>(), (BusInterfaceType)ModbusBusTcpInterface.Type, c.Resolve<ISynchronizationTarget>())).SingleInstance().As<IDeviceHandler>();

            builder.RegisterType<SymplTraceControllerHandler>().As<IDeviceHandler>().SingleInstance();
            builder.RegisterType<RdmEndpointHandler>().As<IDeviceHandler>().SingleInstance();
            builder.RegisterType<DaliEndpointHandler>().As<IDeviceHandler>().SingleInstance();
            builder.RegisterType<EBusEndpointHandler>().As<IDeviceHandler>().SingleInstance();
            builder.RegisterType<SerialRs485EndpointHandler>().As<IDeviceHandler>().SingleInstance();
            // This handler is registered only under IDeviceHandler, like the others above, so it
            // reaches DevicesManager only through the enumerable.
            builder.RegisterType<Torverex.Devices.DeviceManagement.Handlers.SymplTraceSensorHandler>().As<IDeviceHandler>().SingleInstance();

            builder.Register(c => new DevicesManager(
                c.Resolve<ISystemModel>(),
                c.Resolve<ISynchronizationTarget>(),
                c.Resolve<ISympholightConfigurationInternal>()
                )).OnActivated(e =>
            {
                // The IDeviceHandler managers resolved here must not depend on DevicesManager themselves;
                // each handler already asks for IDevicesManagerInternal, so this relies on Autofac
                // allowing it while the shared instance is still being activated.
                foreach (IDeviceHandler pzd in e.Context.Resolve<IEnumerable<IDeviceHandler>>())
                {
                    // Handlers are passed in the order Autofac enumerates them, which follows the
                    // registration order above. Adding a new handler only needs an
                    // As<IDeviceHandler>() registration.
                    e.Instance.RegisterAdapter(pzd);
                }
            }).AsSelf().As<IDevicesManager>().As<IDevicesManagerInternal>().SingleInstance();

            // DataCollector is served only through IDataCollector.
            builder.RegisterType<DataCollector>().As<IDataCollector>().SingleInstance();

            // A lambda is used because one argument is a property of IPlatformInformation,
            // HardwareBase, rather than a resolved service. It is read once, when the singleton is
            // built.
            builder.Register(c =>
            {
                var cfg = c.Resolve<ISympholightConfigurationInternal>();

                // ENetManager depends on IDevicesManager, so the first resolve of ENetManager also
                // activates DevicesManager and attaches all its handlers.
                return new ENetManager(
                    cfg,
                    c.Resolve<IPlatformInformation>().HardwareBase,
                    c.Resolve<IDevicesManager>(),
                    c.Resolve<IShowFileManager>(),
                    c.Resolve<IRemoteInstanceManager>(),
                    c.Resolve<IEngineCoreInternal>(),
                    c.Resolve<IControllerTemperatureProvider>(),
                    c.Resolve<IDateTimeProvider>(),
                    c.Resolve<IPlatformFeatures>());
            }).OnActivated(e =>
            {
                // This configuration is resolved separately from the one used in the constructor
                // lambda, which is why DisabledEnetIpAddresses is read here after construction.
                ISympholightConfigurationInternal configuration = e.Context.Resolve<ISympholightConfigurationInternal>();

                // The filter is set only when the configuration lists at least one address. A null
                // or empty list leaves InterfaceFilter at whatever ENetManager sets itself.
                if (configuration.DisabledEnetIpAddresses != null && configuration.DisabledEnetIpAddresses.Count > 0)
                {
                    // ToArray copies the list, so later changes to the configuration list do not
                    // reach the filter. For example, two listed addresses produce a two-element
                    // array.
                    e.Instance.InterfaceFilter = configuration.DisabledEnetIpAddresses.ToArray();
                }
            }).As<IENetManager>().As<IENetSympholightDataProvider>().SingleInstance();

            // Because these two factories are registered through AsImplementedInterfaces, they
            // cannot be resolved by their concrete types.
            builder.RegisterType<ENetFunctionalInterfaceFactoryDmx>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<TiUsbFunctionalInterfaceFactoryDmx>().AsImplementedInterfaces().SingleInstance();

            // These factories are registered as their own types only. The repository activations
            // below resolve each one by concrete type, so a factory added here has no effect until
            // a repository registers it.
            builder.RegisterType<ENetFunctionalInterfaceFactoryAnalogIo>().SingleInstance();
            builder.RegisterType<ENetFunctionalInterfaceFactoryRelay>().SingleInstance();
            builder.RegisterType<TiUsbDigitalOutputInterfaceFactory>().SingleInstance();
            builder.RegisterType<ENetFunctionalInterfaceFactoryEBus>().SingleInstance();
            builder.RegisterType<ENetFunctionalInterfaceFactorySerial>().SingleInstance();
            builder.RegisterType<LocalSerialPortFunctionalInterfaceFactory>().SingleInstance();
            builder.RegisterType<ENetFunctionalInterfaceFactoryDigitalInput>().SingleInstance();
            builder.RegisterType<TiUsbDigitalInputInterfaceFactory>().SingleInstance();
            builder.RegisterType<ENetFunctionalInterfaceFactoryDali>().SingleInstance();
            builder.RegisterType<ModbusTcpFunctionalInterfaceFactory>().SingleInstance();
            builder.RegisterType<ModbusSerialFunctionalInterfaceFactory>().SingleInstance();
            builder.RegisterType<SymplTraceFunctionalInterfaceFactory>().SingleInstance();

            // A single repository instance serves both IDmxInterfaceRepository and
            // IFunctionalInterfaceRepository<IDmxInterface>.
            builder.RegisterType<DmxInterfaceRepository>().As<IDmxInterfaceRepository>().As<IFunctionalInterfaceRepository<IDmxInterface>>().OnActivated(c =>
            {
                // DMX takes every factory registered for ITorverexDmxRdmInterface, which the ENet
                // and TiUsb DMX factories provide through AsImplementedInterfaces. Adding another
                // such factory needs no change here.
                c.Instance.RegisterInterfaceFactories(c.Context.Resolve<IEnumerable<IFunctionalInterfaceFactory<ITorverexDmxRdmInterface>>>());
            }).SingleInstance();
            // Unlike DMX, the non-DMX repositories list their factories explicitly, one
            // RegisterInterfaceFactory call each.
            builder.RegisterType<AnalogIoInterfaceRepository>().As<IAnalogIoInterfaceRepository>().As<IFunctionalInterfaceRepository<IAnalogIoInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ENetFunctionalInterfaceFactoryAnalogIo>());
            }).SingleInstance();
            // Relay outputs come from two sources, ENet and the TiUsb digital output factory. They
            // are registered in that order.
            builder.RegisterType<RelayInterfaceRepository>().As<IRelayInterfaceRepository>().As<IFunctionalInterfaceRepository<IRelayInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ENetFunctionalInterfaceFactoryRelay>());
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<TiUsbDigitalOutputInterfaceFactory>());
            }).SingleInstance();
            builder.RegisterType<EBusInterfaceRepository>().As<IEBusInterfaceRepository>().As<IFunctionalInterfaceRepository<IEBusInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ENetFunctionalInterfaceFactoryEBus>());
            }).SingleInstance();
            // Serial interfaces combine ENet-provided ports with local serial ports.
            builder.RegisterType<SerialInterfaceRepository>().As<ISerialInterfaceRepository>().As<IFunctionalInterfaceRepository<ISerialInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ENetFunctionalInterfaceFactorySerial>());
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<LocalSerialPortFunctionalInterfaceFactory>());
            }).SingleInstance();
            // Digital inputs, like relays, take both an ENet factory and a TiUsb factory.
            builder.RegisterType<DigitalInputInterfaceRepository>().As<IDigitalInputInterfaceRepository>().As<IFunctionalInterfaceRepository<IDigitalInputInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ENetFunctionalInterfaceFactoryDigitalInput>());
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<TiUsbDigitalInputInterfaceFactory>());
            }).SingleInstance();
            builder.RegisterType<DaliInterfaceRepository>().As<IDaliInterfaceRepository>().As<IFunctionalInterfaceRepository<IDaliInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ENetFunctionalInterfaceFactoryDali>());
            }).SingleInstance();
            // Modbus TCP and Modbus serial have separate repositories and interface types, each
            // with one factory.
            builder.RegisterType<ModbusTcpInterfaceRepository>().As<IModbusTcpInterfaceRepository>().As<IFunctionalInterfaceRepository<IModbusTcpInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ModbusTcpFunctionalInterfaceFactory>());
            }).SingleInstance();
            builder.RegisterType<ModbusSerialInterfaceRepository>().As<IModbusSerialInterfaceRepository>().As<IFunctionalInterfaceRepository<IModbusSerialInterface>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<ModbusSerialFunctionalInterfaceFactory>());
            }).SingleInstance();
            // Here the repository's interface type is ISymplTraceController rather than an
            // I...Interface type.
            builder.RegisterType<SymplTraceInterfaceRepository>().As<ISymplTraceInterfaceRepository>().As<IFunctionalInterfaceRepository<ISymplTraceController>>().OnActivated(c =>
            {
                c.Instance.RegisterInterfaceFactory(c.Context.Resolve<SymplTraceFunctionalInterfaceFactory>());
            }).SingleInstance();

            // The observer is activated before IENetManager.Enable is called, so it is in place
            // before the manager is enabled. Within this module, Enable is called only here, when
            // IENetManagerObserver is first resolved.
            builder.RegisterType<ENetManagerObserver>().As<IENetManagerObserver>().OnActivated(e =>
            {
                e.Instance.Activate();

                e.Context.Resolve<IENetManager>().Enable();
            }).SingleInstance();

            // LiveDevicesShowTopologyObserver is served only through
            // ILiveDevicesShowTopologyObserver.
            builder.RegisterType<LiveDevicesShowTopologyObserver>().As<ILiveDevicesShowTopologyObserver>().SingleInstance();

            // The model is built without its manager; RdmModelManager links itself in when it is
            // constructed with the model, which breaks the circular chain between the two.
            builder.Register(c => new RdmRunTimeModel(null)).As<IRdmRunTimeModel>().As<IRdmRuntimeModelAccessor>().SingleInstance();

            // RdmModelManager and RdmDesignTimeModel are registered as their own types only.
            // SympholightRdmManager resolves RdmModelManager by concrete type.
            builder.RegisterType<RdmModelManager>().AsSelf().SingleInstance();
            builder.RegisterType<RdmDesignTimeModel>().AsSelf().SingleInstance();

            // The cast to RdmRunTimeModel holds only while IRdmRunTimeModel is served by the
            // lambda above. Until SympholightRdmManager is first resolved, the runtime model's
            // RdmAccessor stays unset.
            builder.Register(c => new SympholightRdmManager(
                c.Resolve<RdmModelManager>(), c.Resolve<DevicesManager>())).AsSelf().As<IRdmAccessor>().SingleInstance()
                .OnActivated(e => ((RdmRunTimeModel)e.Context.Resolve<IRdmRunTimeModel>()).RdmAccessor = e.Instance);

            // One Rdm instance serves both IRdm and IRdmCommandBuilder.
            builder.RegisterType<Torverex.Devices.Rdm.AbstractionLayer.Rdm>().As<IRdm>().As<IRdmCommandBuilder>().SingleInstance();

            // Both layout content provider interfaces resolve to the same singleton.
            builder.RegisterType<Arrangement.LayoutContentProvider>().As<ILayoutContentProvider>().As<ILayoutContentProviderInternal>().SingleInstance();

            // ENetManager's constructor resolves IRemoteInstanceManager from this registration.
            builder.RegisterType<RemoteInstanceManager>().As<IRemoteInstanceManager>().SingleInstance();

            // FunctionalInterfaceProvider, DmxInterfaceMap and TiUsbManager are available only by
            // their concrete types.
            builder.RegisterType<FunctionalInterfaceProvider>().SingleInstance();
            builder.RegisterType<DmxInterfaceMap>().SingleInstance();
            builder.RegisterType<TiUsbManager>().SingleInstance();
            builder.RegisterType<SystemDeviceTypeFactory>().As<ISystemDeviceTypeFactory>().SingleInstance();
        }
    }
}
