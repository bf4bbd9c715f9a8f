/*
 * Decodes a new-object message into a type name and an identifier and reports them through
 * OnObjectCreated when the observer is database managed. HandleMessage calls DecodeMessage first,
 * which stores the decoded parts in the handler's properties, then reads them back.
 */
namespace Torverex.Sympholight.RedisKeyValueStore.Redis.MessageHandler
{
    using System;
    using System.Text;

    using Contracts.Internal.PublishSubscribe;

    internal sealed class NewObjectMessageHandler : IMessageHandler
    {
        #region Fields

        private Int32 typeLength;
        private Int32 identifierLength;
        private String type;
        private String identifier;

        #endregion // Fields

        #region Public properties

        public string MessageIdentifier {
            get {
                return ("NewObject");
            }
        }

        public bool HandleMessage(
            Byte[] message,
            IRepositorySubscriptionObserver observer
        ) {
            Boolean result = this.DecodeMessage(message);
            if ( !result ) {
                return (result);
            }

            // An observer that is not database managed is skipped, yet the method still returns
            // true, so true here means only a successful decode.
            if ( observer.IsDatabaseManaged ) {
                observer.OnObjectCreated(
                    this.Type,
                    this.Identifier);
            }

            return (true);
        }

        #endregion // Public properties

        #region Private methods

        private Boolean DecodeMessage(
            Byte[] message
        ) {
            // Twelve bytes hold three Int32 slots. Offset 0 is not read, and offsets 4 and 8 give
            // the type and identifier lengths.
            if ( message == null || message.Length < 12 ) {
                return (false);
            }

            this.TypeLength = BitConverter.ToInt32(
                message,
                4);
            this.IdentifierLength = BitConverter.ToInt32(
                message,
                8);

            // The type name starts at 12, and one separator byte precedes the identifier. For
            // lengths 4 and 6, the type sits at 12 to 15, the separator at 16 and the identifier
            // at 17 to 22, so at least 13 + 10 = 23 bytes are needed. The sum is taken in Int64 to
            // avoid overflow.
            if ( this.TypeLength < 0
                || this.IdentifierLength < 0
                || 13L + this.TypeLength + this.IdentifierLength > message.Length ) {
                return (false);
            }

            this.Type = Encoding.UTF8.GetString(
                message,
                12,
                this.TypeLength);

            this.Identifier = Encoding.UTF8.GetString(
                message,
                13 + this.TypeLength + 0,
                this.IdentifierLength);

            return (true);
        }

        #endregion // Private methods

        #region Private Properties

        public Int32 TypeLength {
            get {
                return typeLength;
            }
            private set {
                typeLength = value;
            }
        }

        public Int32 IdentifierLength {
            get {
                return identifierLength;
            }
            private set {
                identifierLength = value;
            }
        }

        public String Type {
            get {
                return type;
            }
            private set {
                type = value;
            }
        }

        public String Identifier {
            get {
                return identifier;
            }
            private set {
                identifier = value;
            }
        }

        #endregion // Private Properties
    }
}
