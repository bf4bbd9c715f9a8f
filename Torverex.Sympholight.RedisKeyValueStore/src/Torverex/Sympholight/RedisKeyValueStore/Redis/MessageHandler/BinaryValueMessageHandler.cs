/*
 * Decodes a binary property-set value message and forwards the decoded value to a subscription
 * observer, using the OnPropertySetValueChanging overload that matches its type. HandleMessage
 * first calls DecodeMessage, which parses the payload into instance properties: three identifiers,
 * a type and a boxed value. HandleMessage then reads those properties back to pick the observer
 * call. The decoded state lives in fields of the handler, so each message overwrites what the
 * previous one left, and HandleMessage reads them only after its own decode succeeds. The injected
 * type analyzer validates type codes and turns the bytes after them into values.
 */
namespace Torverex.Sympholight.RedisKeyValueStore.Redis.MessageHandler
{
    using System;
    using System.Text;

    using log4net;

    using Contracts.Internal.PublishSubscribe;

    /// <summary>
    /// Handles PubSub messages for binary values transmitted from a Redis server to subscribed observers.
    /// </summary>
    internal sealed class BinaryValueMessageHandler : IMessageHandler
    {
        #region Fields

        /// <summary>
        /// Validates the one-byte type code and produces the Type and boxed value from the bytes
        /// that follow it.
        /// </summary>
        private readonly ITypeAnalyzer typeAnalyzer;
        private readonly ILog loggingFramework;

        #endregion //Fields

        #region Construction

        /// <summary>
        /// Creates a <see cref="BinaryValueMessageHandler" /> instance.
        /// </summary>
        /// <param name="typeAnalyzer">A reference to a <see cref="ITypeAnalyzer" /> instance to be used to analyze
        /// the types of strings, numbers and binary objects being sent from the knowledge repository.</param>
        /// <param name="loggingFramework">A reference to a <see cref="ILog" /> instance to be used to log messages
        /// from the handler.</param>
        public BinaryValueMessageHandler
        (
            ITypeAnalyzer typeAnalyzer,
            ILog loggingFramework
        )
        {
            // Both dependencies are checked here so DecodeMessage can call them without null
            // checks.
            if ( typeAnalyzer == null ) {
                throw new ArgumentNullException(
                    "typeAnalyzer" );
            }
            if ( loggingFramework == null ) {
                throw new ArgumentNullException(
                    "loggingFramework" );
            }

            this.typeAnalyzer = typeAnalyzer;
            this.loggingFramework = loggingFramework;
        }

        #endregion //Construction

        #region Private fields

        /// <summary>
        /// The next eight fields back the properties set by DecodeMessage and hold the most
        /// recently decoded message.
        /// </summary>
        private Int32 _objectIdentifierLength;

        private Int32 _namespaceIdentifierLength;

        private Int32 _propertyIdentifierLength;

        private string _namespaceIdentifier;

        private string _objectIdentifier;

        private string _propertySetIdentifier;

        private Type _type;

        private object _value;

        #endregion // Private fields

        #region Public Properties

        public string MessageIdentifier {
            get {
                return "BinaryValue";
            }
        }

        /// <summary>
        /// Returns true only when the observer was notified. A failed decode, an unknown type, or a
        /// value whose runtime type does not match Type all return false. The checks run in the
        /// order string, Boolean, Double, Int64, byte array, and the first match returns.
        /// </summary>
        public Boolean HandleMessage(
            Byte[] message,
            IRepositorySubscriptionObserver observer
        ) {
            Boolean result = this.DecodeMessage(message);
            if ( !result ) {
                return (result);
            }

            if (Type == typeof(string))
            {
                String stringValue = Value as String;
                if ( stringValue != null )
                {
                    observer.OnPropertySetValueChanging(
                        ObjectIdentifier,
                        NamespaceIdentifier,
                        PropertySetIdentifier,
                        stringValue);
                    return true;
                }
            }

            // The value is boxed, so it is tested with is before unboxing; a null or mismatched
            // value falls through instead of throwing InvalidCastException.
            if (Type == typeof(Boolean))
            {
                Object x = Value;
                if (x is Boolean)
                {
                    Boolean boolValue = (Boolean)x;
                    observer.OnPropertySetValueChanging(
                        ObjectIdentifier,
                        NamespaceIdentifier,
                        PropertySetIdentifier,
                        boolValue);
                    return true;
                }
            }

            if (Type == typeof(Double))
            {
                Object x = Value;
                if (x is Double)
                {
                    Double doubleValue = (Double)x;
                    observer.OnPropertySetValueChanging(
                        ObjectIdentifier,
                        NamespaceIdentifier,
                        PropertySetIdentifier,
                        doubleValue);
                    return true;
                }
            }

            if (Type == typeof(Int64))
            {
                Object x = Value;
                if (x is Int64)
                {
                    Int64 longValue = (Int64)x;
                    observer.OnPropertySetValueChanging(
                        ObjectIdentifier,
                        NamespaceIdentifier,
                        PropertySetIdentifier,
                        longValue);
                    return true;
                }
            }

            if (Type == typeof(Byte[]))
            {
                Byte[] byteValue = Value as Byte[];
                if (byteValue != null)
                {
                    observer.OnPropertySetValueChanging(
                        ObjectIdentifier,
                        NamespaceIdentifier,
                        PropertySetIdentifier,
                        byteValue);
                    return true;
                }
            }

            // Reached when Type is none of the five handled types or the value did not match it,
            // for example when Type is Int64 but Value is null.
            return (false);
        }

