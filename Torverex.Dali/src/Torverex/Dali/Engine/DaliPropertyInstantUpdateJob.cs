/*
 * Bundles an instant-update kind with its untyped value, both supplied by the constructor.
 */
namespace Torverex.Dali.Engine
{
    internal class DaliPropertyInstantUpdateJob
    {
        internal readonly object Value;
        /// <summary>
        /// Not readonly, unlike Value, so it can change after construction.
        /// </summary>
        internal DaliBaseProperty.InstantUpdateType UpdateType;

        internal DaliPropertyInstantUpdateJob(DaliBaseProperty.InstantUpdateType updateType, object value)
        {
            UpdateType = updateType;
            Value = value;
        }
    }
}
