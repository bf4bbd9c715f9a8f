namespace SympholightCore.Workflow.Model
{
    using Descriptors;

    /// <summary>
    /// The design time block property that represents a property of type float.
    /// </summary>
    internal sealed class FloatDesignTimeBlockProperty : DesignTimeBlockProperty<float>
    {
        /// <summary>
        /// The descriptor must have float for both type arguments, matching the stored value type.
        /// </summary>
        public FloatDesignTimeBlockProperty(
            BlockPropertyDescriptor<float, float> propertyDescriptor,
            IDesignTimeBlock owner,
            float initialValue)
            : base(propertyDescriptor, owner, initialValue)
        {
        }
    }
}
