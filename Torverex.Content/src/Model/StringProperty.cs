namespace Torverex.Content.Model
{
    /// <summary>
    /// Shared access point for the single string property type instance of kind String.
    /// </summary>
    public static class StringProperty
    {
        public static readonly ValueTypePropertyType<string> Type = StringPropertyType.Instance;
    }
}
