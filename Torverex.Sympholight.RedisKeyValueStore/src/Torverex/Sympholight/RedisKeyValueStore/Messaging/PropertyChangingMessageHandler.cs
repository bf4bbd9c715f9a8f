/*
 * Decodes a binary property-changing message and tells a repository observer either that a
 * property is about to take a new value or, when the message carries no value type, that the
 * property is being deleted. HandleMessage depends on ExtractMessageStructure having filled this
 * instance's properties first, and those parsed identifiers, type and value stay there until the
 * next message overwrites them. The injected ITypeAnalyzer decides which type characters are
 * accepted and turns the trailing bytes into a typed value.
 */
using System;
using A;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace Torverex.Sympholight.RedisKeyValueStore.Messaging
{
    /// <summary>
    /// IMessageHandler class for "PROPERTY_CHANGING" messages.
    /// </summary>
    internal sealed class PropertyChangingMessageHandler : IMessageHandler
    {
        /// <summary>
        /// Creates a new instance of the PropertyChangingMessageHandler class.
        /// </summary>
        /// <param name="typeAnalyzer">The ITypeAnalyzer used to interpret a message's content.</param>
        public PropertyChangingMessageHandler(ITypeAnalyzer typeAnalyzer, ILog logger)
        {
            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(UMM.K(30428));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(UMM.K(7239));
            }

            _typeAnalyzer = typeAnalyzer;
            _logger = logger;
        }

        #region IMessageHandler Members

        /// <summary>
        /// The identifier of the message that this message handler can handle.
        /// </summary>
        public string MessageIdentifier => UMM.K(31151);

        /// <summary>
        /// Called when the specified message is handled.
        /// </summary>
        /// <param name="message">The message to be handled.</param>
        /// <param name="observer">The IRepositorySubscriptionObserver to be affected based on the contents of the message.</param>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!ExtractMessageStructure(message))
            {
                return false;
            }

            // A null Type is the analyzer's valueless case and is reported as a deletion; this
            // check has to stay ahead of the typed branches, which would all fail for null and
            // return false.
            if (Type == null)
            {
                observer.OnPropertyDeleting(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier);
                return true;
            }

            // Each typed branch calls the matching OnPropertyChanging overload only when both Type
            // and the boxed Value's runtime type agree.
            if (Type == typeof(string))
            {
                var valueAsString = Value as string;

                if (valueAsString != null)
                {
                    observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, valueAsString);
                    return true;
                }
            }

            if (Type == typeof(bool))
            {
                var value = Value;
                if (value is bool)
                {
                    var valueAsBool = (bool)value;

                    observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, valueAsBool);
                    return true;
                }
            }

            if (Type == typeof(double))
            {
                var value = Value;
                if (value is double)
                {
                    var valueAsDouble = (double)value;

                    observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, valueAsDouble);
                    return true;
                }
            }

            if (Type == typeof(long))
            {
                var value = Value;
                if (value is long)
                {
                    var valueAsLong = (long)value;

                    observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, valueAsLong);
                    return true;
                }
            }

            if (Type == typeof(byte[]))
            {
                var valueAsByteArray = Value as byte[];

                if (valueAsByteArray != null)
                {
                    observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, valueAsByteArray);
                    return true;
                }
            }

            // Reached when Type has no branch or the value does not match it; the observer is not
            // notified.
            return false;
        }

        #endregion IMessageHandler Members

        /// <summary>
        /// Extracts the identifiers, type and value that are contained within the specified message.
        /// </summary>
        /// <param name="message">The raw message bytes.</param>
        private bool ExtractMessageStructure(byte[] message)
        {
            // Anything under 16 bytes cannot hold the three Int32 length fields read at offsets 4,
            // 8 and 12 in the machine's byte order.
            if (message == null || message.Length < 16)
            {
                return false;
            }

            ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            NamespaceIdentifierLength = BitConverter.ToInt32(message, 8);
            PropertyIdentifierLength = BitConverter.ToInt32(message, 12);

            // The minimum size is 16 header bytes, one separator after each identifier and the
            // type character, summed in long so huge lengths cannot wrap. For lengths 5, 0 and 2
            // that is 27 bytes, the type character sits at 19 + 7 = 26 and the value starts at 27.
            if (ObjectIdentifierLength < 0 || NamespaceIdentifierLength < 0 || PropertyIdentifierLength < 0 ||
                20L + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength > message.Length)
            {
                return false;
            }

            ObjectIdentifier = System.Text.Encoding.UTF8.GetString(message, 16, ObjectIdentifierLength);
            // Offsets skip the earlier identifiers plus one separator byte each: a 5-byte object
            // identifier puts the namespace at 17 + 5 = 22.
            NamespaceIdentifier = System.Text.Encoding.UTF8.GetString(message, 17 + ObjectIdentifierLength, NamespaceIdentifierLength);
            PropertyIdentifier = System.Text.Encoding.UTF8.GetString(message, 18 + ObjectIdentifierLength + NamespaceIdentifierLength, PropertyIdentifierLength);

            var typeCharacter = System.Text.Encoding.UTF8.GetChars(message, 19 + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength, 1)[0];

            if (!_typeAnalyzer.IsValidType(typeCharacter))
            {
                // The message is dropped with a warning; the identifiers parsed above remain in
                // the properties.
                _logger.Warn(string.Format(UMM.K(31160), typeCharacter));
                return false;
            }

            object value;
            // The value runs from just after the type character to the end of the message;
            // exceptions from the analyzer are not caught here.
            var type = _typeAnalyzer.GetType(typeCharacter, message, 19 + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength + 1, out value);

            Type = type;
            Value = value;

            return true;
        }

        /// <summary>
        /// Results of the last parse; only ExtractMessageStructure sets them.
        /// </summary>
        public int ObjectIdentifierLength { get; private set; }
        public int NamespaceIdentifierLength { get; private set; }
        public int PropertyIdentifierLength { get; private set; }
        public string NamespaceIdentifier { get; private set; }
        public string ObjectIdentifier { get; private set; }
        public string PropertyIdentifier { get; private set; }
        public Type Type { get; private set; }
        public object Value { get; private set; }

        private readonly ITypeAnalyzer _typeAnalyzer;
        private readonly ILog _logger;
    }
}
