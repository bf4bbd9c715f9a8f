using System;
using System.Text;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
    /// <summary>
    /// The MessageHandler for the "general command" message.
    /// </summary>
    internal class CommandMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The identifier of the message.
        /// </summary>
        public string MessageIdentifier => "cmd:";

        /// <summary>
        /// Initializes a new instance of <see cref="CommandMessageHandler"/>.
        /// </summary>
        public CommandMessageHandler()
        {

        }

        /// <summary>
        /// Handles the "general command" message.
        /// </summary>
        /// <param name="message">A byte array containing the message data.</param>
        /// <param name="observer">The observer that handles a new "general command" message.</param>
        /// <returns></returns>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!ParseMessage(message))
            {
                return false;
            }

            // Commands are forwarded without any IsDatabaseManaged check, unlike new and delete.
            observer.OnObjectCommand(ObjectIdentifier, Command);
            return true;
        }

        /// <summary>
        /// The length of the object identifier part of the message.
        /// </summary>
        public int ObjectIdentifierLength
        {
            get;
            private set;
        }

        /// <summary>
        /// The length of the command part of the message.
        /// </summary>
        public int CommandLength
        {
            get;
            private set;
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
        /// The command.
        /// </summary>
        public string Command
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
            // The 12 header bytes are a 4-byte prefix followed by two Int32 lengths at offsets 4
            // and 8.
            if (message.Length < 12 /*Prefixes*/)
            {
                return false;
            }
            ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            CommandLength = BitConverter.ToInt32(message, 8);
            // The check uses a long and covers the header plus one separator. With lengths 5 and
            // 3, at least 21 bytes are needed.
            if (ObjectIdentifierLength < 0 || CommandLength < 0 ||
                13L /*Prefixes, +-sign*/ + ObjectIdentifierLength + CommandLength > message.Length)
            {
                return false;
            }
            const int offsetObjectIdentifier = 12 /*Prefixes*/;
            ObjectIdentifier = Encoding.UTF8.GetString(message, offsetObjectIdentifier, ObjectIdentifierLength);
            const int offsetCommand = 12 /*Prefixes*/ + 1 /*+-sign*/;
            // The command starts after the object identifier and one separator byte. With object
            // length 5 that is offset 18.
            Command = Encoding.UTF8.GetString(message, offsetCommand + ObjectIdentifierLength, CommandLength);
            return true;
        }
    }
}
