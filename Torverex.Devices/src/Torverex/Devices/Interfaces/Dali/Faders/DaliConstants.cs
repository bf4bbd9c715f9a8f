namespace Torverex.Devices.Interfaces.Dali.Faders
{
    /// <summary>
    /// Display names of the DALI wildcard groups.
    /// </summary>
    public static class DaliConstants
    {
        public static string AllDaliBallastsName = "All DALI Ballasts";
        public static string AllDaliOsmInputsName = "All DALI OSM Inputs";
    }
}
