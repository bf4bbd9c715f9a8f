/*
 * Lists three kinds of change: Add, Remove and Change.
 */
namespace Torverex.Contracts.Internal
{
    public enum ChangeAction
    {
        Add,
        Remove,
        Change
    }
}
