using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Defines the type of an HDR intensity property.
    /// </summary>
    public static class HdrIntensityProperty
    {
        /// <summary>
        /// A read-only <see cref="ValueTypePropertyType{T}" /> representing the <see cref="HdrIntensity" />.
        /// </summary>
        public static readonly ValueTypePropertyType<HdrIntensity> Type = HdrIntensityPropertyType.Instance;
    }
}
