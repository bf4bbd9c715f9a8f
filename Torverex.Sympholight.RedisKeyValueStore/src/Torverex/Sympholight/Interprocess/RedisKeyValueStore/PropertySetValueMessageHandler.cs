/*
 * Decodes a property-set value message and passes it to the observer through the
 * OnPropertySetValueChanging overload that fits the value's type. TryParse reads three 32-bit
 * lengths at offsets 4, 8 and 12. It then reads the object, namespace and property identifiers in
 * UTF-8, each followed by one skipped byte, and then a one-byte type code. The type analyzer
 * checks that code and decodes the value from the bytes after it. HandleMessage accepts string,
 * bool, double, long and byte array values and returns false for anything else. Parsed parts stay
 * in the properties until the next message.
 */
using System;
using System.Text;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace Torverex.Sympholight.Interprocess.RedisKeyValueStore
{
    internal class PropertySetValueMessageHandler : IMessageHandler
    {
        /// <summary>
        /// Checks type codes and turns the bytes after a code into a Type plus a value.
        /// </summary>
        private readonly ITypeAnalyzer typeAnalyzer;
        private readonly ILog log;
        private int objectIdentifierLength;
        private int namespaceIdentifierLength;
        private int propertyIdentifierLength;
        private string namespaceIdentifier;
        private string objectIdentifier;
        private string propertySetIdentifier;
        private Type type;
        private object value;

        public PropertySetValueMessageHandler(ITypeAnalyzer typeAnalyzer, ILog log)
        {
            if (typeAnalyzer == null)
                throw new ArgumentNullException(StringTable.Get(32333));
            if (log == null)
                throw new ArgumentNullException(StringTable.Get(9144));
            this.typeAnalyzer = typeAnalyzer;
            this.log = log;
        }

        public string MessageIdentifier
        {
            get
            {
                return StringTable.Get(32188);
            }
        }

        public bool HandleMessage(byte[] message, IRepositorySubscriptionObserver observer)
        {
            if (!this.TryParse(message))
                return false;
            // Each branch needs the declared Type and the value's runtime type to agree. On a
            // mismatch, such as a null string value, control falls through the later checks and
            // ends in false.
            if (this.Type == typeof(string))
            {
                string stringValue = this.Value as string;
                if (stringValue != null)
                {
                    observer.OnPropertySetValueChanging(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, stringValue);
                    return true;
                }

            }
            bool boolValue;
            if (this.Type == typeof(bool))
            {
                object boxed = this.Value;
                if (boxed is bool)
                {
                    boolValue = (bool)boxed;
                    observer.OnPropertySetValueChanging(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, boolValue);
                    return true;
                }
            }
            if (this.Type == typeof(double))
            {
                object boxed = this.Value;
                if (boxed is double)
                {
                    double doubleValue = (double)boxed;
                    observer.OnPropertySetValueChanging(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, doubleValue);
                    return true;
                }
            }
            if (this.Type == typeof(long))
            {
                object boxed = this.Value;
                if (boxed is long)
                {
                    long longValue = (long)boxed;
                    observer.OnPropertySetValueChanging(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, longValue);
                    return true;
                }

            }
            byte[] newValue;
            // The test and the cast share one condition; a null array falls through to the final
            // false.
            if (this.Type == typeof(byte[]) && (newValue = this.Value as byte[]) != null)
            {
                observer.OnPropertySetValueChanging(this.ObjectIdentifier, this.NamespaceIdentifier, this.PropertySetIdentifier, newValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sixteen bytes cover the three length fields, and negatives are rejected. The sum is
        /// checked as long so large lengths cannot wrap. The minimum of 20 plus the three lengths
        /// reaches through the type code byte. Example: lengths 2, 3 and 4 need 29 bytes: object at
        /// 16–17, skip 18, namespace 19–21, skip 22, property 23–26, skip 27, type code at 28,
        /// value from 29.
        /// </summary>
        private bool TryParse(byte[] message)
        {
            if (message == null || message.Length < 16)
                return false;
            this.ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
            this.NamespaceIdentifierLength = BitConverter.ToInt32(message, 8);
            this.PropertyIdentifierLength = BitConverter.ToInt32(message, 12);
            if (this.ObjectIdentifierLength < 0 || this.NamespaceIdentifierLength < 0 || this.PropertyIdentifierLength < 0)
                return false;
            if (20L + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength > message.Length)
                return false;
            this.ObjectIdentifier = Encoding.UTF8.GetString(message, 16, this.ObjectIdentifierLength);
            this.NamespaceIdentifier = Encoding.UTF8.GetString(message, 17 + this.ObjectIdentifierLength, this.NamespaceIdentifierLength);
            this.PropertySetIdentifier = Encoding.UTF8.GetString(message, 18 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength, this.PropertyIdentifierLength);
            // The type code is the single byte right after the property identifier's separator,
            // decoded as one UTF-8 character.
            char typeCode = Encoding.UTF8.GetChars(message, 19 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength, 1)[0];
            // An unknown code is logged as a warning, with the code filled into the format string,
            // and the message is dropped. Type and Value keep whatever the previous parse set.
            if (!this.typeAnalyzer.IsValidType(typeCode))
            {
                this.log.Warn(string.Format(StringTable.Get(32197), typeCode));
                return false;
            }
            object parsedValue;
            // The value starts one byte past the type code. The analyzer returns the Type and
            // hands back the decoded value through the out parameter.
            this.Type = this.typeAnalyzer.GetType(typeCode, message, 19 + this.ObjectIdentifierLength + this.NamespaceIdentifierLength + this.PropertyIdentifierLength + 1, out parsedValue);
            this.Value = parsedValue;
            return true;
        }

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
