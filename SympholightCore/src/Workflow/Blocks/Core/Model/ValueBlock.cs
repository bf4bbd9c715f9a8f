/*
 * Declares the static model of the constant value block: its supported data types, typed input and
 * output port descriptors, persistence properties, persistence event ports and the block type.
 * Field initializers build every descriptor first. The static constructor then attaches port
 * attributes and only after that creates Type, so the descriptors it is given already carry their
 * attributes. The constants at the end supply the display names and categories used above.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Model.Blocks;


namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    static class ValueBlock
    {
        #region Constants

        /// <summary>
        /// The five data types a value block can carry; readonly fixes only the array reference,
        /// not its elements.
        /// </summary>
        public static readonly IBlockDataType[] SupportedDataTypes =
        {
            Int64BlockProperty.Type,
            DoubleBlockProperty.Type,
            BoolBlockProperty.Type,
            StringBlockProperty.Type,
            DateTimeBlockProperty.Type
        };

        #endregion


        #region Ports

        /// <summary>
        /// One input per value kind, all sharing the In display name and the input category; they
        /// differ only in identifier and data type.
        /// </summary>
        public static readonly DoublePortDescriptor DoublePortIn = new ("DoubleValueIn", PortInDisplayName, PortDirection.In, AllowedPortModes.Both, PortInCategory, 1, 1);
        public static readonly Int64PortDescriptor Int64PortIn = new ("Int64ValueIn", PortInDisplayName, PortDirection.In, AllowedPortModes.Both, PortInCategory, 1, 1);
        public static readonly BoolPortDescriptor BoolPortIn = new ("BoolValueIn", PortInDisplayName, PortDirection.In, AllowedPortModes.Both, PortInCategory, 1, 1);
        public static readonly StringPortDescriptor StringPortIn = new ("StringValueIn", PortInDisplayName, PortDirection.In, AllowedPortModes.Both, PortInCategory, 1, 1);
        public static readonly ObjectPortDescriptor ObjectPortIn = new ("ObjectValueIn", PortInDisplayName, PortDirection.In, AllowedPortModes.Both, PortInCategory, 1, 1);

        /// <summary>
        /// Outputs mirror the inputs, with identifiers lacking the In suffix, the Out display name
        /// and the output category.
        /// </summary>
        public static readonly DoublePortDescriptor DoublePortOut = new ("DoubleValue", PortOutDisplayName, PortDirection.Out, AllowedPortModes.Both, PortOutCategory, 1, 1);
        public static readonly Int64PortDescriptor Int64PortOut = new ("Int64Value", PortOutDisplayName, PortDirection.Out, AllowedPortModes.Both, PortOutCategory, 1, 1);
        public static readonly BoolPortDescriptor BoolPortOut = new ("BoolValue", PortOutDisplayName, PortDirection.Out, AllowedPortModes.Both, PortOutCategory, 1, 1);
        public static readonly StringPortDescriptor StringPortOut = new ("StringValue", PortOutDisplayName, PortDirection.Out, AllowedPortModes.Both, PortOutCategory, 1, 1);
        public static readonly ObjectPortDescriptor ObjectPortOut = new ("ObjectValue", PortOutDisplayName, PortDirection.Out, AllowedPortModes.Both, PortOutCategory, 1, 1);
        #endregion

        #region Properties

        /// <summary>
        /// Both persistence switches default to false, are readable at design time and runtime, and
        /// sit in the Settings category with the event ports below.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor ActivatePersistence = new ("ActivatePersistence", "Support Persistence", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Activate Persistence for get the event ports and properties for managing store the block value to the persistent memory.", ValueCategory);
        public static readonly BoolBlockPropertyDescriptor StoreEveryValueChange = new ("StoreEveryValueChange ", "Store Every Value Change", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Enable this to save the last value change to the persistent memory.\r\n\r\nNote: This will restore the cached value on project load, when the block is not event based.", ValueCategory);


        /// <summary>
        /// Event inputs for storing, restoring and clearing the persisted value; internal, so only
        /// this assembly can reference them.
        /// </summary>
        internal static readonly EventInPortDescriptor StoreCurrentValueEventIn = new ("StoreCurrentValue", "Store Out Value", ValueCategory);
        internal static readonly EventInPortDescriptor ResetValueEventIn = new ("ResetValue", "Reset to Stored Value", ValueCategory);
        internal static readonly EventInPortDescriptor ResetValueToInitialEventIn = new ("ResetValueToInitial", "Reset to Initial Value", ValueCategory);
        internal static readonly EventInPortDescriptor ClearCacheValueEventIn = new ("ClearCacheValue", "Clear Stored Value", ValueCategory);

        #endregion


        #region Block

        /// <summary>
        /// Assigned once in the static constructor rather than inline, so it is created after the
        /// port attributes are added.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Runs after all static field initializers, so every descriptor above already exists here.
        /// </summary>
        static ValueBlock()
        {
            // All ten ports, inputs and outputs alike, receive the unqueued-input attribute.
            DoublePortIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            Int64PortIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            BoolPortIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            StringPortIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ObjectPortIn.AddAttributes(new PortInputValuesUnqueuedAttribute());
            DoublePortOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            Int64PortOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            BoolPortOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            StringPortOut.AddAttributes(new PortInputValuesUnqueuedAttribute());
            ObjectPortOut.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // Only the five output ports get the resume-after-pause attribute, set to schedule the
            // block.
            DoublePortOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            Int64PortOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            BoolPortOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            StringPortOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));
            ObjectPortOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock));

            // Registered under the identifier Const with just the double input and output ports
            // and the ActivatePersistence property.
            Type = new EventTriggeredBlockType(
                "Const",
                "Value",
                false,
                new IPortDescriptor[] { DoublePortIn, DoublePortOut },
                new BlockPropertyDescriptor[]
                {
                    ActivatePersistence
                }
            );
        }

        #endregion

        #region Master values, default values, descriptions, etc.

        public const string ValuePropertyIdentifier = "PropertyConstValue";
        public const string ValuePropertyDisplayName = "Initial Value";
        public const string ValuePropertyDescription = "The initial value for out port. If 'Store Value Changes' is enabled, the inital value is the last stored value on loading the show.";
        public const string ValueCategory = "Settings";

        /// <summary>
        /// These are const, so the field initializers above can use them despite coming later; as
        /// static readonly strings they would still be null there, since static initializers run
        /// top to bottom.
        /// </summary>
        private const string PortInCategory = "Input Port";
        private const string PortInDisplayName = "In";
        public const string PortOutCategory = "Output Port";
        private const string PortOutDisplayName = "Out";

        #endregion
    }
}
