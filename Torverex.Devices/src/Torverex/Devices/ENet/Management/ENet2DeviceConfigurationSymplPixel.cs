/*
 * Holds the configuration of a Sympl pixel device with two numbered outputs, each carrying DMX
 * break and MAB lengths, e:pix break and MAB lengths, a startup behaviour and an offline
 * behaviour. The twelve descriptors are declared in this class as static fields, so every instance
 * shares them; the constructor registers them with the base class and the save hook clears their
 * dirty flags afterwards. A new property has to be declared, registered and cleared in all three
 * places.
 */
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// The configuration object for a Sympl-based pixelated device.
    /// </summary>
    internal sealed class ENet2DeviceConfigurationSymplPixel
        : ENet2DeviceConfigurationSympl
    {
        /// <summary>
        /// Arguments go straight to ENet2DeviceConfigurationSympl. The static descriptor fields
        /// below are already set when this runs, because C# completes static field initialisers
        /// before the first instance is built, so RegisterProperty never receives an unset field.
        /// </summary>
        public ENet2DeviceConfigurationSymplPixel(ENetDeviceInfoECube deviceInfo, StringPropertyDescriptor nameProperty)
            : base(deviceInfo, nameProperty)
        {
            // Output 1 timing: the DMX break and MAB lengths, then the e:pix pair.
            RegisterProperty(BreakLength1Property);
            RegisterProperty(MabLength1Property);
            RegisterProperty(EpixBreakLength1Property);
            RegisterProperty(EpixMabLength1Property);

            // Output 1 behaviours, typed by the SymplDmxStartupBehaviour and
            // SymplDmxOfflineBehaviour enums.
            RegisterProperty(StartupBehavior1Property);
            RegisterProperty(OfflineBehavior1Property);

            // Output 2 mirrors output 1 in both order and kinds of property.
            RegisterProperty(BreakLength2Property);
            RegisterProperty(MabLength2Property);
            RegisterProperty(EpixBreakLength2Property);
            RegisterProperty(EpixMabLength2Property);

            RegisterProperty(StartupBehavior2Property);
            RegisterProperty(OfflineBehavior2Property);
        }

        protected override void OnAfterSaveConfiguration()
        {
            // The base hook runs first; then each of the twelve descriptors registered in the
            // constructor has its flag cleared by passing false.
            base.OnAfterSaveConfiguration();

            SetPropertyDirtyFlag(BreakLength1Property, false);
            SetPropertyDirtyFlag(MabLength1Property, false);
            SetPropertyDirtyFlag(EpixBreakLength1Property, false);
            SetPropertyDirtyFlag(EpixMabLength1Property, false);
            SetPropertyDirtyFlag(StartupBehavior1Property, false);
            SetPropertyDirtyFlag(OfflineBehavior1Property, false);

            SetPropertyDirtyFlag(BreakLength2Property, false);
            SetPropertyDirtyFlag(MabLength2Property, false);
            SetPropertyDirtyFlag(EpixBreakLength2Property, false);
            SetPropertyDirtyFlag(EpixMabLength2Property, false);
            SetPropertyDirtyFlag(StartupBehavior2Property, false);
            SetPropertyDirtyFlag(OfflineBehavior2Property, false);
        }
        /// <summary>
        /// Timing values are ints labelled in microseconds; output 1 starts at 100 for DMX break,
        /// 17 for DMX MAB, 60 for e:pix break and 15 for e:pix MAB. All twelve descriptors share
        /// ReadWriteLimited access and the same true argument.
        /// </summary>
        public static readonly PropertyDescriptor<int> BreakLength1Property = new PropertyDescriptor<int>("BreakLength1", PropertyAccess.ReadWriteLimited, true, "DMX Break Length (us)", initialValue: 100);
        public static readonly PropertyDescriptor<int> MabLength1Property = new PropertyDescriptor<int>("MabLength1", PropertyAccess.ReadWriteLimited, true, "DMX MAB Length (us)", initialValue: 17);
        public static readonly PropertyDescriptor<int> EpixBreakLength1Property = new PropertyDescriptor<int>("EpixBreakLength1", PropertyAccess.ReadWriteLimited, true, "e:pix Break Length (us)", initialValue: 60);
        public static readonly PropertyDescriptor<int> EpixMabLength1Property = new PropertyDescriptor<int>("EpixMabLength1", PropertyAccess.ReadWriteLimited, true, "e:pix MAB Length (us)", initialValue: 15);

        /// <summary>
        /// By default startup is HighImpedance and offline behaviour is HoldLastFrame.
        /// </summary>
        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior1Property = new PropertyDescriptor<SymplDmxStartupBehaviour>("StartupBehavior1", PropertyAccess.ReadWriteLimited, true, "Startup Behavior", initialValue: SymplDmxStartupBehaviour.HighImpedance);
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehavior1Property = new PropertyDescriptor<SymplDmxOfflineBehaviour>("OfflineBehavior1", PropertyAccess.ReadWriteLimited, true, "Offline Behavior", initialValue: SymplDmxOfflineBehaviour.HoldLastFrame);

        /// <summary>
        /// Output 2 uses the same labels and initial values as output 1, so only the names ending
        /// in 2 tell the two outputs apart.
        /// </summary>
        public static readonly PropertyDescriptor<int> BreakLength2Property = new PropertyDescriptor<int>("BreakLength2", PropertyAccess.ReadWriteLimited, true, "DMX Break Length (us)", initialValue: 100);
        public static readonly PropertyDescriptor<int> MabLength2Property = new PropertyDescriptor<int>("MabLength2", PropertyAccess.ReadWriteLimited, true, "DMX MAB Length (us)", initialValue: 17);
        public static readonly PropertyDescriptor<int> EpixBreakLength2Property = new PropertyDescriptor<int>("EpixBreakLength2", PropertyAccess.ReadWriteLimited, true, "e:pix Break Length (us)", initialValue: 60);
        public static readonly PropertyDescriptor<int> EpixMabLength2Property = new PropertyDescriptor<int>("EpixMabLength2", PropertyAccess.ReadWriteLimited, true, "e:pix MAB Length (us)", initialValue: 15);

        public static readonly PropertyDescriptor<SymplDmxStartupBehaviour> StartupBehavior2Property = new PropertyDescriptor<SymplDmxStartupBehaviour>("StartupBehavior2", PropertyAccess.ReadWriteLimited, true, "Startup Behavior", initialValue: SymplDmxStartupBehaviour.HighImpedance);
        public static readonly PropertyDescriptor<SymplDmxOfflineBehaviour> OfflineBehavior2Property = new PropertyDescriptor<SymplDmxOfflineBehaviour>("OfflineBehavior2", PropertyAccess.ReadWriteLimited, true, "Offline Behavior", initialValue: SymplDmxOfflineBehaviour.HoldLastFrame);
    }
}