        #endregion // Public properties

        /// <summary>
        /// Reads contents of the message that is the result of publishing an object property value.
        /// </summary>
        /// <returns><see langword="true" /> if message is successfully decoded; otherwise <see langword="false" />.</returns>
        private Boolean DecodeMessage(
            Byte[] message
        ) {
            // Sixteen bytes hold four Int32 slots. The slot at offset 0 is not read, and offsets
            // 4, 8 and 12 give the object, namespace and property lengths.
            if ( message == null || message.Length < 16 ) {
                return (false);
            }

            // BitConverter reads in the machine's byte order, so the lengths must arrive in that
            // same order.
            this.ObjectIdentifierLength = BitConverter.ToInt32(
                message,
                4);
            this.NamespaceIdentifierLength = BitConverter.ToInt32(
                message,
                8);
            this.PropertyIdentifierLength = BitConverter.ToInt32(
                message,
                12);

            // Each field is followed by one separator byte, so the layout needs 16 header bytes,
            // the three fields, three separators and one type-code byte. For lengths 3, 2 and 4,
            // the object id sits at 16 to 18, the namespace at 20 to 21, the property at 23 to 26
            // and the type code at 28, so the message needs at least 20 + 9 = 29 bytes. The sum is
            // done in Int64 so large lengths cannot wrap around to a negative total.
            if ( this.ObjectIdentifierLength < 0
                || this.NamespaceIdentifierLength < 0
                || this.PropertyIdentifierLength < 0
                || 20L + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength > message.Length ) {
                return (false);
            }

            this.ObjectIdentifier = Encoding.UTF8.GetString(
                message,
                16,
                this.ObjectIdentifierLength);

            // 17 rather than 16 skips the separator byte after the object identifier; the property
            // offset below skips two separators.
            this.NamespaceIdentifier = Encoding.UTF8.GetString(
                message,
                17 + this.ObjectIdentifierLength + 0,
                this.NamespaceIdentifierLength);

            this.PropertySetIdentifier = Encoding.UTF8.GetString(
                message,
                18 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + 0,
                this.PropertyIdentifierLength);

            // Only one byte is decoded as the type code; as UTF-8, a byte of 0x80 or above yields
            // the replacement character rather than its own value.
            Char typeCode = Encoding.UTF8.GetChars(
                message,
                19 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength + 0,
                1)[0];
            // An invalid code is logged as a warning and decoding stops, leaving Type and Value
            // from the previous message.
            if (typeAnalyzer.IsValidType(typeCode) == false) {
                this.loggingFramework.Warn(
                    string.Format(
                        "Property value can not be deserialized because the indicated type '{0}' is invalid.",
                        typeCode
                    )
                );
                return (false);
            }

            Object value;
            // The value bytes start right after the type code; their length is left to the type
            // analyzer.
            this.Type = typeAnalyzer.GetType(
                typeCode,
                message,
                19 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength + 1,
                out value);
            this.Value = value;

            return (true);
        }

        /// <summary>
        /// Set only by DecodeMessage. A failed decode can leave some properties from the current
        /// message and others from the previous one; HandleMessage avoids reading them by returning
        /// first.
        /// </summary>
        public Int32 ObjectIdentifierLength {
            get { 
                return _objectIdentifierLength;
            }
            private set {
                _objectIdentifierLength = value;
            }
        }

        public Int32 NamespaceIdentifierLength {
            get { 
                return _namespaceIdentifierLength;
            }
            private set {
                _namespaceIdentifierLength = value;
            }
        }

        public Int32 PropertyIdentifierLength {
            get { 
                return _propertyIdentifierLength;
            }
            private set {
                _propertyIdentifierLength = value;
            }
        }

        public String NamespaceIdentifier {
            get { 
                return _namespaceIdentifier;
            }
            private set {
                _namespaceIdentifier = value;
            }
        }

        public String ObjectIdentifier {
            get { 
                return _objectIdentifier;
            }
            private set {
                _objectIdentifier = value;
            }
        }

        public String PropertySetIdentifier {
            get { 
                return _propertySetIdentifier;
            }
            private set {
                _propertySetIdentifier = value;
            }
        }

        public Type Type {
            get { 
                return _type;
            }
            private set {
                _type = value;
            }
        }
        public Object Value {
            get { 
                return _value;
            }
            private set {
                _value = value;
            }
        }
    }
}
