/*
 * Exposes the shared DoubleArrayPropertyType singleton as a ValueTypePropertyType<double[]>.
 */
namespace Torverex.Content.Model
{
    static class DoubleArrayProperty
    {
        public static readonly ValueTypePropertyType<double[]> Type = DoubleArrayPropertyType.Instance;
    }
}
