namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (CommonResources); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class CommonResources
    {
        public static readonly string Torverex_Content_Model_DateTimePropertyType_ToString_Formatter = "yyyy-MM-dd HH:mm:ss";

        public static readonly string Torverex_Content_Model_DayTimePropertyType_ToString_Formatter = "HH:mm:ss";
    }
}
