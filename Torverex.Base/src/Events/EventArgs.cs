/*
 * Provides three immutable EventArgs payloads: an old and a new value of a change, a single data
 * item of type T, and a message string. Each constructor stores its arguments in readonly fields,
 * which getter-only properties return unchanged.
 */
using System;

namespace Torverex.Base.Events
{
    public class AttributeChangedEventArgs<T> : EventArgs
    {
        #region fields

        private readonly T oldValue;
        private readonly T newValue;

        #endregion

        #region constructors and destructor

        /// <summary>
        /// Takes the new value first and the old one second. Because both have type T, passing them
        /// in the other order still compiles and silently swaps OldValue and NewValue.
        /// </summary>
        public AttributeChangedEventArgs(T newValue, T oldValue)
        {
            this.newValue = newValue;
            this.oldValue = oldValue;
        }

        #endregion

        #region properties

        public T OldValue => this.oldValue;

        public T NewValue => this.newValue;

        #endregion
    }

    public class DataEventArgs<T> : EventArgs
    {
        #region fields

        private readonly T data;

        #endregion

        #region constructors and destructor

        public DataEventArgs(T data)
        {
            this.data = data;
        }

        #endregion

        #region properties

        public T Data => this.data;

        #endregion
    }

    public class MessageEventAgrs : EventArgs
    {
        #region fields

        private readonly string message;

        #endregion

        #region constructors and destructor

        public MessageEventAgrs(string message)
        {
            this.message = message;
        }

        #endregion

        #region properties

        public string Message => this.message;

        #endregion
    }
}
