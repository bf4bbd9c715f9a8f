using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
    /// <summary>
    /// A Channel for Redis PublishSubscribe.
    /// </summary>
    internal class RedisPubSubChannel : IPubSubChannel
    {
        /// <summary>
        /// Initialize a new instance of <see cref="RedisPubSubChannel"/>.
        /// </summary>
        /// <param name="name">The name of the channel</param>
        public RedisPubSubChannel(string name)
        {
            // The name may be null. Subscribe and Unsubscribe reject a null or empty name.
            Name = name;
        }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name
        {
            get;
        }
    }
}
