namespace Torverex.Devices.Repository
{
    /// <summary>
    ///     The type names under which controllers are stored: the names the system model observer creates them by.
    /// </summary>
    public static class ControllerTypes
    {
        public const string ButlerController = "butlerclassic";

        public const string ButlerProController = "butlerpro";

        public const string ButlerProEpixController = "butlerproenhancedpixel";

        public const string ButlerS2Controller = "butlers2";

        public const string ButlerXtController = "butlerxt";

        public const string ButlerXt2Controller = "butlerxt2";

        public const string Eth2DaliController = "eth2dali";

        public const string SymplBrisaBexler = "symplnode";

        public const string SymplEpixController = "symplepix";

        public const string SymplDmxProController = "symplprodmx";

        public const string SymplEpixProController = "symplproepix";
    }
}
