namespace SympholightCore.Workflow.Model
{
    using Descriptors;

    /// <summary>
    /// A design time data port whose datatype can change at runtime by means of interchangeable inputs.
    /// </summary>
    internal sealed class DynamicDesignTimeDataPort : DesignTimeDataPort, IDynamicDesignTimeDataPort
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicDesignTimeDataPort"/> class.
        /// </summary>
        /// <param name="portDescriptor">The base descriptor of the port.</param>
        /// <param name="owner">The owner of this port.</param>
        public DynamicDesignTimeDataPort(DynamicPortDescriptor portDescriptor, IDesignTimeBlock owner)
            : base(portDescriptor, owner)
        {
            // Hides the base PortDescriptor with the dynamic descriptor type; callers that see
            // only the base type get the base property.
            this.PortDescriptor = portDescriptor;
        }

        /// <summary>
        /// Gets the descriptor of the port.
        /// </summary>
        public new DynamicPortDescriptor PortDescriptor { get; }
    }
}
