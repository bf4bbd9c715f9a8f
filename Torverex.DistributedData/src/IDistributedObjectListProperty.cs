using System.Collections.Generic;

namespace Torverex.DistributedData
{
    /// <summary>
    /// A property of a distributed object containing an unsorted list of values that is kept synchronized via Distributed Data.
    /// </summary>
    /// <typeparam name="TValueType">The type of the list values.</typeparam>
    public interface IDistributedObjectListProperty<TValueType>
    {
        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the object owning the property.
        /// </summary>
        DistributedObject Owner { get; }

        /// <summary>
        /// Gets the current list contents.
        /// </summary>
        IReadOnlyCollection<TValueType> Value { get; }

        /// <summary>
        /// Sets the list contents to be published with the next commit.
        /// </summary>
        /// <param name="newList">The new list contents.</param>
        void UpdateValue(IEnumerable<TValueType> newList);
    }
}
