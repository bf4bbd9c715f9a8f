namespace Torverex.Content.Model
{
    /// <summary>
    /// Shared access point for the single double property type instance of kind Double.
    /// </summary>
    public static class DoubleProperty
    {
        public static readonly ValueTypePropertyType<double> Type = DoublePropertyType.Instance;
    }
}
