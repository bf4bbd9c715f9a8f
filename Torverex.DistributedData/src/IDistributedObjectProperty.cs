namespace Torverex.DistributedData
{
    /// <summary>
    /// A property of a distributed object whose value is kept synchronized via Distributed Data.
    /// </summary>
    /// <typeparam name="TValueType">The type of the property value.</typeparam>
    public interface IDistributedObjectProperty<TValueType>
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
        /// Gets the current value or sets the value to be published with the next commit.
        /// </summary>
        TValueType Value { get; set; }
    }
}
