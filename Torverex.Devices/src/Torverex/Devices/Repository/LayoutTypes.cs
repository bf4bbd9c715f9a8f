namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     The type names under which layouts are stored; the same names the layout classes pass to their base.
    /// </summary>
    public static class LayoutTypes
    {
        public const string LAYOUT_2D = "Layout2D";

        public const string LAYOUT_3D = "Layout3D";
    }
}
