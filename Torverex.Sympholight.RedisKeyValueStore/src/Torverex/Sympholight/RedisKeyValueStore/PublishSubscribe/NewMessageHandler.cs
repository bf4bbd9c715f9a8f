using System;
using System.Text;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
    /// <summary>
    /// The MessageHandler for the "new item" message.
    /// </summary>
    internal class NewMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The identifier of the message.
        /// </summary>
        public string MessageIdentifier => "new:";

        /// <summary>
        /// Initializes a new instance of <see cref="NewMessageHandler"/>.
        /// </summary>
        public NewMessageHandler()
        {

        }

        /// <summary>
        /// Handles the "new item" message.
        /// </summary>
        /// <param name="message">A byte array containing the message data.</param>
        /// <param name="observer">The observer that handles a new "new item" message.</param>
        /// <returns></returns>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!ParseMessage(message))
            {
                return false;
            }

            // A parse that succeeds returns true even when the observer is not database-managed
            // and nothing is forwarded. This differs from delete.
            if (observer.IsDatabaseManaged)
            {
                observer.OnObjectCreated(Type, Identifier);
            }
            return true;
        }

        /// <summary>
        /// The length of the type part of the message.
        /// </summary>
        public int TypeLength
        {
            get;
            private set;
        }

        /// <summary>
        /// The length of the identifier part of the message.
        /// </summary>
        public int IdentifierLength
        {
            get;
            private set;
        }

        /// <summary>
        /// The type.
        /// </summary>
        public string Type
        {
            get;
            private set;
        }

        /// <summary>
        /// The object identifier.
        /// </summary>
        public string Identifier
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
            if (message.Length < 12 /*Prefixes*/)
            {
                return false;
            }
            TypeLength = BitConverter.ToInt32(message, 4);
            IdentifierLength = BitConverter.ToInt32(message, 8);
            // The check uses a long and covers the header plus one separator. With type length 4
            // and identifier length 8, at least 25 bytes are needed.
            if (TypeLength < 0 || IdentifierLength < 0 ||
                13L /*Prefixes, -sign*/ + TypeLength + IdentifierLength > message.Length)
            {
                return false;
            }
            const int offsetType = 12 /*Prefixes*/;
            Type = Encoding.UTF8.GetString(message, offsetType, TypeLength);
            const int offsetIdentifier = 12 /*Prefixes*/ + 1 /*-sign*/;
            // The identifier follows the type and one separator. With type length 4 that is offset
            // 17.
            Identifier = Encoding.UTF8.GetString(message, offsetIdentifier + TypeLength, IdentifierLength);
            return true;
        }
    }
}
