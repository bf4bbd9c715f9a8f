using System;
using System.Text;

using Torverex.Contracts.Internal.PublishSubscribe;

namespace A
{
    /// <summary>
    /// Handling related to object creation.
    /// </summary>
    internal class NewMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The type length.
        /// </summary>
        private int typeLength;
        private int identifierLength;

        /// <summary>
        /// The type.
        /// </summary>
        private string type;

        /// <summary>
        /// The identifier.
        /// </summary>
        private string identifier;

        /// <summary>
        /// Gets the message identifier.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        public string MessageIdentifier { get; } = "objT.";

        /// <summary>
        /// Handles the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="observer">The observer.</param>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!this.ParseMessage(message))
            {
                return false;
            }

            if (observer.IsDatabaseManaged)
            {
                observer.OnObjectCreated(this.Type, this.Identifier);
            }

            return true;
        }

        /// <summary>
        /// Performs the actions.
        /// </summary>
        /// <param name="receivedValue">The received value.</param>
        /// <returns>true if message was read properly; false otherwise.</returns>
        private bool ParseMessage(byte[] receivedValue)
        {
            if (receivedValue == null || receivedValue.Length < 12)
            {
                return false;
            }

            this.TypeLength = BitConverter.ToInt32(receivedValue, 4);
            this.IdentifierLength = BitConverter.ToInt32(receivedValue, 8);

            if (this.TypeLength < 0 || this.TypeLength > receivedValue.Length - 12)
            {
                return false;
            }

            if (this.IdentifierLength < 0 || this.IdentifierLength > receivedValue.Length - 13 - this.TypeLength)
            {
                return false;
            }

            this.Type = Encoding.UTF8.GetString(receivedValue, 12, this.TypeLength);
            this.Identifier = Encoding.UTF8.GetString(receivedValue, 13 + this.TypeLength, this.IdentifierLength);

            return true;
        }

        /// <summary>
        /// Gets the type length.
        /// </summary>
        /// <value>
        /// The type length.
        /// </value>
        public int TypeLength
        {
            get
            {
                return this.typeLength;
            }

            private set
            {
                this.typeLength = value;
            }
        }

        /// <summary>
        /// Gets the identifier length.
        /// </summary>
        /// <value>
        /// The identifier length.
        /// </value>
        public int IdentifierLength
        {
            get
            {
                return this.identifierLength;
            }

            private set
            {
                this.identifierLength = value;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type
        {
            get
            {
                return this.type;
            }

            private set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Identifier
        {
            get
            {
                return this.identifier;
            }

            private set
            {
                this.identifier = value;
            }
        }
    }
}
