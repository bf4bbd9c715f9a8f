using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torverex.Content.Model;

/// <summary>
/// Provides information about changes in an item collection.
/// </summary>
public class ItemCollectionEventArgs<TItemType> : EventArgs
{
    private readonly ReadOnlyCollection<TItemType> _affectedItems;

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemCollectionEventArgs{TItemType}"/> class.
    /// </summary>
    /// <param name="affectedItems">The affected items.</param>
    public ItemCollectionEventArgs(IEnumerable<TItemType> affectedItems)
    {
        // The items are copied once, so later changes to the source sequence never show in Items;
        // a null sequence throws ArgumentNullException.
        _affectedItems = new List<TItemType>(affectedItems).AsReadOnly();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemCollectionEventArgs{TItemType}"/> class.
    /// </summary>
    /// <param name="affectedItems">The affected items.</param>
    public ItemCollectionEventArgs(ReadOnlyCollection<TItemType> affectedItems)
    {
        // The given wrapper is kept without copying, so Items reflects later changes to the list
        // it wraps.
        _affectedItems = affectedItems;
    }

    /// <summary>
    /// Gets the affected items.
    /// </summary>
    public ReadOnlyCollection<TItemType> Items
    {
        get { return _affectedItems; }
    }
}
