/*
 * Settings model for the Dali hardware type. It adds two writable bus power properties, registers
 * them after the base constructor has filled the base values, and clears their dirty flags after a
 * save together with the base ones.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces;

namespace Torverex.Devices.ENet.Management
{
    public sealed class ENet2DeviceConfigurationSymplDali : ENet2DeviceConfigurationSympl
    {
        public static readonly PropertyDescriptor<SymplDaliBusPower> BusPowerOnStartEnabledProperty =
            new PropertyDescriptor<SymplDaliBusPower>("Bus Power at Device Start-up", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DaliBusPowerOnStart, SymplDaliBusPower.On);

        public static readonly PropertyDescriptor<int> BusPowerOffTimeoutProperty =
            new PropertyDescriptor<int>("Bus Power off timeout", PropertyAccess.ReadWrite, true,
                AttributeDescriptions.DaliBusPowerOffTimeout, 0);

        public ENet2DeviceConfigurationSymplDali(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(deviceInfo, nameProperty)
        {
            // Initialize has already run inside the base constructor by this point, and it sets
            // neither of these two properties.
            RegisterProperty(BusPowerOnStartEnabledProperty);
            RegisterProperty(BusPowerOffTimeoutProperty);
        }

        protected override void OnAfterSaveConfiguration()
        {
            // The base flags are cleared first. These two are ReadWrite and the base never clears
            // them, so they stay here.
            base.OnAfterSaveConfiguration();
            SetPropertyDirtyFlag(BusPowerOnStartEnabledProperty, false);
            SetPropertyDirtyFlag(BusPowerOffTimeoutProperty, false);
        }
    }
}
