/*
 * Wraps a DaliLineSimulatorEngine as one simulated DALI line. The constructor registers an
 * observer, starts the engine thread and connects on the given line number. The Add* methods put
 * simulated ballasts and OSM inputs into the engine's device collection. The Set*Properties
 * methods look up an existing ballast by standard short address and rewrite its device-type
 * properties. SendDaliFrameToSimulator passes frames into the engine. Dispose disconnects, stops
 * the thread and disposes the engine, reversing the constructor's steps.
 */
namespace Torverex.Dali.Simulator
{
    using System;
    using Torverex.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

    public class DaliLineSimulator : IDisposable
    {
        private bool _isDisposed;

        public DaliLineSimulator(IDaliLineEngineObserver lineEngineObserver, DaliManager daliManager, byte lineNo, Guid lineId)
        {
            IsInitialized = false;
            // LineNo is set in the initializer before connecting, and the observer is registered
            // before the thread starts and the connection is made.
            SimulatorEngine = new DaliLineSimulatorEngine(daliManager, lineId, true)
            {
                LineNo = lineNo
            };
            SimulatorEngine.RegisterObserver(lineEngineObserver);
            SimulatorEngine.StartEngineThread();
            SimulatorEngine.Connect(lineNo);
        }

        public event EventHandler<IDaliCommandFrame> DaliCommandFrameResponded;

        public void Dispose()
        {
            // Repeated Dispose calls do nothing.
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            SimulatorEngine.Disconnect();
            SimulatorEngine.StopEngineThread();
            SimulatorEngine.Dispose();
        }

        public bool IsInitialized { get; }

        private DaliLineSimulatorEngine SimulatorEngine { get; }

        public void AddBallast(byte shortAddress, uint randomAddress)
        {
            // Adds a standard ballast in Online state. No check is made here for a short address
            // that is already in use.
            var ballast = new DaliSimulatorBallastDevice(shortAddress, randomAddress, SimulatorEngine.Id, DaliDeviceState.Online, false, true, DaliDeviceType.StdBallast);
            SimulatorEngine.Devices.AddDevice(ballast);
        }

        public void SetBallastDt6Properties(byte shortAddress, DaliBallastDimmingCurveType curveType)
        {
            // The direct cast throws InvalidCastException if the device at that address is not a
            // DaliSimulatorBallastDevice. A missing device makes the method return silently.
            var device = (DaliSimulatorBallastDevice)SimulatorEngine.Devices.GetDeviceByShortAddress(DaliProtocolType.DaliStandard, shortAddress);
            if (device == null)
            {
                return;
            }

            device.SetDeviceTypes(DaliRealBallastDeviceType.Dt6LedModules);
            // Logarithmic maps to Log, and every other curve type maps to Linear. Unlike the DT8
            // setter, Get is not null-checked here.
            device.Properties.Get(DaliDevicePropertyIds.PropIdDt6DimmingCurve).SetValueAndSource(curveType == DaliBallastDimmingCurveType.Logarithmic ? (byte)DaliDimmingCurveType.Log : (byte)DaliDimmingCurveType.Linear, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromDevice, false, Guid.Empty);
        }

        public void SetBallastDt8Properties(byte shortAddress, byte colorType)
        {
            var device = (DaliSimulatorBallastDevice)SimulatorEngine.Devices.GetDeviceByShortAddress(DaliProtocolType.DaliStandard, shortAddress);
            if (device == null)
            {
                return;
            }

            device.SetDeviceTypes(DaliRealBallastDeviceType.Dt8ColorControl);

            // Ct sets colour-temperature support with features 0x02. Rgb sets RGB support with
            // features 0x0c. Any other colorType sets neither. In every case InitColorType below
            // receives the raw colorType. The null-conditionals skip properties that the device
            // lacks.
            if (colorType == (byte)DaliSimulatorBallastDevice.CteColorType.Ct)
            {
                device.Properties.Get(DaliDevicePropertyIds.PropIdDt8SupportColorTemperature)
                    ?.SetValueAndSource(1, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromDevice, true, Guid.Empty);
                device.Properties.Get(DaliDevicePropertyIds.PropIdDt8ColorTypeFeatures)
                    ?.SetValueAndSource(0x02, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromDevice, true, Guid.Empty);
            }
            else if (colorType == (byte)DaliSimulatorBallastDevice.CteColorType.Rgb)
            {
                device.Properties.Get(DaliDevicePropertyIds.PropIdDt8SupportColorRgb)
                    ?.SetValueAndSource(1, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromDevice, true, Guid.Empty);
                device.Properties.Get(DaliDevicePropertyIds.PropIdDt8ColorTypeFeatures)
                    ?.SetValueAndSource(0x0c, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromDevice, true, Guid.Empty);
            }

            device.Properties.Get(DaliDevicePropertyIds.PropIdDt8InitColorType)?.SetValueAndSource(colorType, DaliInstanceProperty.DaliInstancePropertyValueSource.SourcedFromDevice, true, Guid.Empty);
        }

        public void AddMotionDetectorInput(byte shortAddress, uint randomAddress)
        {
            // The nested initializers assign Value on the existing PropObjVersionNo and
            // SensorValue objects rather than replacing them. The light-sensor and button inputs
            // below differ only in device type and sensor tag.
            var device = new DaliSimulatorInputDevice(shortAddress, randomAddress, SimulatorEngine.Id, DaliDeviceState.Online, false, true, DaliDeviceType.OsmMotionDetectorInput)
            {
                PropObjVersionNo =
                {
                    Value = 3
                },
                SensorValue =
                {
                    Value = (byte)DaliSimulatorInputDevice.SimulatorSensorValue.MotionDetector
                }
            };
            SimulatorEngine.Devices.AddDevice(device);
        }

        public void AddLightSensorInput(byte shortAddress, uint randomAddress)
        {
            var device = new DaliSimulatorInputDevice(shortAddress, randomAddress, SimulatorEngine.Id, DaliDeviceState.Online, false, true, DaliDeviceType.OsmLightSensorInput)
            {
                PropObjVersionNo =
                {
                    Value = 3
                },
                SensorValue =
                {
                    Value = (byte)DaliSimulatorInputDevice.SimulatorSensorValue.LightSensor
                }
            };
            SimulatorEngine.Devices.AddDevice(device);
        }

        public void AddButtonSwitchInput(byte shortAddress, uint randomAddress)
        {
            var device = new DaliSimulatorInputDevice(shortAddress, randomAddress, SimulatorEngine.Id, DaliDeviceState.Online, false, true, DaliDeviceType.OsmButtonSwitchInput)
            {
                PropObjVersionNo =
                {
                    Value = 3
                },
                SensorValue =
                {
                    Value = (byte)DaliSimulatorInputDevice.SimulatorSensorValue.ButtonSwitch
                }
            };
            SimulatorEngine.Devices.AddDevice(device);
        }

        public void SendDaliFrameToSimulator(IDaliCommandFrame commandFrame)
        {
            // Null frames are dropped without reaching the engine.
            if (commandFrame == null)
            {
                return;
            }

            SimulatorEngine.DaliFrameToSimulatorResponded(commandFrame);
        }

        protected virtual void OnDaliCommandFrameResponded(IDaliCommandFrame e)
        {
            DaliCommandFrameResponded?.Invoke(this, e);
        }
    }
}
