/*
 * Holds a pub/sub payload behind IPubSubValue as the byte array it was given, without copying it.
 */
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.Interprocess.RedisKeyValueStore
{
    internal class PubSubValue : IPubSubValue
    {
        private readonly byte[] message;

        public PubSubValue(byte[] message)
        {
            this.message = message;
        }

        public byte[] Message
        {
            get
            {
                return this.message;
            }
        }
    }
}
