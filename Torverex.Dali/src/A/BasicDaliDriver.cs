/*
 * Declares the internal contracts of the DALI driver. These are a byte-sized device status, two
 * interfaces with the same Execute(NBP) signature, a device exposing its short address, protocol,
 * identifier and property container, bank-cell addressing, a listener told of property changes and
 * of devices found or removed, and a light-control interface.
 */
using System;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
    internal enum DeviceStatus : byte
    {
        Off = 0,
        On = 1,
        /// <summary>
        /// Off, On, Failure and Missing take the consecutive values 0 to 3, while Unknown takes
        /// 255, the top of the byte range.
        /// </summary>
        Failure = 2,
        Missing = 3,
        Unknown = 255
    }

    internal interface IEngineCommand
    {
        void Execute(NBP parameters);
    }

    /// <summary>
    /// Dali device holding properties
    /// </summary>
    internal interface IDaliDevice
    {
        /// <summary>
        /// Short device Address of DALI device
        /// </summary>
        byte ShortAddress { get; }

        EH Properties { get; }

        DaliProtocolType ProtocolType { get; }

        /// <summary>
        /// DeviceId is the only member here with a setter, so it can change after the device object
        /// exists.
        /// </summary>
        Guid DeviceId { get; set; }

        void OnPropertyChanged(DaliDevicePropertyEventArgs args);

        void WriteProperty(DH property);

        void ReadProperty(DH property);
    }

    internal interface IEngineCallback
    {
        void Execute(NBP parameters);
    }

    internal interface IBankCell
    {
        /// <summary>
        /// Dali bank index
        /// </summary>
        byte BankIndex { get; set; }

        /// <summary>
        /// Dali bank cell index
        /// </summary>
        byte CellIndex { get; set; }

        /// <summary>
        /// count of cells in dali memory
        /// </summary>
        byte CellCount { get; set; }
    }

    internal interface IDeviceListener
    {
        void OnPropertyChanged(DaliDevicePropertyEventArgs args);

        void OnDeviceFound(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState state, bool isPresent, bool isChanged, Guid deviceId, DaliDeviceType deviceType);

        void OnDeviceRemoved(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType, bool isPresent);
    }

    internal interface ILightControl
    {
        void Execute(BG target, PCP parameters);
    }
}
