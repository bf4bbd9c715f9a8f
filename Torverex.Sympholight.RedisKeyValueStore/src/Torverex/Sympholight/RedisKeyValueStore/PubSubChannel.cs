/*
 * Holds a channel name, fixed when constructed and returned by Name; subscription callbacks get
 * one built from the channel each incoming message arrived on.
 */
using Torverex.Contracts.Internal.PublishSubscribe;


namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <inheritdoc />
    internal sealed class PubSubChannel : IPubSubChannel
    {
        private readonly string _channel;

        public PubSubChannel(string channel)
        {
            _channel = channel;
        }

        /// <inheritdoc />
        public string Name
        {
            get { return _channel; }
        }
    }
}
