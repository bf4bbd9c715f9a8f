/*
 * Parses a binary delete-value message into identifiers, a type and a value, then tells a
 * repository observer that this value is being deleted. HandleMessage runs ExtractMessageStructure
 * first, which stores everything it reads in this instance's properties, and then reads those
 * properties back to pick the observer overload for the decoded type. The injected ITypeAnalyzer
 * accepts or rejects the type character and turns the trailing bytes into a typed value. Each call
 * overwrites the properties left by the previous message.
 */
using System;
using A;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace Torverex.Sympholight.RedisKeyValueStore.Messaging
{
    /// <summary>
    /// IMessageHandler for "DELETE_VALUE" messages.
    /// </summary>
    internal sealed class DeleteValueMessageHandler : IMessageHandler
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of the DeleteValueMessageHandler class.
        /// </summary>
        /// <param name="typeAnalyzer">The <see cref="ITypeAnalyzer"/> used to determine the type of a value contained within a message.</param>
        /// <param name="logger">The <see cref="ILog"/> for traditional (non-performance) logging.</param>
        public DeleteValueMessageHandler(ITypeAnalyzer typeAnalyzer, ILog logger)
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

        #endregion Constructor

        #region IMessageHandler Members

        /// <summary>
        /// The identifier of the message that this message handler can handle.
        /// </summary>
        public string MessageIdentifier => UMM.K(30630);

        /// <summary>
        /// Called when the specified message is handled.
        /// </summary>
        /// <param name="message">The message to be handled.</param>
        /// <param name="observer">The IRepositorySubscriptionObserver to be affected based on the contents of the message.</param>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            // Parsing must come first because the type checks below read the properties it fills;
            // false means the message was too short, had a negative or oversized length, or
            // carried a type character the analyzer rejects.
            if (!ExtractMessageStructure(message))
            {
                return false;
            }

            // Each branch needs both the decoded Type and the boxed Value's runtime type to agree,
            // so a mismatch falls through to the next check.
            if (Type == typeof(string))
            {
                var valueAsString = Value as string;

                if (valueAsString != null)
                {
                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, valueAsString);
                    return true;
                }
            }

            if (Type == typeof(bool))
            {
                var value = Value;
                if (value is bool)
                {
                    var valueAsBool = (bool) value;

                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, valueAsBool);
                    return true;
                }
            }

            if (Type == typeof(double))
            {
                var value = Value;
                if (value is double)
                {
                    var valueAsDouble = (double) value;

                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, valueAsDouble);
                    return true;
                }
            }

            if (Type == typeof(long))
            {
                var value = Value;
                if (value is long)
                {
                    var valueAsLong = (long) value;

                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, valueAsLong);
                    return true;
                }
            }

            if (Type == typeof(byte[]))
            {
                var valueAsByteArray = Value as byte[];

                if (valueAsByteArray != null)
                {
                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, valueAsByteArray);
                    return true;
                }
            }

            // Reached for a null Type (the analyzer's valueless case), for a type with no branch,
            // or for a value that disagrees with Type; no observer method is called.
            return false;
        }

        #endregion IMessageHandler Members

        /// <summary>
        /// Bytes 4, 8 and 12 hold the three identifier lengths as Int32 in the machine's byte
        /// order, and the identifiers start at byte 16, each followed by one separator byte, then
        /// one type character and the value bytes; bytes 0 to 3 are not read here.
        /// </summary>
        public bool ExtractMessageStructure(byte[] message)
        {
            if (message == null || message.Length < 16)
            {
                return false;
            }

            ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            NamespaceIdentifierLength = BitConverter.ToInt32(message, 8);
            PropertyIdentifierLength = BitConverter.ToInt32(message, 12);

            // The 20 counts the 16 header bytes, three separator bytes and the type character, and
            // the sum is done in long so large lengths cannot wrap around. Example: lengths 3, 2
            // and 4 need at least 29 bytes, with the type character at index 28. If this check
            // fails, the length properties already hold the new values while the other properties
            // keep the previous message's.
            if (ObjectIdentifierLength < 0 || NamespaceIdentifierLength < 0 || PropertyIdentifierLength < 0 ||
                20L + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength > message.Length)
            {
                return false;
            }

            ObjectIdentifier = System.Text.Encoding.UTF8.GetString(message, 16, ObjectIdentifierLength);
            // Each offset skips the earlier identifiers plus one separator per identifier: with a
            // 3-byte object identifier the namespace starts at 17 + 3 = 20.
            NamespaceIdentifier = System.Text.Encoding.UTF8.GetString(message, 17 + ObjectIdentifierLength, NamespaceIdentifierLength);
            PropertySetIdentifier = System.Text.Encoding.UTF8.GetString(message, 18 + ObjectIdentifierLength + NamespaceIdentifierLength, PropertyIdentifierLength);

            var typeCharacter = System.Text.Encoding.UTF8.GetChars(message, 19 + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength, 1)[0];

            if (!_typeAnalyzer.IsValidType(typeCharacter))
            {
                _logger.Warn(string.Format(UMM.K(30639), typeCharacter));
                return false;
            }

            object value;
            // The value runs from just after the type character to the end of the message; an
            // exception thrown by the analyzer is not caught here.
            var type = _typeAnalyzer.GetType(typeCharacter, message, 19 + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength + 1, out value);

            Type = type;
            Value = value;

            return true;
        }

        /// <summary>
        /// The parts of the last message parsed by this instance; only ExtractMessageStructure sets
        /// them.
        /// </summary>
        public int ObjectIdentifierLength { get; private set; }
        public int NamespaceIdentifierLength { get; private set; }
        public int PropertyIdentifierLength { get; private set; }
        public string NamespaceIdentifier { get; private set; }
        public string ObjectIdentifier { get; private set; }
        public string PropertySetIdentifier { get; private set; }
        public Type Type { get; private set; }
        public object Value { get; private set; }

        private readonly ITypeAnalyzer _typeAnalyzer;
        private readonly ILog _logger;
    }
}
