using System;
using System.Text;

using Torverex.Contracts.Internal.PublishSubscribe;

using log4net;

namespace A
{
    /// <summary>
    /// Handling related to property modification.
    /// </summary>
    internal class UpdateMessageHandler : IMessageHandler
    {
        /// <summary>
        /// The type analyzer.
        /// </summary>
        private readonly ITypeAnalyzer typeAnalyzer;

        /// <summary>
        /// The redis logger.
        /// </summary>
        private readonly ILog redisLogger;

        /// <summary>
        /// The object identifier length.
        /// </summary>
        private int objectIdentifierLength;

        /// <summary>
        /// The namespace identifier length.
        /// </summary>
        private int namespaceIdentifierLength;

        /// <summary>
        /// The property identifier length.
        /// </summary>
        private int propertyIdentifierLength;

        /// <summary>
        /// The namespace identifier.
        /// </summary>
        private string namespaceIdentifier;

        /// <summary>
        /// The object identifier.
        /// </summary>
        private string objectIdentifier;

        /// <summary>
        /// The property identifier.
        /// </summary>
        private string propertySetIdentifier;

        /// <summary>
        /// The property type.
        /// </summary>
        private Type type;

        /// <summary>
        /// The property value.
        /// </summary>
        private object value;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateMessageHandler"/> class.
        /// </summary>
        /// <param name="typeAnalyzer">The type analyzer.</param>
        /// <exception cref="System.ArgumentNullException">typeAnalyzer is null.</exception>
        public UpdateMessageHandler(ITypeAnalyzer typeAnalyzer, ILog redisLogger)
        {
            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(nameof(typeAnalyzer));
            }

            if (redisLogger == null)
            {
                throw new ArgumentNullException(nameof(redisLogger));
            }

            this.typeAnalyzer = typeAnalyzer;
            this.redisLogger = redisLogger;
        }

        /// <summary>
        /// Gets the message identifier.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        public string MessageIdentifier { get; } = "propDVal.";

        /// <summary>
        /// Handles the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="observer">The observer.</param>
        /// <returns>True is the message was well-formed, false otherwise.</returns>
        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!this.ParseMessage(message))
            {
                return false;
            }

            if (this.Type == typeof(string))
            {
                var value = this.Value as string;
                if (value != null)
                {
                    observer.OnPropertySetValueDeleting(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, value);
                    return true;
                }
            }

            if (this.Type == typeof(bool))
            {
                var value = this.Value;
                if (value is bool)
                {
                    var boolValue = (bool)value;
                    observer.OnPropertySetValueDeleting(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, boolValue);
                    return true;
                }
            }

            if (this.Type == typeof(double))
            {
                var value = this.Value;
                if (value is double)
                {
                    var doubleValue = (double)value;
                    observer.OnPropertySetValueDeleting(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, doubleValue);
                    return true;
                }
            }

            if (this.Type == typeof(long))
            {
                var value = this.Value;
                if (value is long)
                {
                    var int64Value = (long)value;
                    observer.OnPropertySetValueDeleting(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, int64Value);
                    return true;
                }
            }

            if (this.Type == typeof(byte[]))
            {
                var value = this.Value as byte[];
                if (value != null)
                {
                    observer.OnPropertySetValueDeleting(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, value);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Performs the actions.
        /// </summary>
        /// <param name="receivedValue">The received value.</param>
        /// <returns>True is the message was well-formed, false otherwise.</returns>
        public bool ParseMessage(byte[] receivedValue)
        {
            if (receivedValue == null || receivedValue.Length < 16)
            {
                return false;
            }

            this.ObjectIdentifierLength = BitConverter.ToInt32(receivedValue, 4);
            this.NamespaceIdentifierLength = BitConverter.ToInt32(receivedValue, 8);
            this.PropertyIdentifierLength = BitConverter.ToInt32(receivedValue, 12);

            if (this.ObjectIdentifierLength < 0 || this.ObjectIdentifierLength > receivedValue.Length - 16)
            {
                return false;
            }

            if (this.NamespaceIdentifierLength < 0 || this.NamespaceIdentifierLength > receivedValue.Length - 17 - this.ObjectIdentifierLength)
            {
                return false;
            }

            if (this.PropertyIdentifierLength < 0 || this.PropertyIdentifierLength > receivedValue.Length - 20 - this.ObjectIdentifierLength - this.NamespaceIdentifierLength)
            {
                return false;
            }

            this.ObjectIdentifier = Encoding.UTF8.GetString(receivedValue, 16, this.ObjectIdentifierLength);
            this.NamespaceIdentifier = Encoding.UTF8.GetString(receivedValue, 17 + this.ObjectIdentifierLength, this.NamespaceIdentifierLength);
            this.PropertySetIdentifier = Encoding.UTF8.GetString(receivedValue, 18 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength, this.PropertyIdentifierLength);

            char type = Encoding.UTF8.GetChars(receivedValue, 19 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength, 1)[0];

            if (!this.typeAnalyzer.IsValidType(type))
            {
                this.redisLogger.Warn(string.Format(MUE.WarnInvalidPropertySet, type));
                return false;
            }

            object value;
            try
            {
                this.Type = this.typeAnalyzer.GetType(type, receivedValue, 19 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength + 1, out value);
            }
            catch (ArgumentException)
            {
                return false;
            }

            this.Value = value;

            return true;
        }

        /// <summary>
        /// Gets the object identifier length.
        /// </summary>
        /// <value>
        /// The object identifier length.
        /// </value>
        public int ObjectIdentifierLength
        {
            get
            {
                return this.objectIdentifierLength;
            }

            private set
            {
                this.objectIdentifierLength = value;
            }
        }

        /// <summary>
        /// Gets the namespace identifier length.
        /// </summary>
        /// <value>
        /// The namespace identifier length.
        /// </value>
        public int NamespaceIdentifierLength
        {
            get
            {
                return this.namespaceIdentifierLength;
            }

            private set
            {
                this.namespaceIdentifierLength = value;
            }
        }

        /// <summary>
        /// Gets the property identifier length.
        /// </summary>
        /// <value>
        /// The property identifier length.
        /// </value>
        public int PropertyIdentifierLength
        {
            get
            {
                return this.propertyIdentifierLength;
            }

            private set
            {
                this.propertyIdentifierLength = value;
            }
        }

        /// <summary>
        /// Gets the namespace identifier.
        /// </summary>
        /// <value>
        /// The namespace identifier.
        /// </value>
        public string NamespaceIdentifier
        {
            get
            {
                return this.namespaceIdentifier;
            }

            private set
            {
                this.namespaceIdentifier = value;
            }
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

        /// <summary>
        /// Gets the property identifier.
        /// </summary>
        /// <value>
        /// The property identifier.
        /// </value>
        public string PropertySetIdentifier
        {
            get
            {
                return this.propertySetIdentifier;
            }

            private set
            {
                this.propertySetIdentifier = value;
            }
        }

        /// <summary>
        /// Gets the property type.
        /// </summary>
        /// <value>
        /// The property type.
        /// </value>
        public Type Type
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
        /// Gets the property value.
        /// </summary>
        /// <value>
        /// The property value.
        /// </value>
        public object Value
        {
            get
            {
                return this.value;
            }

            private set
            {
                this.value = value;
            }
        }
    }
}
