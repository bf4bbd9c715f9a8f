namespace Torverex.Base.Utils
{
    /// <summary>
    /// Describes the kind of change made to a list.
    /// </summary>
    public enum ListAction
    {
        Add,
        Remove,
        Change,
        Clear
    }
}
