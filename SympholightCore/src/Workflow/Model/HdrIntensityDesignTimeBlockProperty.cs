namespace SympholightCore.Workflow.Model
{
    using Descriptors;
    using Torverex.Scripting.Compatibility;

    /// <summary>
    /// The design time block property that represents a property of type <see cref="HdrIntensity"/>.
    /// </summary>
    internal sealed class HdrIntensityDesignTimeBlockProperty : DesignTimeBlockProperty<HdrIntensity>
    {
        /// <summary>
        /// The descriptor must have HdrIntensity for both type arguments, matching the stored value
        /// type.
        /// </summary>
        public HdrIntensityDesignTimeBlockProperty(
            BlockPropertyDescriptor<HdrIntensity, HdrIntensity> propertyDescriptor,
            IDesignTimeBlock owner,
            HdrIntensity initialValue)
            : base(propertyDescriptor, owner, initialValue)
        {
        }
    }
}
