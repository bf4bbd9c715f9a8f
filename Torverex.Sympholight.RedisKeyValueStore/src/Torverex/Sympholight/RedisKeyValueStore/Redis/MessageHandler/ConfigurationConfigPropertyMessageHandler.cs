/*
 * Decodes a configuration-property message and reports it either to one global configuration
 * observer or to the observer registered for an engine instance. DecodeMessage parses the payload
 * into instance fields: engine instance id, property identifier, type and boxed value.
 * HandleMessage then reads those fields to decide the target and the call. An empty engine
 * instance id selects the global observer, and any other id is looked up in the supplied
 * dictionary. A null Type from the type analyzer becomes OnConfigPropertyDeleted, while string,
 * Boolean, Double and Int64 values become the matching OnConfigPropertyChanged overload.
 */
namespace Torverex.Sympholight.RedisKeyValueStore.Redis.MessageHandler
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using Contracts.Internal;
    using Contracts.Internal.PublishSubscribe;

    using EngineInstanceIdType = Contracts.Internal.TypeDefinitions.EngineInstanceId;

    /// <summary>
    /// Handles PubSub messages for configuration properties, transmitted from a Redis server to subscribed observers.
    /// </summary>
    internal sealed class ConfigurationConfigPropertyMessageHandler : IConfigurationMessageHandler
    {
        #region Fields

        /// <summary>
        /// The only engine-instance-id length recognised. The length slot of a message must equal
        /// this for the id bytes to be read, and any other value selects the layout without an id.
        /// </summary>
        private const Int32 EngineInstanceIdSize = 32;

        private readonly ITypeAnalyzer typeAnalyzer;

        /// <summary>
        /// These fields hold the most recently decoded message and are overwritten by every call to
        /// DecodeMessage.
        /// </summary>
        private Int32 engineInstanceIdLength;
        private Int32 propertyIdentifierLength;
        private IEngineInstanceId engineInstanceId;
        private String propertyIdentifier;
        private Type type;
        private Object value;

        #endregion //Fields

        #region Construction

        /// <summary>
        /// Creates a <see cref="ConfigurationConfigPropertyMessageHandler" /> instance.
        /// </summary>
        /// <param name="typeAnalyzer">A reference to a <see cref="ITypeAnalyzer" /> instance to be used to analyze
        /// the types of strings, numbers and binary objects being sent from the knowledge repository.</param>
        public ConfigurationConfigPropertyMessageHandler
        (
            ITypeAnalyzer typeAnalyzer
        )
        {
            if (typeAnalyzer == null) {
                throw new ArgumentNullException(
                    "typeAnalyzer");
            }

            this.typeAnalyzer = typeAnalyzer;
        }

        #endregion //Construction

        #region Public Properties

        /// <summary>
        /// Implemented explicitly, so the value is reachable only through an
        /// IConfigurationMessageHandler reference.
        /// </summary>
        String IConfigurationMessageHandler.MessageIdentifier {
            get {
                return "ConfigValue";
            }
        }

        /// <summary>
        /// Returns true only when an observer method was called. It returns false on a failed
        /// decode, on an engine instance with no registered observer, and on a value whose type is
        /// none of the four handled ones or does not match Type.
        /// </summary>
        public Boolean HandleMessage(
            Byte[] message ,
            IGlobalConfigurationSubscriptionObserver globalConfigurationSubscriptionObserver,
            IDictionary<IEngineInstanceId, IConfigurationSubscriptionObserver> registeredConfigurationObservers
        ) {
            Boolean isDecoded = this.DecodeMessage (
                message);
            if (isDecoded == false) {
                return (false);
            }

            // DecodeMessage sets Empty whenever the id length slot is not 32, so such messages go
            // to the global observer.
            if (EngineInstanceId == null || EngineInstanceId.Equals(EngineInstanceIdType.Empty)) {
                // A null Type stands for a removed property and is checked before any value type.
                if ( Type == null ) {
                    globalConfigurationSubscriptionObserver.OnConfigPropertyDeleted(
                        PropertyIdentifier);
                    return (true);
                }

                if ( Type == typeof(String) )
                {
                    String stringValue = Value as String;
                    if ( stringValue != null )
                    {
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(
                            PropertyIdentifier,
                            stringValue);
                        return (true);
                    }
                }

                // The value is boxed, so it is tested with is before unboxing. A mismatch falls
                // through to the next check and, if none matches, to return false.
                if ( Type == typeof(Boolean) )
                {
                    Object x = Value;
                    if ( x is Boolean )
                    {
                        Boolean boolValue = (Boolean)x;
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(
                            PropertyIdentifier,
                            boolValue);
                        return (true);
                    }
                }

                if ( Type == typeof(Double) )
                {
                    Object x = Value;
                    if ( x is Double )
                    {
                        Double doubleValue = (Double)x;
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(
                            PropertyIdentifier,
                            doubleValue);
                        return (true);
                    }
                }

                if ( Type == typeof(Int64) )
                {
                    Object x = Value;
                    if ( x is Int64 )
                    {
                        Int64 longValue = (Int64)x;
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(
                            PropertyIdentifier,
                            longValue);
                        return (true);
                    }
                }
            }
            else {
                IConfigurationSubscriptionObserver observer;
                // An id with no registered observer skips all calls and ends at return false.
                if ( registeredConfigurationObservers.TryGetValue(
                    EngineInstanceId,
                    out observer) )
                {
                    if ( Type == null )
                    {
                        observer.OnConfigPropertyDeleted(
                            PropertyIdentifier);
                        return (true);
                    }

                    if ( Type == typeof(String) )
                    {
                        String stringValue = Value as String;
                        if ( stringValue != null )
                        {
                            observer.OnConfigPropertyChanged(
                                PropertyIdentifier,
                                stringValue);
                            return (true);
                        }
                    }

                    if ( Type == typeof(Boolean) )
                    {
                        Object x = Value;
                        if ( x is Boolean )
                        {
                            Boolean boolValue = (Boolean)x;
                            observer.OnConfigPropertyChanged(
                                PropertyIdentifier,
                                boolValue);
                            return (true);
                        }
                    }

                    if ( Type == typeof(Double) )
                    {
                        Object x = Value;
                        if ( x is Double )
                        {
                            Double doubleValue = (Double)x;
                            observer.OnConfigPropertyChanged(
                                PropertyIdentifier,
                                doubleValue);
                            return (true);
                        }
                    }

                    if ( Type == typeof(Int64) )
                    {
                        Object x = Value;
                        if ( x is Int64 )
                        {
                            Int64 longValue = (Int64)x;
                            observer.OnConfigPropertyChanged(
                                PropertyIdentifier,
                                longValue);
                            return (true);
                        }
                    }
                }
            }

            // Also reached for any type not listed above, such as a byte array value.
            return (false);
        }

        #endregion // Public properties

        #region Private Methods

        /// <summary>
        /// Reads contents of the message that is the result of publishing an object property value.
        /// </summary>
        /// <returns><see langword="true" /> if message is successfully decoded; otherwise <see langword="false" />.</returns>
        private Boolean DecodeMessage(
            Byte[] message
        ) {
            // Twelve bytes hold three Int32 slots. Offset 0 is not read, and offsets 4 and 8 give
            // the engine instance id and property identifier lengths.
            if ( message == null || message.Length < 12 ) {
                return (false);
            }

            this.engineInstanceIdLength = BitConverter.ToInt32(
                message,
                4);
            this.propertyIdentifierLength = BitConverter.ToInt32 (
                message,
                8);

            // headerLength is the offset where the property identifier starts: 12 header bytes,
            // the 32 id bytes when present, and one separator byte. With an id it is 45; without
            // one it is 13.
            Int64 headerLength = this.engineInstanceIdLength == EngineInstanceIdSize
                ? 12L + EngineInstanceIdSize + 1
                : 12L + 1;
            // After the property identifier come one separator byte and the type-code byte, hence
            // the + 2. For a 4-byte property with an id, the property sits at 45 to 48, the
            // separator at 49 and the type code at 50, so at least 51 bytes are needed; without an
            // id the minimum is 19. The engine instance id length needs no range check, because
            // any value other than 32 just selects the shorter layout.
            if ( this.propertyIdentifierLength < 0
                || headerLength + this.propertyIdentifierLength + 2 > message.Length ) {
                return (false);
            }

            Int32 offset;
            // The id is read as 32 UTF-8 bytes starting at 12, and the property identifier starts
            // after one more separator byte.
            if ( this.engineInstanceIdLength == EngineInstanceIdSize ) {
                this.EngineInstanceId = new EngineInstanceIdType (
                    Encoding.UTF8.GetString (
                        message,
                        12,
                        EngineInstanceIdSize));
                offset = 12 + EngineInstanceIdSize + 1;
            }
            else {
                // Without an id, byte 12 is a single separator and the property identifier starts
                // at 13.
                this.EngineInstanceId = EngineInstanceIdType.Empty;
                offset = 12 + 1;
            }

            this.PropertyIdentifier = Encoding.UTF8.GetString(
                message,
                offset,
                this.propertyIdentifierLength);

            // Only one byte is decoded as the type code; as UTF-8, a byte of 0x80 or above yields
            // the replacement character.
            Char typeCode = Encoding.UTF8.GetChars(
                message,
                offset + this.propertyIdentifierLength + 1,
                1)[0];
            // An invalid type code ends decoding without logging, leaving Type and Value from the
            // previous message.
            if (typeAnalyzer.IsValidType(typeCode) == false) {
                return (false);
            }

            Object value;
            // The value bytes start right after the type code; their length is left to the type
            // analyzer.
            this.Type = typeAnalyzer.GetType(
                typeCode,
                message,
                offset + this.propertyIdentifierLength + 2,
                out value);
            this.Value = value;

            return (true);
        }

        #endregion //Private Methods

        #region Private Properties

        /// <summary>
        /// These properties expose the decoded fields read-only; only DecodeMessage sets them.
        /// </summary>
        public Int32 EngineInstanceIdLength {
            get {
                return engineInstanceIdLength;
            }
            private set {
                engineInstanceIdLength = value;
            }
        }

        public Int32 PropertyIdentifierLength {
            get {
                return propertyIdentifierLength;
            }
            private set {
                propertyIdentifierLength = value;
            }
        }

        public IEngineInstanceId EngineInstanceId {
            get {
                return (engineInstanceId);
            }
            private set {
                engineInstanceId = value;
            }
        }

        public String PropertyIdentifier {
            get {
                return (propertyIdentifier);
            }
            private set {
                propertyIdentifier = value;
            }
        }
        
        public Type Type {
            get {
                return type;
            }
            private set {
                type = value;
            }
        }

        public Object Value {
            get {
                return value;
            }
            private set {
                this.value = value;
            }
        }

        #endregion // Private Properties
    }
}
