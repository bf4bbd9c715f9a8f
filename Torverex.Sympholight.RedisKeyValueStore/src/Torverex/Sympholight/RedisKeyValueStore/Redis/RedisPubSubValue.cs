using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
    /// <summary>
    /// A PublishSubscribe Value for Redis.
    /// </summary>
    internal class RedisPubSubValue : IPubSubValue
    {
        /// <summary>
        /// Initialize a new instance of <see cref="RedisPubSubValue"/>.
        /// </summary>
        /// <param name="message">The message to publish.</param>
        public RedisPubSubValue(byte[] message)
        {
            // The array is stored as passed in. A caller that changes it later also changes
            // Message.
            Message = message;
        }

        /// <summary>
        /// Gets the message to publish.
        /// </summary>
        public byte[] Message
        {
            get;
        }
    }
}
