/*
 * Holds read-write int descriptors for eight SYMPL inputs, four per input: an on threshold, an off
 * threshold, a digital slot and an event delta. All members are static, so the class keeps no
 * per-instance state, and callers use the descriptors directly. Three of the four kinds share one
 * default across all inputs. The event delta default instead grows by 100 with each input number.
 */
namespace Torverex.Devices.ENet.Management
{
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Devices;

    /// <summary>
    ///     Defines property descriptors for a SYMPL input device
    /// </summary>
    public sealed class ENet2DeviceConfigurationSymplInputProperties
    {
        /// <summary>
        /// C# runs static field initializers in textual order, so these four strings must stay
        /// above the descriptors that read them. If they were moved below, they would still be null
        /// when those descriptors are built.
        /// </summary>
        private static readonly string ThresholdOnName = StringTable.Get(80142);
        private static readonly string ThresholdOffName = StringTable.Get(80354);
        private static readonly string DigitalSlotName = StringTable.Get(80568);
        /// <summary>
        /// Each description string is fetched once and passed to all eight descriptors of its kind,
        /// so those eight share one text.
        /// </summary>
        private static readonly string EventDeltaName = StringTable.Get(28260);


        /// <summary>
        /// Input 1 starts with an on threshold of 6000 and an off threshold of 4000, leaving the on
        /// value 2000 above the off value.
        /// </summary>
        public static readonly PropertyDescriptor<int> ThresholdOn1Property = new PropertyDescriptor<int>(StringTable.Get(80679), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff1Property = new PropertyDescriptor<int>(StringTable.Get(80704), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        /// <summary>
        /// The literal 000 is the int zero, since C# has no octal literals and leading zeros change
        /// nothing. Every digital slot therefore starts at 0.
        /// </summary>
        public static readonly PropertyDescriptor<int> DigitalSlot1Property = new PropertyDescriptor<int>(StringTable.Get(80731), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// The event delta default is 100 times the input number, so input 1 gets 100.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta1Property = new PropertyDescriptor<int>(StringTable.Get(80756), PropertyAccess.ReadWrite, true, EventDeltaName, 100);

        /// <summary>
        /// Input 2 reuses input 1's threshold and slot defaults but has its own name keys, so its
        /// values are separate properties.
        /// </summary>
        public static readonly PropertyDescriptor<int> ThresholdOn2Property = new PropertyDescriptor<int>(StringTable.Get(80779), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff2Property = new PropertyDescriptor<int>(StringTable.Get(80804), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        public static readonly PropertyDescriptor<int> DigitalSlot2Property = new PropertyDescriptor<int>(StringTable.Get(80831), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// Input 2's event delta is 2 × 100 = 200.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta2Property = new PropertyDescriptor<int>(StringTable.Get(80856), PropertyAccess.ReadWrite, true, EventDeltaName, 200);

        public static readonly PropertyDescriptor<int> ThresholdOn3Property = new PropertyDescriptor<int>(StringTable.Get(80879), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff3Property = new PropertyDescriptor<int>(StringTable.Get(80904), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        public static readonly PropertyDescriptor<int> DigitalSlot3Property = new PropertyDescriptor<int>(StringTable.Get(80931), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// Input 3's event delta is 3 × 100 = 300.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta3Property = new PropertyDescriptor<int>(StringTable.Get(80956), PropertyAccess.ReadWrite, true, EventDeltaName, 300);

        /// <summary>
        /// Inputs 4 to 8 follow the same four-descriptor layout, with thresholds again at 6000 and
        /// 4000.
        /// </summary>
        public static readonly PropertyDescriptor<int> ThresholdOn4Property = new PropertyDescriptor<int>(StringTable.Get(80979), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff4Property = new PropertyDescriptor<int>(StringTable.Get(81004), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        public static readonly PropertyDescriptor<int> DigitalSlot4Property = new PropertyDescriptor<int>(StringTable.Get(81031), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// Input 4's event delta is 4 × 100 = 400.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta4Property = new PropertyDescriptor<int>(StringTable.Get(81056), PropertyAccess.ReadWrite, true, EventDeltaName, 400);

        public static readonly PropertyDescriptor<int> ThresholdOn5Property = new PropertyDescriptor<int>(StringTable.Get(81079), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff5Property = new PropertyDescriptor<int>(StringTable.Get(81104), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        public static readonly PropertyDescriptor<int> DigitalSlot5Property = new PropertyDescriptor<int>(StringTable.Get(81131), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// Input 5's event delta is 5 × 100 = 500.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta5Property = new PropertyDescriptor<int>(StringTable.Get(81156), PropertyAccess.ReadWrite, true, EventDeltaName, 500);

        public static readonly PropertyDescriptor<int> ThresholdOn6Property = new PropertyDescriptor<int>(StringTable.Get(81179), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff6Property = new PropertyDescriptor<int>(StringTable.Get(81204), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        public static readonly PropertyDescriptor<int> DigitalSlot6Property = new PropertyDescriptor<int>(StringTable.Get(81231), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// Input 6's event delta is 6 × 100 = 600.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta6Property = new PropertyDescriptor<int>(StringTable.Get(81256), PropertyAccess.ReadWrite, true, EventDeltaName, 600);

        public static readonly PropertyDescriptor<int> ThresholdOn7Property = new PropertyDescriptor<int>(StringTable.Get(81279), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff7Property = new PropertyDescriptor<int>(StringTable.Get(81304), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        public static readonly PropertyDescriptor<int> DigitalSlot7Property = new PropertyDescriptor<int>(StringTable.Get(81331), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// Input 7's event delta is 7 × 100 = 700.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta7Property = new PropertyDescriptor<int>(StringTable.Get(81356), PropertyAccess.ReadWrite, true, EventDeltaName, 700);

        public static readonly PropertyDescriptor<int> ThresholdOn8Property = new PropertyDescriptor<int>(StringTable.Get(81379), PropertyAccess.ReadWrite, true, ThresholdOnName, 6000);
        public static readonly PropertyDescriptor<int> ThresholdOff8Property = new PropertyDescriptor<int>(StringTable.Get(81404), PropertyAccess.ReadWrite, true, ThresholdOffName, 4000);
        public static readonly PropertyDescriptor<int> DigitalSlot8Property = new PropertyDescriptor<int>(StringTable.Get(81431), PropertyAccess.ReadWrite, true, DigitalSlotName, 000);
        /// <summary>
        /// Input 8 has the largest default delta, 8 × 100 = 800. A ninth input would need its own
        /// four descriptors written out here, since this class builds each one explicitly.
        /// </summary>
        public static readonly PropertyDescriptor<int> EventDelta8Property = new PropertyDescriptor<int>(StringTable.Get(81456), PropertyAccess.ReadWrite, true, EventDeltaName, 800);
    }
}
