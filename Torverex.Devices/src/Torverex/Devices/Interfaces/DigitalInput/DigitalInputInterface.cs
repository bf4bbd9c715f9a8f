/*
 * Base for digital input interfaces. The number of inputs is counted from the device's digital
 * input bus interfaces when the object is built. The current contact states are read as a bitmask
 * from the live device's configuration, and subclasses raise DigitalInputChanged through
 * OnInputChanged.
 */
using System;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces.DigitalInput.Topology;

namespace Torverex.Devices.Interfaces.DigitalInput
{
    internal class DigitalInputInterface : IDigitalInputInterface
    {
        public const string DryContactStatePropertyName = "Dry Contact State";
        #region Constructor
        protected DigitalInputInterface(ISystemDevice systemDevice, ILiveDevice liveInterface)
        {
            this.Device = systemDevice;
            this.LiveInterface = liveInterface;
            // The count is fixed at construction, so bus interfaces added to or removed from the
            // device later do not change InputCount.
            this.InputCount = systemDevice.GetInterfaces(DigitalInputBusInterface.Type).Count;
        }
        #endregion
        
        #region Events

        public event EventHandler<DigitalInputChangedEventArgs> DigitalInputChanged;

        #endregion 

        #region Methods

        protected virtual void OnInputChanged(DigitalInputChangedEventArgs e)
        {
            this.DigitalInputChanged?.Invoke(this, e);
        }
        #endregion

        #region Properties

        public ISystemDevice Device { get; }
        
        public ILiveDevice LiveInterface { get; }

        public int InputCount { get; }

        /// <summary>
        /// Scans the configuration's properties for the first byte-typed property whose identifier
        /// is exactly "Dry Contact State", using an ordinal comparison. It returns 0 both when no
        /// configuration exists and when no such property is found, so those cases look the same as
        /// all bits clear.
        /// </summary>
        public int Bitmask
        {
            get
            {
                var deviceConfiguration = this.LiveInterface.DeviceConfiguration;
                if (deviceConfiguration == null)
                {
                    return 0;
                }

                foreach (var d in deviceConfiguration.GetProperties())
                {
                    if (d is PropertyDescriptor<byte> pd && string.Equals(pd.Identifier, DryContactStatePropertyName, StringComparison.Ordinal))
                    {
                        // The byte value is widened to int, so the result always lies in 0–255.
                        return deviceConfiguration.GetPropertyValue(pd);
                    }
                }
                return 0;
            }
        }

        #endregion
    }
}
