using System.Text;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
    /// <summary>
    /// The MessageHandler for the "delete item" message.
    /// </summary>
    internal class DeleteMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The identifier of the message.
        /// </summary>
        public string MessageIdentifier => "del:";

        /// <summary>
        /// Initializes a new instance of <see cref="DeleteMessageHandler"/>.
        /// </summary>
        public DeleteMessageHandler()
        {

        }

        /// <summary>
        /// Handles the "delete item" message.
        /// </summary>
        /// <param name="message">A byte array containing the message data.</param>
        /// <param name="observer">The observer that handles a new "delete item" message.</param>
        /// <returns></returns>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!ParseMessage(message))
            {
                return false;
            }

            // The object is parsed first, but it is forwarded only to database-managed observers.
            // Otherwise the method returns false.
            if (observer.IsDatabaseManaged)
            {
                observer.OnObjectDeleted(ObjectIdentifier);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The object identifier.
        /// </summary>
        public string ObjectIdentifier
        {
            get;
            private set;
        }

        /// <summary>
        /// Parses the byte array message.
        /// </summary>
        /// <param name="message">A byte array containing the message data.</param>
        /// <returns></returns>
        private bool ParseMessage(byte[] message)
        {
            // Four prefix bytes alone give an empty identifier, so at least one more byte is
            // required.
            if (message.Length <= 4)
            {
                // We need the length of the message
                return false;
            }
            const int offset = 4 /*Prefixes*/;
            // The whole remainder after the prefix is taken as the identifier, with no length
            // field.
            ObjectIdentifier = Encoding.UTF8.GetString(message, offset, message.Length - offset);
            return true;
        }
    }
}
