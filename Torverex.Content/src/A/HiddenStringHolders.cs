namespace A
{
    /// <summary>
    /// Stand-in for a hidden-string holder of the assembly: the original text is not available,
    /// so each member gives a placeholder made from its name.
    /// </summary>
    internal static class DE
    {
        public static string D => "DE.D";

        public static string O => "DE.O";
    }

    /// <summary>
    /// Stand-in for a hidden-string holder of the assembly: the original text is not available,
    /// so each member gives a placeholder made from its name.
    /// </summary>
    internal static class ME
    {
        public static string D => "ME.D";

        public static string H => "ME.H";

        public static string K => "ME.K";

        public static string KY => "ME.KY";

        public static string M => "ME.M";

        public static string MY => "ME.MY";

        public static string Q => "ME.Q";

        public static string S => "ME.S";

        public static string SY => "ME.SY";
    }

    /// <summary>
    /// Stand-in for a hidden-string holder of the assembly: the original text is not available,
    /// so each member gives a placeholder made from its name.
    /// </summary>
    internal static class SE
    {
        public static string AD => "SE.AD";

        public static string AY => "SE.AY";

        public static string BY => "SE.BY";

        public static string CY => "SE.CY";

        public static string EY => "SE.EY";

        public static string HY => "SE.HY";

        public static string I => "SE.I";

        public static string IY => "SE.IY";

        public static string KY => "SE.KY";

        public static string LD => "SE.LD";

        public static string MM => "SE.MM";

        public static string NY => "SE.NY";

        public static string PD => "SE.PD";

        public static string PY => "SE.PY";

        public static string QD => "SE.QD";

        public static string QY => "SE.QY";

        public static string S => "SE.S";

        public static string UY => "SE.UY";

        public static string VY => "SE.VY";

        public static string XY => "SE.XY";
    }

}
