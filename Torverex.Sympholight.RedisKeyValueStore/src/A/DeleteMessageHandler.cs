using System.Text;

using Torverex.Contracts.Internal.PublishSubscribe;

namespace A
{
    /// <summary>
    /// Message handling relating to object deletion.
    /// </summary>
    internal class DeleteMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The object identifier.
        /// </summary>
        private string objectIdentifier;

        /// <summary>
        /// Gets the message identifier.
        /// This message identifier is fired when an object is deleted.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        public string MessageIdentifier => "objD.";

        /// <summary>
        /// Handles the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="observer">The observer.</param>
        /// <returns>
        /// <c>True</c> if the payload was read successfully, <c>false</c> otherwise.
        /// </returns>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!this.ParseMessage(message))
            {
                return false;
            }

            if (observer.IsDatabaseManaged)
            {
                observer.OnObjectDeleted(this.ObjectIdentifier);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Performs the actions.
        /// </summary>
        /// <param name="receivedValue">The received value.</param>
        /// <returns>true if the message could be read successfully; false if it was not well-formed.</returns>
        private bool ParseMessage(byte[] receivedValue)
        {
            if (receivedValue.Length <= 4)
            {
                // There should be an object identifier present, or recevieing this message makes no sense
                return false;
            }

            this.ObjectIdentifier = Encoding.UTF8.GetString(receivedValue, 4, receivedValue.Length - 4);
            return true;
        }

        /// <summary>
        /// Gets the object identifier.
        /// </summary>
        /// <value>
        /// The object identifier.
        /// </value>
        public string ObjectIdentifier
        {
            get
            {
                return this.objectIdentifier;
            }

            private set
            {
                this.objectIdentifier = value;
            }
        }
    }
}
