namespace Torverex.Content.Model
{
    /// <summary>
    /// Shared access point for the single long property type instance of kind Time.
    /// </summary>
    public static class TimeProperty
    {
        public static readonly ValueTypePropertyType<long> Type = TimePropertyType.Instance;
    }
}
