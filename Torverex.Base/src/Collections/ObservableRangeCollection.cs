using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Torverex.Base.Collections
{
    /// <summary>
    /// Observable collection that changes whole ranges at once and then raises a single Reset
    /// notification instead of one notification per item.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public ObservableRangeCollection()
        {
        }

        /// <summary>
        /// Removes every item of the given range that the collection holds.
        /// </summary>
        /// <param name="collection">The items to remove.</param>
        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            CheckReentrancy();
            foreach (T item in collection)
            {
                Items.Remove(item);
            }

            OnCollectionReset();
        }

        /// <summary>
        /// Replaces all items of the collection by the given range.
        /// </summary>
        /// <param name="collection">The new items.</param>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            CheckReentrancy();
            Items.Clear();
            foreach (T item in collection)
            {
                Items.Add(item);
            }

            OnCollectionReset();
        }

        private void OnCollectionReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
