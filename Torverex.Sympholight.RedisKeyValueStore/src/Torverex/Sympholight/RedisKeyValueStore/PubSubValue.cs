/*
 * Holds the raw bytes of one published message, set once in the constructor and returned as the
 * same array by Message; subscription callbacks get one per message.
 */
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <inheritdoc />
    internal sealed class PubSubValue : IPubSubValue
    {
        private readonly byte[] _message;

        public PubSubValue(byte[] message)
        {
            _message = message;
        }

        /// <inheritdoc />
        public byte[] Message
        {
            get { return _message; }
        }
    }
}
