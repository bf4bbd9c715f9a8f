/*
 * Maps a discovered DALI address to a live device object. Create switches on the address's
 * protocol type, and for input addresses also on the system device type. It then passes all seven
 * arguments unchanged to the chosen class's constructor. The factory keeps no fields, so calls
 * need no particular order and one instance can be shared.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology.LiveDevices;
using Torverex.Devices.Internal.Dali.Input.Topology;

namespace Torverex.Devices.Interfaces.Dali
{
    /// <summary>
    /// Picks the live device class from the protocol type of the address, and for input devices
    /// also from the device type.
    /// </summary>
    public class LiveDaliDeviceFactory : ILiveDaliDeviceFactory
    {
        /// <summary>
        /// Nothing is stored here; everything a device needs arrives through Create.
        /// </summary>
        public LiveDaliDeviceFactory()
        {
        }

        /// <summary>
        /// Every branch hands the same seven arguments, including the parent device and
        /// isCollision, straight to a constructor. This method checks none of them; it only chooses
        /// the class.
        /// </summary>
        public ILiveDaliDevice Create(IDevicesManager owner, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine,
                                      ISystemDeviceType deviceType, StringPropertyDescriptor nameProperty, bool isCollision)
        {
            switch (realDeviceAddress.ProtocolType)
            {
                // Standard addresses yield a ballast whatever deviceType is, so deviceType only
                // affects which class is chosen for the input protocol.
                case DaliProtocolType.DaliStandard:
                    return new LiveDaliBallast(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                case DaliProtocolType.SyrovioInput:
                    // Eht addresses are modelled with the OSM input class.
                    return new DaliOsmInputLiveDevice(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                // Input types are compared by reference against the known standard input types.
                // Any unknown type falls back to the generic input model.
                case DaliProtocolType.DaliInput:
                {
                    // The checks return at the first match. For example, a deviceType equal to
                    // DaliStdInputPushButton fails the five earlier comparisons and returns
                    // DaliLiveInputPushButton.
                    if (DaliStdInputTypes.DaliStdInputDevice == deviceType)
                    {
                        return new DaliStdInputDeviceLiveDevice(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                    }

                    // This explicit generic match builds the same class as the fallback at the end
                    // of the case.
                    if (DaliStdInputTypes.DaliStdInputGeneric == deviceType)
                    {
                        return new DaliLiveInputGeneric(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                    }

                    if (DaliStdInputTypes.DaliStdInputAbsolute == deviceType)
                    {
                        return new DaliStdInputAbsoluteLiveDevice(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                    }

                    if (DaliStdInputTypes.DaliStdInputLightSensor == deviceType)
                    {
                        return new DaliLiveInputLightSensor(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                    }

                    if (DaliStdInputTypes.DaliStdInputOccupancySensor == deviceType)
                    {
                        return new DaliLiveInputOccupancySensor(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                    }

                    if (DaliStdInputTypes.DaliStdInputPushButton == deviceType)
                    {
                        return new DaliLiveInputPushButton(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                    }

                    // Because of this fallback, the input protocol never returns null from this
                    // method.
                    return new DaliLiveInputGeneric(owner, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, nameProperty, isCollision);
                }
                // Breaking out leads to the null return below rather than an exception.
                default: break;
            }

            // Protocol types other than Std, Eht and Input produce null, so callers must be ready
            // for it.
            return null;
        }
    }
}
