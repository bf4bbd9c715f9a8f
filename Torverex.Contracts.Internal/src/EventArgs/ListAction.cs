namespace Torverex.Contracts.Internal.EventArgs
{
    /// <summary>
    /// Describes the kind of change made to a list.
    /// </summary>
    public enum ListAction
    {
        Add,
        Remove,
        Change,
        Clear,

        /// <summary>
        /// The names of the listed items changed.
        /// </summary>
        DeviceNamesChanged,

        // Other names under which callers report the same kinds of change.
        Added = Add,
        AddRange = Add,
        Insert = Add,
        Removed = Remove,
        Delete = Remove,
        Modify = Change,
        Update = Change,
        Replace = Change,
        Reset = Clear
    }
}
