/*
 * Holds a pub/sub channel name exactly as given, with no checks, behind the IPubSubChannel
 * interface.
 */
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.Interprocess.RedisKeyValueStore
{
    internal class PubSubChannel : IPubSubChannel
    {
        private readonly string name;

        public PubSubChannel(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }
    }
}
