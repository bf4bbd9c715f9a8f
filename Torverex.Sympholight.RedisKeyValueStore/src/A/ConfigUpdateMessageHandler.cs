/*
 * Decodes a binary configuration-change message and passes it to a configuration observer.
 * HandleMessage first calls ParseMessage, which reads lengths and fields from the byte array and
 * stores them in this instance's properties. HandleMessage then reads those properties to choose
 * the observer: the global observer when there is no engine instance id, otherwise the one
 * registered under that id. It also chooses the callback: a deletion when the decoded type is
 * null, a change for string, bool, double or long. The type character and value bytes are decoded
 * by the injected ITypeAnalyzer, and each parse overwrites the fields left by the previous
 * message.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace A
{
    /// <summary>
    /// Handling related to property persistence.
    /// </summary>
    internal class ConfigUpdateMessageHandler : IConfigurationMessageHandler
    {
        /// <summary>
        /// The type analyzer.
        /// </summary>
        private readonly ITypeAnalyzer typeAnalyzer;

        /// <summary>
        /// The engine instance identifier length.
        /// </summary>
        private int engineInstanceIdLength;

        /// <summary>
        /// The property identifier length.
        /// </summary>
        private int propertyIdentifierLength;

        /// <summary>
        /// The engine instance identifier.
        /// </summary>
        private IEngineInstanceId engineInstanceId;

        /// <summary>
        /// The property identifier.
        /// </summary>
        private string propertyIdentifier;

        /// <summary>
        /// The property type.
        /// </summary>
        private Type propertyType;

        /// <summary>
        /// The property value.
        /// </summary>
        private object propertyValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigUpdateMessageHandler"/> class.
        /// </summary>
        /// <param name="typeAnalyzer">The type analyzer.</param>
        public ConfigUpdateMessageHandler(ITypeAnalyzer typeAnalyzer)
        {
            // Rejects a null analyzer at construction, so a missing dependency shows up here and
            // not as a NullReferenceException inside ParseMessage on the first received message.
            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(nameof(typeAnalyzer));
            }

            this.typeAnalyzer = typeAnalyzer;
        }

        /// <summary>
        /// Gets the message identifier.
        /// </summary>
        /// <value>
        /// The message identifier.
        /// </value>
        string IConfigurationMessageHandler.MessageIdentifier => "entConfC.";

        /// <summary>
        /// Handles the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="globalConfigurationSubscriptionObserver">The global configuration subscription observer.</param>
        /// <param name="registeredConfigurationObservers">The persistence collaborators.</param>
        /// <returns>
        /// <c>true</c> if the payload was handled, <c>false</c> otherwise.
        /// The payload cannot be processed if the property has an invalid type.
        /// </returns>
        public bool HandleMessage(
            byte[] message,
            IGlobalConfigurationSubscriptionObserver globalConfigurationSubscriptionObserver,
            IDictionary<IEngineInstanceId, IConfigurationSubscriptionObserver> registeredConfigurationObservers)
        {
            // Parsing fills EngineInstanceId, PropertyIdentifier, Type and Value on this instance,
            // and every check below reads those properties, so they are only meaningful after a
            // successful parse.
            if (!this.ParseMessage(message))
            {
                return false;
            }

            // ParseMessage sets Empty whenever the declared engine id length is not 32, so such
            // messages go to the global observer; a 32-byte id is looked up among the registered
            // observers instead.
            if (this.EngineInstanceId == null || this.EngineInstanceId.Equals(Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId.Empty))
            {
                // A null Type comes from the '.' type character, which the analyzer maps to no
                // type and no value; it is reported as a deletion of the property.
                if (this.Type == null)
                {
                    globalConfigurationSubscriptionObserver.OnConfigPropertyDeleted(this.PropertyIdentifier);
                    return true;
                }

                // Each typed branch also checks the runtime type of Value, so a type and value
                // that disagree fall through to the next check and finally to false.
                if (this.Type == typeof(string))
                {
                    string value = this.Value as string;
                    if (value != null)
                    {
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(this.PropertyIdentifier, value);
                        return true;
                    }
                }

                if (this.Type == typeof(bool))
                {
                    object value = this.Value;
                    if (value is bool)
                    {
                        bool boolValue = (bool)value;
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(this.PropertyIdentifier, boolValue);
                        return true;
                    }
                }

                if (this.Type == typeof(double))
                {
                    object value = this.Value;
                    if (value is double)
                    {
                        double doubleValue = (double)value;
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(this.PropertyIdentifier, doubleValue);
                        return true;
                    }
                }

                // byte[] values, from the '=' type character, match none of these branches and end
                // in false.
                if (this.Type == typeof(long))
                {
                    object value = this.Value;
                    if (value is long)
                    {
                        long int64Value = (long)value;
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(this.PropertyIdentifier, int64Value);
                        return true;
                    }
                }
            }
            else
            {
                IConfigurationSubscriptionObserver observer;
                // An engine id with no registered observer gives false; the message does not fall
                // back to the global observer.
                if (registeredConfigurationObservers.TryGetValue(this.EngineInstanceId, out observer))
                {
                    if (this.Type == null)
                    {
                        observer.OnConfigPropertyDeleted(this.PropertyIdentifier);
                        return true;
                    }

                    if (this.Type == typeof(string))
                    {
                        string value = this.Value as string;
                        if (value != null)
                        {
                            observer.OnConfigPropertyChanged(this.PropertyIdentifier, value);
                            return true;
                        }
                    }

                    if (this.Type == typeof(bool))
                    {
                        object value = this.Value;
                        if (value is bool)
                        {
                            bool boolValue = (bool)value;
                            observer.OnConfigPropertyChanged(this.PropertyIdentifier, boolValue);
                            return true;
                        }
                    }

                    if (this.Type == typeof(double))
                    {
                        object value = this.Value;
                        if (value is double)
                        {
                            double doubleValue = (double)value;
                            observer.OnConfigPropertyChanged(this.PropertyIdentifier, doubleValue);
                            return true;
                        }
                    }

                    if (this.Type == typeof(long))
                    {
                        object value = this.Value;
                        if (value is long)
                        {
                            long int64Value = (long)value;
                            observer.OnConfigPropertyChanged(this.PropertyIdentifier, int64Value);
                            return true;
                        }
                    }
                }
            }

            // Reached for an unsupported value type such as byte[], a mismatched value, or a
            // missing per-engine observer.
            return false;
        }

        /// <summary>
        /// Performs the actions.
        /// </summary>
        /// <param name="receivedValue">The received value.</param>
        /// <returns>true if message was well-formed; false otherwise.</returns>
        private bool ParseMessage(byte[] receivedValue)
        {
            // The first four bytes are never read here; the fixed header is bytes 4–7 (engine id
            // length) and 8–11 (property identifier length), so 12 bytes is the minimum.
            if (receivedValue == null || receivedValue.Length < 12)
            {
                return false;
            }

            // BitConverter reads these lengths in the machine's own byte order.
            this.EngineInstanceIdLength = BitConverter.ToInt32(receivedValue, 4);
            this.PropertyIdentifierLength = BitConverter.ToInt32(receivedValue, 8);

            int startIndex;
            // Only a length of exactly 32 is read as an engine id; any other value, including 0 or
            // a negative number, means no id bytes are present and parsing continues at offset 13.
            if (this.EngineInstanceIdLength == 32)
            {
                if (receivedValue.Length < 44)
                {
                    return false;
                }

                // Bytes 12–43 hold the id as UTF-8; byte 44 is skipped as a separator, so the
                // property identifier starts at offset 45.
                this.EngineInstanceId = new Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId(Encoding.UTF8.GetString(receivedValue, 12, 32));
                startIndex = 45;
            }
            else
            {
                this.EngineInstanceId = Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId.Empty;
                // Byte 12 is skipped as a separator after the header.
                startIndex = 13;
            }

            // The bound leaves room for the property identifier, one separator byte and one type
            // byte. Example: no engine id, a length of 2 and a 17-byte message give 2 <= 17 - 13 -
            // 2. The name is then bytes 13–14, byte 15 is skipped, and the type character is byte
            // 16.
            if (this.PropertyIdentifierLength < 0 || this.PropertyIdentifierLength > receivedValue.Length - startIndex - 2)
            {
                return false;
            }

            this.PropertyIdentifier = Encoding.UTF8.GetString(receivedValue, startIndex, this.PropertyIdentifierLength);

            // The byte after the separator is decoded as a single character; only characters
            // accepted by IsValidType get past the next check.
            char type = Encoding.UTF8.GetChars(receivedValue, startIndex + this.PropertyIdentifierLength + 1, 1)[0];

            if (!this.typeAnalyzer.IsValidType(type))
            {
                return false;
            }

            object value;
            try
            {
                // Value bytes start right after the type byte. For '+', '-' and '.' none are read.
                // For '$' and '/' eight bytes are needed, and BitConverter throws an
                // ArgumentException subtype if fewer remain, which becomes false here.
                this.Type = this.typeAnalyzer.GetType(type, receivedValue, startIndex + this.PropertyIdentifierLength + 2, out value);
            }
            catch (ArgumentException)
            {
                // On failure, fields set earlier in this parse keep their new values while Type
                // and Value still hold the previous message's; HandleMessage never reads them
                // because it returns false first.
                return false;
            }

            this.Value = value;

            return true;
        }

        /// <summary>
        /// Gets the engine instance identifier length.
        /// </summary>
        /// <value>
        /// The engine instance identifier length.
        /// </value>
        public int EngineInstanceIdLength
        {
            get
            {
                return this.engineInstanceIdLength;
            }

            // Only ParseMessage writes these properties, and each call overwrites the values of
            // the previous message.
            private set
            {
                this.engineInstanceIdLength = value;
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
        /// Gets the engine instance identifier.
        /// </summary>
        /// <value>
        /// The engine instance identifier.
        /// </value>
        public IEngineInstanceId EngineInstanceId
        {
            get => this.engineInstanceId;
            private set => this.engineInstanceId = value;
        }

        /// <summary>
        /// Gets the property identifier.
        /// </summary>
        /// <value>
        /// The property identifier.
        /// </value>
        public string PropertyIdentifier
        {
            get
            {
                return this.propertyIdentifier;
            }

            private set
            {
                this.propertyIdentifier = value;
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
                return this.propertyType;
            }

            private set
            {
                this.propertyType = value;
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
                return this.propertyValue;
            }

            private set
            {
                this.propertyValue = value;
            }
        }
    }
}
