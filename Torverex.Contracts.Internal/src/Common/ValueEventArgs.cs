using System;

namespace Torverex.Contracts.Internal.Common
{
    /// <summary>
    /// This class is a general wrapper to pass any value to an event subscriber.
    /// </summary>
    /// <typeparam name="TValueType">The type of the value to wrap.</typeparam>
    public sealed class ValueEventArgs<TValueType> : System.EventArgs
    {
        /// <summary>
        /// Assigned once in the constructor; the setter is private, so subscribers cannot replace
        /// it.
        /// </summary>
        private TValueType _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueEventArgs{TValueType}"/> class.
        /// </summary>
        /// <param name="value">The value to pass to the event subscriber.</param>
        public ValueEventArgs( TValueType value )
        {
            // Stored as given; for reference types subscribers share the same instance.
            Value = value;
        }

        /// <summary>
        /// Gets the appointed value of this event.
        /// </summary>
        public TValueType Value
        {
            get { return _value; }
            private set { _value = value; }
        }
    }
}
