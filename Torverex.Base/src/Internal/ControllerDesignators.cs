namespace Torverex.Base.Internal
{
    /// <summary>
    /// Names under which the controllers are kept in the key-value store.
    /// </summary>
    public static class ControllerDesignators
    {
        /// <summary>
        /// The repository identifier of the controllers; also the last part of their property namespace.
        /// </summary>
        public const string ControllerDesignator = "Controller";
    }
}
