namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (ClassDescriptions); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ClassDescriptions
    {
        public static readonly string AO = "AO";

        public static readonly string BM = "BM";

        public static readonly string DD = "DD";

        public static readonly string GY = "GY";

        public static readonly string HO = "HO";

        public static readonly string HZ = "HZ";

        public static readonly string IY = "IY";

        public static readonly string KD = "KD";

        public static readonly string LO = "LO";

        public static readonly string LZ = "LZ";

        public static readonly string M = "M";

        public static readonly string MY = "MY";

        public static readonly string O = "O";

        public static readonly string OY = "OY";

        public static readonly string QZ = "QZ";

        public static readonly string S = "S";

        public static readonly string SY = "SY";

        public static readonly string TZ = "TZ";

        public static readonly string UZ = "UZ";

        public static readonly string WY = "WY";

        public static readonly string XZ = "XZ";

        public static readonly string YD = "YD";
    }
}
