/*
 * Decodes an object-deletion message into an object identifier and reports it through
 * OnObjectDeleted, but only to observers whose IsDatabaseManaged is true.
 */
namespace Torverex.Sympholight.RedisKeyValueStore.Redis.MessageHandler
{
    using System;
    using System.Text;

    using Contracts.Internal.PublishSubscribe;

    internal sealed class DeleteObjectMessageHandler : IMessageHandler
    {
        #region Fields

        private String objectIdentifier;

        #endregion // Fields

        #region Public Properties

        public string MessageIdentifier {
            get {
                return "DeleteObject";
            }
        }

        public Boolean HandleMessage(
            Byte[] message,
            IRepositorySubscriptionObserver observer
        ) {
            Boolean result = this.DecodeMessage(message);
            if ( !result ) {
                return (result);
            }

            // A decoded message for an observer that is not database managed also returns false,
            // so false does not always mean a malformed message.
            if ( observer.IsDatabaseManaged ) {
                observer.OnObjectDeleted(
                    this.ObjectIdentifier);
                return (true);
            }

            return (false);
        }

        #endregion //Public Properties

        private Boolean DecodeMessage(
            Byte[] message
        ) {
            // The first four bytes are skipped and everything after them is the object identifier,
            // so at least five bytes are needed; a five-byte message yields a one-byte identifier.
            if (message.Length <= 4) {
                return (false);
            }

            this.ObjectIdentifier = Encoding.UTF8.GetString (
                message,
                4,
                message.Length - 4);

            return (true);
        }

        #region Private Properties

        public String ObjectIdentifier {
            get {
                return objectIdentifier;
            }
            private set {
                objectIdentifier = value;
            }
        }

        #endregion // Private Properties
    }
}
