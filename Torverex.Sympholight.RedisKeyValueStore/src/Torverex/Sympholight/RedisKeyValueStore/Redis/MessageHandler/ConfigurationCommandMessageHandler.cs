/*
 * Decodes an object-command message into an object identifier and a command string and passes both
 * to the observer's OnObjectCommand. HandleMessage calls DecodeMessage first, which stores the
 * decoded parts in the handler's properties, then reads them back for the observer call.
 */
namespace Torverex.Sympholight.RedisKeyValueStore.Redis.MessageHandler
{
    using System;
    using System.Text;

    using Contracts.Internal.PublishSubscribe;

    internal sealed class ConfigurationCommandMessageHandler : IMessageHandler
    {
        #region Fields

        private string _objectIdentifier;
        private String _command;

        #endregion // Fields

        #region Public Properties

        public string MessageIdentifier {
            get {
                return ("ReceiveBroadcastMessage");
            }
        }

        #endregion // Public Properties

        #region Public Methods

        public Boolean HandleMessage(
            Byte[] message,
            IRepositorySubscriptionObserver observer
        ) {
            Boolean result = this.DecodeMessage(message);
            if (!result) {
                return (result);
            }

            // Reached only after a successful decode, so both properties hold the current
            // message's strings.
            observer.OnObjectCommand(
                this.ObjectIdentifier,
                this.Command);
            return (true);
        }

        #endregion // Public Methods

        #region Priate Methods

        /// <summary>
        /// Reads contents of the message that is the result of publishing an object command.
        /// </summary>
        /// <returns><see langword="true" /> if message is successfully decoded; otherwise <see langword="false" />.</returns>
        private Boolean DecodeMessage(
            Byte[] message
        ) {
            // Twelve bytes hold three Int32 slots. Offset 0 is not read, and offsets 4 and 8 give
            // the object identifier and command lengths.
            if ( message == null || message.Length < 12 ) {
                return (false);
            }

            this.ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            this.CommandLength = BitConverter.ToInt32(message, 8);

            // The object identifier starts at 12 and is followed by one separator byte before the
            // command. For lengths 5 and 3, the identifier sits at 12 to 16, the separator at 17
            // and the command at 18 to 20, so at least 13 + 8 = 21 bytes are needed. The sum is
            // taken in Int64 to avoid overflow.
            if ( this.ObjectIdentifierLength < 0
                || this.CommandLength < 0
                || 13L + this.ObjectIdentifierLength + this.CommandLength > message.Length ) {
                return (false);
            }

            this.ObjectIdentifier = Encoding.UTF8.GetString(
                message,
                12,
                this.ObjectIdentifierLength);

            this.Command = Encoding.UTF8.GetString(
                message,
                13 + this.ObjectIdentifierLength + 0,
                this.CommandLength);

            return (true);
        }

        #endregion // Private Methods

        #region Private Properties

        public Int32 ObjectIdentifierLength { get; private set; }

        public Int32 CommandLength { get; private set; }

        public String ObjectIdentifier {
            get {
                return _objectIdentifier;
            }
            private set {
                _objectIdentifier = value;
            }
        }

        public String Command {
            get {
                return (_command);
            }
            private set {
                _command = value;
            }
        }

        #endregion // Private Properties
    }
}
