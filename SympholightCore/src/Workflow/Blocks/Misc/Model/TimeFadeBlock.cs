/*
 * Assigns every public static descriptor once, inside the static constructor, and builds Type last
 * from them. The constructor first creates four interchangeable inputs, then three enum
 * properties, then the input and output ports. It then collects these into port, property and
 * interchangeable arrays and passes the arrays to BlockType. The same descriptor instances are
 * reachable both through their own fields and through Type, so code elsewhere can compare a port
 * or property against the field directly. The port array also includes the Enable and IsEnabled
 * ports taken from DeactivatableBlock.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Static descriptor for the fade block: it declares ports, properties and interchangeable
    /// inputs, and registers them under the type id "FadeToValueBlock".
    /// </summary>
    public static class TimeFadeBlock
    {
        /// <summary>
        /// Lower bound in seconds for the fade time property, enforced by the range attribute added
        /// below.
        /// </summary>
        public const double MinimumFadeTime = 0.2;

        /// <summary>
        /// Assigned only at the end of the static constructor, after every descriptor it bundles
        /// has been built.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Each of these pairs a DoublePortDescriptor with a DoubleBlockPropertyDescriptor under
        /// the same key, such as "LowerTarget". The property defaults are 0.0, 100.0, 5.0 and 0.0,
        /// in declaration order.
        /// </summary>
        public static readonly InterchangeableInputDescriptor MinValueInterchangeableInput;
        public static readonly InterchangeableInputDescriptor MaxValueInterchangeableInput;
        public static readonly InterchangeableInputDescriptor FadeTimeInterchangeableInput;
        public static readonly InterchangeableInputDescriptor ExternalValueInterchangeableInput;

        /// <summary>
        /// These three are passed to BlockType in the plain properties array, not as
        /// interchangeables, so each exists only as a property and has no matching port form.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<FadeTriggerPortSet> TriggerPortSetProperty;
        public static readonly EnumBlockPropertyDescriptor<FadeRetriggerBehavior> RetriggerBehaviorProperty;
        public static readonly EnumBlockPropertyDescriptor<FadeToOppositeDirectionBehavior> FadeToOppositeDirectionBehaviorProperty;

        /// <summary>
        /// The ids carry an "InBool" suffix, which keeps them distinct from the event ports
        /// "FadeUpEvent" and "FadeDownEvent", even though both pairs show the display names "Fade
        /// Up" and "Fade Down".
        /// </summary>
        public static readonly BoolPortDescriptor FadeUpBoolInPort;
        public static readonly BoolPortDescriptor FadeDownBoolInPort;

        /// <summary>
        /// The event input descriptors take no PortDirection argument, unlike the bool and double
        /// port descriptors built here.
        /// </summary>
        public static readonly EventInPortDescriptor FadeUpEventPort;
        public static readonly EventInPortDescriptor FadeDownEventPort;
        public static readonly EventInPortDescriptor PauseEventPort;
        public static readonly EventInPortDescriptor SingleFadeEventPort;
        public static readonly EventInPortDescriptor ResetEventPort;
        public static readonly EventInPortDescriptor ImmediateUpEventPort;
        public static readonly EventInPortDescriptor ImmediateDownEventPort;
        /// <summary>
        /// From here on the descriptors are outputs: two bool state ports, two stop events and two
        /// double value ports.
        /// </summary>
        public static readonly BoolPortDescriptor IsFadingUpPort;
        public static readonly BoolPortDescriptor IsFadingDownPort;
        public static readonly EventOutPortDescriptor FadeUpStoppedEventPort;
        public static readonly EventOutPortDescriptor FadeDownStoppedEventPort;
        public static readonly DoublePortDescriptor ResultValuePort;
        public static readonly DoublePortDescriptor InvertedResultValuePort;

        /// <summary>
        /// The C# runtime runs this constructor once, before the first access to any static member.
        /// Every field must be assigned before the arrays at the end are built, because an array
        /// element read from a field that is still unassigned would be null.
        /// </summary>
        static TimeFadeBlock()
        {
            // Each interchangeable input can be supplied either as a port or as a property;
            // InterchangeableInputType.Property makes the property the default.
            MinValueInterchangeableInput = new InterchangeableInputDescriptor(
                new DoublePortDescriptor(
                    "LowerTarget",
                    "Lower Target", PortDirection.In),
                new DoubleBlockPropertyDescriptor(
                    "LowerTarget",
                    "Lower Target",
                    0.0,
                    WorkflowPropertyAccess.FullAccess,
                    "The lower target value where the fade down ends."),
                InterchangeableInputType.Property);

            // With the lower target default of 0.0 and this default of 100.0, a newly placed block
            // fades between 0 and 100 unless either value is changed.
            MaxValueInterchangeableInput = new InterchangeableInputDescriptor(
                new DoublePortDescriptor(
                    "UpperTarget",
                    "Upper Target", PortDirection.In),
                new DoubleBlockPropertyDescriptor(
                    "UpperTarget",
                    "Upper Target",
                    100.0,
                    WorkflowPropertyAccess.FullAccess,
                    "The upper target value where the fade up ends."),
                InterchangeableInputType.Property);

            // The fade time is the duration of a full sweep from the lower to the upper target, so
            // a partial fade is presumably shorter.
            FadeTimeInterchangeableInput = new InterchangeableInputDescriptor(
                new DoublePortDescriptor("FadeTime", "Fade Time (s)", PortDirection.In),
                new DoubleBlockPropertyDescriptor(
                    "FadeTime",
                    "Fade Time (s)",
                    5.0,
                    WorkflowPropertyAccess.FullAccess,
                    "The maximum duration of the fade from Lower Target to Upper Target."), InterchangeableInputType.Property);
            // The range is attached to the property descriptor only; a value arriving through the
            // port is not covered by this attribute.
            FadeTimeInterchangeableInput.PropertyDescriptor.AddAttributes(
                new BlockPropertyValueRangeAttribute(
                    MinimumFadeTime,
                    double.MaxValue));

            // The external value port is declared In with only AllowedPortModes.Passive, unlike
            // the other inputs.
            ExternalValueInterchangeableInput = new InterchangeableInputDescriptor(
                new DoublePortDescriptor("ExternalValue", "External Value", PortDirection.In, AllowedPortModes.Passive),
                new DoubleBlockPropertyDescriptor(
                    "ExternalValue",
                    "External value",
                    0.0,
                    WorkflowPropertyAccess.FullAccess,
                    "The value, which is set initially or from an external source. Also used for the Reset Trigger. Must be in the Lower/Upper Target bounds."),
                InterchangeableInputType.Property);

            // These three settings are DesignTimeRuntimeReadable, so they can be read at runtime
            // but not written.
            TriggerPortSetProperty = new EnumBlockPropertyDescriptor<FadeTriggerPortSet>(
                "TriggerPortSet",
                "Trigger ports",
                FadeTriggerPortSet.DedicatedEvents,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Choose a set of ports to trigger fades with, that fits to your use case.",
                "Behavior");

            // The default ContinueFading is what applies when no other value is configured. All
            // three enum properties pass the same final string argument, "Behavior".
            RetriggerBehaviorProperty = new EnumBlockPropertyDescriptor<FadeRetriggerBehavior>(
                "RetriggerBehavior",
                "Retrigger Behavior",
                FadeRetriggerBehavior.ContinueFading,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Defines what happens when a fade in the same direction is triggered while block is already fading.",
                "Behavior");

            // The default here is Pause. The description separates this case, a trigger in the
            // opposite direction, from the same-direction case handled by RetriggerBehavior.
            FadeToOppositeDirectionBehaviorProperty = new EnumBlockPropertyDescriptor<FadeToOppositeDirectionBehavior>(
                "FadeToOppositeDirectionBehavior",
                "Opposite direction trigger",
                FadeToOppositeDirectionBehavior.Pause,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Defines what happens when a fade in the opposite direction is triggered while block is already fading into one direction.",
                "Behavior");

            // Both bool ports are hidden by default in the ports array below, because
            // DedicatedEvents is the default trigger port set.
            FadeUpBoolInPort = new BoolPortDescriptor("FadeUpInBool", "Fade Up", PortDirection.In);
            FadeDownBoolInPort = new BoolPortDescriptor("FadeDownInBool", "Fade Down", PortDirection.In);

            // These two ports, along with Pause, are the ones left visible for the default
            // DedicatedEvents trigger port set.
            FadeUpEventPort = new EventInPortDescriptor("FadeUpEvent", "Fade Up");
            FadeDownEventPort = new EventInPortDescriptor("FadeDownEvent", "Fade Down");
            PauseEventPort = new EventInPortDescriptor("PauseInEvent", "Pause");
            // This is a single port whose display name covers up, down and pause. It starts
            // hidden, like the bool inputs.
            SingleFadeEventPort = new EventInPortDescriptor("SingleFadeEvent", "Up/Down/Pause");
            // Reset, ImmediateUp and ImmediateDown get no PortHiddenAttribute in the ports array,
            // so whatever visibility they have is not set here.
            ResetEventPort = new EventInPortDescriptor("ResetInEvent", "Reset");
            ImmediateUpEventPort = new EventInPortDescriptor("ImmediateUpEvent", "Immediate Up");
            ImmediateDownEventPort = new EventInPortDescriptor("ImmediateDownEvent", "Immediate Down");
            IsFadingUpPort = new BoolPortDescriptor("IsFadingUp", "Is fading Up", PortDirection.Out);
            IsFadingDownPort = new BoolPortDescriptor("IsFadingDown", "Is fading Down", PortDirection.Out);
            // Out event ports use EventOutPortDescriptor, a separate type from the event inputs,
            // and they also take no direction argument.
            FadeUpStoppedEventPort = new EventOutPortDescriptor("FadeUpStoppedEvent", "Fade Up Stopped");
            FadeDownStoppedEventPort = new EventOutPortDescriptor("FadeDownStoppedEvent", "Fade Down Stopped");
            // The display names "Value" and "Inverted Value" differ from the ids "ResultValue" and
            // "InvertedResultValue". The ids are the keys, and the display names are only labels.
            ResultValuePort = new DoublePortDescriptor("ResultValue", "Value", PortDirection.Out);
            InvertedResultValuePort = new DoublePortDescriptor("InvertedResultValue", "Inverted Value", PortDirection.Out);

            // The hidden flags reflect the default DedicatedEvents port set: the bool and
            // single-fade inputs start hidden, while the dedicated up, down and pause events are
            // shown.
            var ports = new IPortDescriptor[]
            {
                DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled,
                FadeUpBoolInPort.AddAttributes(new PortHiddenAttribute(true)),
                FadeDownBoolInPort.AddAttributes(new PortHiddenAttribute(true)),
                FadeUpEventPort.AddAttributes(new PortHiddenAttribute(false)),
                FadeDownEventPort.AddAttributes(new PortHiddenAttribute(false)),
                PauseEventPort.AddAttributes(new PortHiddenAttribute(false)),
                SingleFadeEventPort.AddAttributes(new PortHiddenAttribute(true)),
                ResetEventPort, ImmediateUpEventPort, ImmediateDownEventPort,
                IsFadingUpPort, IsFadingDownPort,
                FadeUpStoppedEventPort, FadeDownStoppedEventPort,
                ResultValuePort, InvertedResultValuePort
            };

            // This array holds only the three enum descriptors. The four double properties reach
            // the block type through the interchangeables array instead, so adding one here as
            // well would list it twice.
            var properties = new BlockPropertyDescriptor[]
            {
                TriggerPortSetProperty,
                RetriggerBehaviorProperty,
                FadeToOppositeDirectionBehaviorProperty
            };

            // Order follows the field declarations: lower target, upper target, fade time and
            // external value.
            var interchangeables = new[]
            {
                MinValueInterchangeableInput, MaxValueInterchangeableInput,
                FadeTimeInterchangeableInput, ExternalValueInterchangeableInput
            };

            // The type id "FadeToValueBlock" differs from the class name; the ports, properties
            // and interchangeables must all be assigned before this line.
            Type = new BlockType("FadeToValueBlock", "Fade", true, ports, properties, interchangeables);
        }
    }
}
