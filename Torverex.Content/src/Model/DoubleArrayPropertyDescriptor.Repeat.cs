/*
 * Descriptor for double-array properties, always bound to DoubleArrayProperty.Type; the initial
 * value defaults to null, so an instance can start with no array at all.
 */
namespace Torverex.Content.Model
{
    sealed class DoubleArrayPropertyDescriptor
        : ValueTypePropertyDescriptor<double[]>
    {
        public DoubleArrayPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, double[] initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, DoubleArrayProperty.Type, initialValue, access, description, category) { }

        /// <summary>
        /// Single-name overload; otherwise the same as the constructor above.
        /// </summary>
        public DoubleArrayPropertyDescriptor(string name, ContentObjectPropertyAccess access, double[] initialValue = null, string description = null, string category = null)
            : base(name, DoubleArrayProperty.Type, initialValue, access, description, category) { }
    }
}
