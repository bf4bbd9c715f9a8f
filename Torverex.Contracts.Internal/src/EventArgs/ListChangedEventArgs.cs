using System.Collections.Generic;

namespace Torverex.Contracts.Internal.EventArgs
{
    /// <summary>
    /// Reports a change of a list: the items taken out, the items put in and the kind of change.
    /// Either item list may be null when the change has none.
    /// </summary>
    /// <typeparam name="TItemType">The type of the list items.</typeparam>
    public sealed class ListChangedEventArgs<TItemType> : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListChangedEventArgs{TItemType}"/> class.
        /// </summary>
        /// <param name="oldItems">The items removed or replaced, or null.</param>
        /// <param name="newItems">The items added or changed, or null.</param>
        /// <param name="action">The kind of change.</param>
        public ListChangedEventArgs( IList<TItemType> oldItems, IList<TItemType> newItems, ListAction action )
        {
            OldItems = oldItems;
            NewItems = newItems;
            Action = action;
        }

        /// <summary>
        /// Gets the items removed or replaced, or null.
        /// </summary>
        public IList<TItemType> OldItems { get; }

        /// <summary>
        /// Gets the items added or changed, or null.
        /// </summary>
        public IList<TItemType> NewItems { get; }

        /// <summary>
        /// Gets the kind of change.
        /// </summary>
        public ListAction Action { get; }
    }
}
