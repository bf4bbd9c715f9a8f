/*
 * Describes the live model of a device found on a DALI line, keyed by a DaliDeviceAddress. It
 * carries state flags such as collision, waiting for update, link to a system device and
 * editability. Each of these flags has a change event, and the read-only ones have explicit setter
 * methods.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali
{
    public interface ILiveDaliDevice : ILiveDevice<DaliDeviceAddress>
    {
        /// <summary>
        /// This is the device's address on the line, kept alongside the key address from
        /// ILiveDevice. The factory receives it as realDeviceAddress.
        /// </summary>
        DaliDeviceAddress RealDeviceAddress { get; }

        ISystemDeviceType Type { get; }

        ILiveDaliDevice ParentLiveDevice { get; }

        bool IsCollision { get; }

        string DeviceStatus { get; set; }
        
        bool HasSystemDevice { get; set; }

        bool IsLivePropertyEditable { get; set; }
        bool IsLineReady { get; set; }

        bool IsWaitForUpdate { get; }

        event EventHandler LivePropertyChanged;

        event EventHandler IsLivePropertyEditableChanged;
        event EventHandler IsCollisionChanged;
        event EventHandler IsWaitForUpdateChanged;
        event EventHandler HasSystemDeviceChanged;

        ISystemDevice GetSystemDevice();

        void SetIsOnline(bool value);

        /// <summary>
        /// IsCollision and IsWaitForUpdate are read-only properties, so these methods are the way
        /// to change them.
        /// </summary>
        void SetIsCollision(bool value);
        void SetIsWaitForUpdate(bool value);

        /// <summary>
        /// Marks an input instance whose type on the line does not match its configured type.
        /// </summary>
        void SetTypeMatchError(bool value);
    }
}
