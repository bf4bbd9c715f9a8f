namespace SympholightCore.Workflow.Model
{
    using Descriptors;

    /// <summary>
    /// The design time block property that represents a property of type double.
    /// </summary>
    internal sealed class DoubleDesignTimeBlockProperty : DesignTimeBlockProperty<double>
    {
        /// <summary>
        /// The descriptor must have double for both type arguments, matching the stored value type.
        /// </summary>
        public DoubleDesignTimeBlockProperty(BlockPropertyDescriptor<double, double> propertyDescriptor, IDesignTimeBlock owner, double initialValue)
            : base(propertyDescriptor, owner, initialValue)
        {
        }
    }
}
