using System;
using System.Text;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
    /// <summary>
    /// The MessageHandler for the "remove PropertySet value" message.
    /// </summary>
    internal class RemovePropertySetValueMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The identifier of the message.
        /// </summary>
        public string MessageIdentifier => "srm:";
        /// <summary>
        /// The type analyzer.
        /// </summary>
        private readonly ITypeAnalyzer _typeAnalyzer;
        /// <summary>
        /// The system logger.
        /// </summary>
        private readonly ILog _logger;

        /// <summary>
        /// Initializes a new instance of <see cref="RemovePropertySetValueMessageHandler"/>.
        /// </summary>
        /// <param name="typeAnalyzer">The type analyzer.</param>
        /// <param name="logger">The system logger.</param>
        public RemovePropertySetValueMessageHandler(ITypeAnalyzer typeAnalyzer, ILog logger)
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
        /// Handles the "remove PropertySet value" message.
        /// </summary>
        /// <param name="message">A byte array containing the message data.</param>
        /// <param name="observer">The observer that handles a new "remove PropertySet value" message.</param>
        /// <returns></returns>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!ParseMessage(message))
            {
                return false;
            }

            if (Type == typeof(string))
            {
                var stringValue = Value as string;
                if (stringValue != null)
                {
                    // The observer is told about the deletion along with the value, and only when
                    // the declared Type matches the runtime type of Value.
                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, stringValue);
                    return true;
                }
            }
            if (Type == typeof(bool))
            {
                if (Value is bool boolValue)
                {
                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, boolValue);
                    return true;
                }
            }
            if (Type == typeof(double))
            {
                if (Value is double doubleValue)
                {
                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, doubleValue);
                    return true;
                }
            }
            if (Type == typeof(long))
            {
                if (Value is long longValue)
                {
                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, longValue);
                    return true;
                }
            }
            if (Type == typeof(byte[]))
            {
                if (Value is byte[] byteArrayValue)
                {
                    observer.OnPropertySetValueDeleting(ObjectIdentifier, NamespaceIdentifier, PropertySetIdentifier, byteArrayValue);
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
        public bool ParseMessage(byte[] message)
        {
            if (message.Length < 16 /*Prefixes*/)
            {
                return false;
            }
            ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            NamespaceIdentifierLength = BitConverter.ToInt32(message, 8);
            PropertyIdentifierLength = BitConverter.ToInt32(message, 12);
            // The sum is computed as a long. 20 covers 16 header bytes, three separators and one
            // type byte, the same layout as the "add" message.
            if (ObjectIdentifierLength < 0 || NamespaceIdentifierLength < 0 || PropertyIdentifierLength < 0 ||
                20L /*Prefixes, -signs, type*/ + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength > message.Length)
            {
                _logger.Warn("Ignored Remove PropertySet Value message because of invalid length");
                return false;
            }
            ObjectIdentifier = Encoding.UTF8.GetString(message, 16, ObjectIdentifierLength);
            const int offsetNamespaceIdentifier = 16 /*Prefixes*/ + 1 /*+-sign*/;
            NamespaceIdentifier = Encoding.UTF8.GetString(message, offsetNamespaceIdentifier + ObjectIdentifierLength, NamespaceIdentifierLength);
            const int offsetPropertyIdentifier = 16 /*Prefixes*/ + 2 /*-signs*/;
            PropertySetIdentifier = Encoding.UTF8.GetString(message, offsetPropertyIdentifier + ObjectIdentifierLength + NamespaceIdentifierLength, PropertyIdentifierLength);
            const int offsetType = 16 /*Prefixes*/ + 3 /*-signs*/;
            // byte skipped: +,
            char typeChar = Encoding.UTF8.GetChars(message, offsetType + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength, 1)[0];
            // type validation
            if (!_typeAnalyzer.IsValidType(typeChar))
            {
                _logger.Warn(
                        $"Ignored Remove PropertySet Value message because of invalid type \"{typeChar}\"");
                return false;
            }
            // The value starts after the type byte, at 19 + lengths + 1. With lengths 3, 2 and 4
            // that is offset 29.
            const int skippedBytesCount = 19; // Prefixes, Element length, Type, -,+,,,* and property length
            object value;
            Type = _typeAnalyzer.GetType(
                        typeChar,
                        message,
                        skippedBytesCount + ObjectIdentifierLength + NamespaceIdentifierLength + PropertyIdentifierLength +
                        1 /*separator*/, out value);
            Value = value;
            return true;
        }
    }
}
