using System;

namespace Torverex.Contracts.Internal.EventArgs
{
    /// <summary>
    /// Carries both values of a changed property, so handlers can undo state tied to the old value.
    /// </summary>
    /// <typeparam name="TValueType">The type of the changed value.</typeparam>
    public sealed class ValueChangedEventArgs<TValueType> : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueChangedEventArgs{TValueType}"/> class.
        /// </summary>
        /// <param name="oldValue">The value before the change.</param>
        /// <param name="newValue">The value after the change.</param>
        public ValueChangedEventArgs( TValueType oldValue, TValueType newValue )
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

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
