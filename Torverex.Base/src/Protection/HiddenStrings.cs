namespace Torverex.Base
{
    /// <summary>
    /// Stand-in for the assembly's hidden log strings. The original strings are not available;
    /// each getter yields a fixed placeholder made from its name, never the original text.
    /// </summary>
    internal static class Core_Objects
    {
        internal static string RologID_1()
        {
            return "str_RologID_1";
        }

        internal static string ShareLicense_1()
        {
            return "str_ShareLicense_1";
        }

        internal static string SoftwareS_pIsT(string name)
        {
            return "str_SoftwareS_pIsT " + name;
        }

        internal static string SoftwareSNLo(string name)
        {
            return "str_SoftwareSNLo " + name;
        }
    }

    /// <summary>
    /// Resource strings of the dongle stack.
    /// </summary>
    internal static class PY
    {
        internal static string ExceptionTypeIsNotTorverex
        {
            get { return Properties.Resources.ExceptionTypeIsNotTorverex; }
        }
    }
}
