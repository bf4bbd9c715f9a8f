using System;

namespace SympholightCore.Workflow.Model.Descriptors
{
    /// <summary>
    /// Describes an input that is either a port or a property of a block; the user switches
    /// between the two at design time.
    /// </summary>
    public class InterchangeableInputDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InterchangeableInputDescriptor"/> class.
        /// </summary>
        /// <param name="portDescriptor">The descriptor of the input as a port.</param>
        /// <param name="blockProperty">The descriptor of the input as a property.</param>
        /// <param name="type">Whether the input starts as a port or a property.</param>
        public InterchangeableInputDescriptor(IPortDescriptor portDescriptor, BlockPropertyDescriptor blockProperty, InterchangeableInputType type = InterchangeableInputType.Port)
        {
            PortDescriptor = portDescriptor ?? throw new ArgumentNullException(nameof(portDescriptor));
            PropertyDescriptor = blockProperty ?? throw new ArgumentNullException(nameof(blockProperty));
            InitialType = type;
        }

        /// <summary>
        /// Gets the identifier of the input, the one of its port.
        /// </summary>
        public string Identifier => PortDescriptor.Identifier;

        public IPortDescriptor PortDescriptor { get; }

        public BlockPropertyDescriptor PropertyDescriptor { get; }

        public InterchangeableInputType InitialType { get; }

        /// <summary>
        /// Creates the design-time input on the given block, starting as the given type.
        /// </summary>
        public IDesignTimeInterchangeableInput CreateDesignTimeInterchangeableInput(IDesignTimeBlock owner, InterchangeableInputType type)
        {
            var content = type == InterchangeableInputType.Port
                ? PortDescriptor.CreateDesignTimePort(owner)
                : (IInterchangeableInputContent)PropertyDescriptor.CreateDesignTimeInstance(owner);
            return new DesignTimeInterchangeableInput(owner, this, content);
        }
    }
}
