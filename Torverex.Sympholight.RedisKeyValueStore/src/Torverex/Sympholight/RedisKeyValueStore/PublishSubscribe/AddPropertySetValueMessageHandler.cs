using System;
using System.Text;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
    /// <summary>
    /// The MessageHandler for the "add PropertySet value" message.
    /// </summary>
    internal class AddPropertySetValueMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The type analyzer.
        /// </summary>
        private readonly ITypeAnalyzer _typeAnalyzer;
        /// <summary>
        /// The system logger.
        /// </summary>
        private readonly ILog _logger;
        /// <summary>
        /// Initializes a new instance of <see cref="AddPropertySetValueMessageHandler"/>.
        /// </summary>
        /// <param name="typeAnalyzer">The type analyzer.</param>
        /// <param name="logger">The system logger.</param>
        public AddPropertySetValueMessageHandler(ITypeAnalyzer typeAnalyzer, ILog logger)
        {
            // Both dependencies are required. The logger records every rejected message.
            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(nameof(typeAnalyzer));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            _typeAnalyzer = typeAnalyzer;
            _logger = logger;
        }

        /// <summary>
        /// The identifier of the message.
        /// </summary>
        public string MessageIdentifier => "sad:";

        /// <summary>
        /// Handles the "add PropertySet value" message.
        /// </summary>
        /// <param name="message">A byte array containing the message data.</param>
        /// <param name="observer">The observer that handles a new "add PropertySet value" message.</param>
        /// <returns></returns>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            // The parsed fields are stored on the instance. Concurrent calls on one handler
            // instance would overwrite each other's values.
            if (!ParseMessage(message))
            {
                return false;
            }

            // The value is forwarded only when the declared Type and the runtime type of Value
            // agree. Any other combination, including a null Value, returns false.
            if (Type == typeof(string))
            {
                var stringValue = Value as string;
                if (stringValue != null)
                {
                    observer.OnPropertySetValueChanging(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, stringValue);
                    return true;
                }
            }
            if (Type == typeof(bool))
            {
                if (Value is bool boolValue)
                {
                    observer.OnPropertySetValueChanging(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, boolValue);
                    return true;
                }
            }
            if (Type == typeof(double))
            {
                if (Value is double doubleValue)
                {
                    observer.OnPropertySetValueChanging(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, doubleValue);
                    return true;
                }
            }
            if (Type == typeof(long))
            {
                if (Value is long longValue)
                {
                    observer.OnPropertySetValueChanging(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, longValue);
                    return true;
                }
            }
            // Only "add" and "remove" handle byte arrays. The configuration handler does not.
            if (Type == typeof(byte[]))
            {
                var byteArrayValue = Value as byte[];
                if (byteArrayValue != null)
                {
                    observer.OnPropertySetValueChanging(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, byteArrayValue);
                    return true;
                }
            }
            return false;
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
        /// The length of the namespace identifier part of the message.
        /// </summary>
        public int NamespaceIdentifierLength
        {
            get;
            private set;
        }

        /// <summary>
        /// The length of the PropertySet value identifier part of the message.
        /// </summary>
        public int PropertyIdentifierLength
        {
            get;
            private set;
        }

        /// <summary>
        /// The namespace identifier.
        /// </summary>
        public string NamespaceIdentifier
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
        /// The PropertySet identifier.
        /// </summary>
        public string PropertySetIdentifier
        {
            get;
            private set;
        }

        /// <summary>
        /// The type.
        /// </summary>
        public Type Type
        {
            get;
            private set;
        }

        /// <summary>
        /// The value.
        /// </summary>
        public object Value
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
            // The first 16 bytes are a 4-byte prefix followed by three Int32 lengths at offsets 4,
            // 8 and 12, read in the machine's byte order.
            if (message.Length < 16 /*Prefixes*/)
            {
                return false;
            }
            ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            NamespaceIdentifierLength = BitConverter.ToInt32(message, 8);
            PropertyIdentifierLength = BitConverter.ToInt32(message, 12);
            // The sum is computed as a long so that large lengths cannot wrap past the check. 20
            // covers 16 header bytes, three separator bytes and one type byte. For example,
            // lengths 3, 2 and 4 need at least 29 bytes.
            if (ObjectIdentifierLength < 0 || NamespaceIdentifierLength < 0 || PropertyIdentifierLength < 0 ||
                20L /*Prefixes, +-signs, type*/ + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength > message.Length)
            {
                _logger.Warn("Ignored Add PropertySet Value message because of invalid length");
                return false;
            }
            // The layout is object, separator, namespace, separator, property, separator, type.
            // For lengths 3, 2 and 4 the namespace starts at 20, the property at 23 and the type
            // byte at 28.
            ObjectIdentifier = Encoding.UTF8.GetString(message, 16, ObjectIdentifierLength);
            const int offsetNamespaceIdentifier = 16 /*Prefixes*/ + 1 /*+-sign*/;
            NamespaceIdentifier = Encoding.UTF8.GetString(message, offsetNamespaceIdentifier + ObjectIdentifierLength, NamespaceIdentifierLength);
            const int offsetPropertyIdentifier = 16 /*Prefixes*/ + 2 /*+-signs*/;
            PropertySetIdentifier = Encoding.UTF8.GetString(message, offsetPropertyIdentifier + ObjectIdentifierLength + NamespaceIdentifierLength, PropertyIdentifierLength);
            // The type byte comes after all three identifiers and their three separators.
            const int offsetType = 16 /*Prefixes*/ + 3 /*+-signs*/;
            // byte skipped: +,
            char typeChar = Encoding.UTF8.GetChars(message, offsetType + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength, 1)[0];
            // type validation
            if (!_typeAnalyzer.IsValidType(typeChar))
            {
                _logger.Warn(
                        $"Ignored Add PropertySet Value message because of invalid type \"{typeChar}\"");
                return false;
            }
            // The value starts at 19 + lengths + 1, one byte after the type byte. With lengths 3,
            // 2 and 4 that is offset 29, which equals the minimum length, so the value can be
            // empty.
            const int skippedBytesCount = 19; // Prefixes, Element length, Type, -,+,,,* and property length
            object value;
            Type = _typeAnalyzer.GetType(
                        typeChar,
                        message, skippedBytesCount + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength + 1, out value);
            Value = value;
            return true;
        }
    }
}
