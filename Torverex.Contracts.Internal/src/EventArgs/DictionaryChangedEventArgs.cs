namespace Torverex.Contracts.Internal.EventArgs
{
    /// <summary>
    /// Reports a changed entry of a dictionary with its key and both values.
    /// </summary>
    /// <typeparam name="TKeyType">The type of the keys.</typeparam>
    /// <typeparam name="TValueType">The type of the values.</typeparam>
    public sealed class DictionaryChangedEventArgs<TKeyType, TValueType> : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DictionaryChangedEventArgs{TKeyType, TValueType}"/> class.
        /// </summary>
        /// <param name="key">The key of the changed entry.</param>
        /// <param name="oldValue">The value before the change.</param>
        /// <param name="newValue">The value after the change.</param>
        public DictionaryChangedEventArgs( TKeyType key, TValueType oldValue, TValueType newValue )
        {
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Gets the key of the changed entry.
        /// </summary>
        public TKeyType Key { get; }

        /// <summary>
        /// Gets the value before the change.
        /// </summary>
        public TValueType OldValue { get; }

        /// <summary>
        /// Gets the value after the change.
        /// </summary>
        public TValueType NewValue { get; }
    }
}
