/*
 * Fills the system model with every built-in device and bus type in one pass. Controller device
 * types go in first, then endpoint device types. Fixture device type registration is handed to the
 * injected registration object, and bus types come last. The model and fixture registration are
 * required at construction, while the debugger is fetched from the container when the object is
 * created.
 */
using System;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Devices.Interfaces.SymplTrace.Topology;

namespace Torverex.Devices.Configuration.Types
{
    public class SystemDeviceTypeRegistration : ISystemDeviceTypeRegistration
    {
        private readonly ISystemModel _model;
        private readonly IFixtureDeviceTypeRegistration _fixtureDeviceTypeRegistration;
        /// <summary>
        /// Resolved from the container when the field initializer runs, before the constructor
        /// body, so it exists even if a constructor argument check then throws.
        /// </summary>
        private readonly Base.IDebugger _debug = Base.IoC.Get<Base.IDebugger>();

        public SystemDeviceTypeRegistration(ISystemModel systemModel, IFixtureDeviceTypeRegistration fixtureDeviceTypeRegistration)
        {
            // Both dependencies are required; a null for either throws ArgumentNullException
            // before anything is stored.
            if (systemModel == null)
            {
                throw new ArgumentNullException(A.LFD.K(22158));
            }
            if (fixtureDeviceTypeRegistration == null)
            {
                throw new ArgumentNullException(A.LFD.K(86583));
            }

            _model = systemModel;
            _fixtureDeviceTypeRegistration = fixtureDeviceTypeRegistration;
        }

        /// <summary>
        /// Each call registers the same fixed set again. Nothing here guards against a second call.
        /// </summary>
        public void RegisterSystemModelTypes()
        {
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplPixel);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplDmx);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplEpix);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplInput);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplRelay);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplEBus);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplSerial);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplDali);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplProDmx);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplProEpix);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplEssential);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplEssential2);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplBridge);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplPureSalesSample);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplPure);
            _model.RegisterControllerDeviceType(SymplNodeTypes.SymplFastDmx);

            _model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerClassic);
            _model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerS2);
            _model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerXt);
            _model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerXt2);
            _model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerPro);
            _model.RegisterControllerDeviceType(LegacyENetControllerTypes.ButlerProepix);

            // The license level is read on each call, so this one controller type is added only
            // when it equals LicenseLevel.OEM at that moment.
            if (_debug.LicenseLevel == Base.Protection.LicenseLevel.OEM)
            {
                _model.RegisterControllerDeviceType(LegacyENetControllerTypes.Eth2Dali);
            }

            _model.RegisterControllerDeviceType(TiUsbInterfaceTypes.Lce2);
            _model.RegisterControllerDeviceType(TiUsbInterfaceTypes.Lce3);

            _model.RegisterControllerDeviceType(SymplNodeTypes.DotXlq);
            _model.RegisterControllerDeviceType(SymplNodeTypes.AlDot_SP);
            _model.RegisterControllerDeviceType(SymplNodeTypes.PixelDistributorPro8);

            _model.RegisterControllerDeviceType(LocalSerialPortType.LocalSerialPort);

            // The master devices of this sensor family register as controllers.
            foreach (ISystemDeviceType type in SymplTraceDeviceTypes.SymplTraceMasterDevices)
                _model.RegisterControllerDeviceType(type);

            // The sensor devices of the same family register as endpoints instead.
            foreach (ISystemDeviceType type in SymplTraceDeviceTypes.SymplTraceSensorDevices)
                _model.RegisterEndpointDeviceType(type);

            _model.RegisterEndpointDeviceType(EBusEndpointTypes.TorverexGlasstouchT6);
            _model.RegisterEndpointDeviceType(EBusEndpointTypes.TorverexGlasstouchT6R);
            _model.RegisterEndpointDeviceType(EBusEndpointTypes.TorverexGlasstouchT12);

            _model.RegisterEndpointDeviceType(SerialRs485EndpointTypes.SerialModbusDevice);

            // Fixture types are delegated with the argument false, after all controller and
            // endpoint types and before any bus type.
            _fixtureDeviceTypeRegistration.RegisterFixtureDeviceTypes(false);

            _model.RegisterBusType(DmxBus.Type);
            // Only the DALI line bus is registered with an extra character argument; the other
            // buses use the single-argument call.
            _model.RegisterBusType(DaliLineBus.Type, '#');
            _model.RegisterBusType(EBusBus.Type);
            _model.RegisterBusType(SerialRs485Bus.Type);
            _model.RegisterBusType(SymplTraceSensorBus.Type);
        }
    }
}
