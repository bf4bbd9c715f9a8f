/*
 * Abstract base for standard input live devices that adds the InputChanged event to
 * DaliLiveDevice. The nameProperty argument is not forwarded to the base constructor; subclasses
 * receive it and pass it to the configuration they create.
 */
using System;
using Torverex.Contracts.Internal.Commands;
using Torverex.Contracts.Internal.CommandScheduling;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.LogAndError;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace Torverex.Devices.Interfaces.Dali.Topology.LiveDevices
{
    internal abstract class DaliStdInputLiveDevice : DaliLiveDevice, ILiveDaliInput
    {
        #region Constructors
        /// <summary>
        /// Leaves DeviceConfiguration unset; each subclass assigns it after this constructor
        /// returns.
        /// </summary>
        internal DaliStdInputLiveDevice(IDevicesManager deviceManager, ILiveDaliDevice parentLiveDevice, DaliDeviceAddress realDeviceAddress, IDaliLineEngine lineEngine, ISystemDeviceType deviceType,
                                  StringPropertyDescriptor nameProperty, bool isCollision)
            : base(deviceManager, parentLiveDevice, realDeviceAddress, lineEngine, deviceType, isCollision) { }
        #endregion

        #region Events

        public event EventHandler InputChanged;
        #endregion
    }
}
