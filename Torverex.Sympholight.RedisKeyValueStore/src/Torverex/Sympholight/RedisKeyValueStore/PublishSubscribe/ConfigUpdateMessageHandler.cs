/*
 * Decodes a configuration-update message into a property identifier, an optional engine instance
 * id and a typed value, then routes it either to the global observer or to the observer registered
 * for that engine instance. HandleMessage calls ParseMessage first, which stores every decoded
 * part in this instance's properties; the dispatch then reads those properties, so each message
 * overwrites what the previous one left. A null Type from the type analyzer means the property was
 * deleted, while string, bool, double and long values mean it changed. Any other outcome returns
 * false without notifying anyone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Contracts.Internal.TypeDefinitions;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
    /// <summary>
    /// The MessageHandler for the "update value of configuration property" message.
    /// </summary>
    internal class ConfigUpdateMessageHandler : IConfigurationMessageHandler
    {
        /// <summary>
        /// The type analyzer.
        /// </summary>
        private readonly ITypeAnalyzer _typeAnalyzer;
        /// <summary>
        /// Initializes a new instance of <see cref="ConfigUpdateMessageHandler"/>.
        /// </summary>
        /// <param name="typeAnalyzer">The type analyzer.</param>
        public ConfigUpdateMessageHandler(ITypeAnalyzer typeAnalyzer)
        {
            // The analyzer is required because ParseMessage needs it to validate the type
            // character and to decode the value bytes.
            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(nameof(typeAnalyzer));
            }
            _typeAnalyzer = typeAnalyzer;
        }

        /// <summary>
        /// The identifier of the message.
        /// </summary>
        string IConfigurationMessageHandler.MessageIdentifier => "cfg:";

        /// <summary>
        /// Handles the "update value of configuration property" message.
        /// </summary>
        /// <param name="message">A byte array containing the message data.</param>
        /// <param name="globalConfigurationSubscriptionObserver"></param>
        /// <param name="registeredConfigurationObservers"></param>
        /// <returns></returns>
        public bool HandleMessage(byte[] message, IGlobalConfigurationSubscriptionObserver globalConfigurationSubscriptionObserver, IDictionary<IEngineInstanceId, IConfigurationSubscriptionObserver> registeredConfigurationObservers)
        {
            // Stopping here keeps observers from seeing properties left over from an earlier
            // message.
            if (!ParseMessage(message))
            {
                return false;
            }

            // ParseMessage sets the empty id whenever the id length field is not 32, so such
            // messages go to the global observer.
            if (EngineInstanceId == null || EngineInstanceId.Equals(Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId.Empty))
            {
                // A null Type is treated as removal of the property, so no value is passed.
                if (Type == null)
                {
                    globalConfigurationSubscriptionObserver.OnConfigPropertyDeleted(PropertyIdentifier);
                    return true;
                }
                // Each branch also checks the runtime type of Value; if Type and Value disagree,
                // the branch is skipped and the method ends with false. Byte arrays have no branch
                // here.
                if (Type == typeof(string))
                {
                    var stringValue = Value as string;
                    if (stringValue != null)
                    {
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(PropertyIdentifier, stringValue);
                        return true;
                    }
                }
                if (Type == typeof(bool))
                {
                    if (Value is bool boolValue)
                    {
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(PropertyIdentifier, boolValue);
                        return true;
                    }
                }
                if (Type == typeof(double))
                {
                    if (Value is double doubleValue)
                    {
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(PropertyIdentifier, doubleValue);
                        return true;
                    }
                }
                if (Type == typeof(long))
                {
                    if (Value is long longValue)
                    {
                        globalConfigurationSubscriptionObserver.OnConfigPropertyChanged(PropertyIdentifier, longValue);
                        return true;
                    }
                }
            }
            else
            {
                // The lookup depends on the dictionary's equality for IEngineInstanceId. An id
                // with no registered observer falls through to false.
                if (registeredConfigurationObservers.TryGetValue(EngineInstanceId, out var configurationObserver))
                {
                    // Same dispatch as the global branch, but sent to the observer of this engine
                    // instance.
                    if (Type == null)
                    {
                        configurationObserver.OnConfigPropertyDeleted(PropertyIdentifier);
                        return true;
                    }
                    if (Type == typeof(string))
                    {
                        if (Value is string stringValue)
                        {
                            configurationObserver.OnConfigPropertyChanged(PropertyIdentifier, stringValue);
                            return true;
                        }
                    }
                    if (Type == typeof(bool))
                    {
                        if (Value is bool boolValue)
                        {
                            configurationObserver.OnConfigPropertyChanged(PropertyIdentifier, boolValue);
                            return true;
                        }
                    }
                    if (Type == typeof(double))
                    {
                        if (Value is double doubleValue)
                        {
                            configurationObserver.OnConfigPropertyChanged(PropertyIdentifier, doubleValue);
                            return true;
                        }
                    }
                    if (Type == typeof(long))
                    {
                        if (Value is long longValue)
                        {
                            configurationObserver.OnConfigPropertyChanged(PropertyIdentifier, longValue);
                            return true;
                        }
                    }
                }
            }
            // Reached for an unregistered engine instance, an unhandled type, or a Value whose
            // runtime type does not match Type.
            return false;
        }

        /// <summary>
        /// The length of the engine instance id part of the message.
        /// </summary>
        public int EngineInstanceIdLength
        {
            get;
            private set;
        }

        /// <summary>
        /// The length of the PropertySet identifier part of the message.
        /// </summary>
        public int PropertyIdentifierLength
        {
            get;
            private set;
        }

        /// <summary>
        /// The engine instance id.
        /// </summary>
        public IEngineInstanceId EngineInstanceId
        {
            get;
            private set;
        }

        /// <summary>
        /// The PropertySet identifier.
        /// </summary>
        public string PropertyIdentifier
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
            // The 12 bytes are the four leading bytes, which are not read here, and two 32-bit
            // length fields at offsets 4 and 8 in BitConverter's native byte order.
            if (message.Length < 12 /*Prefixes*/)
            {
                return false;
            }
            EngineInstanceIdLength = BitConverter.ToInt32(message, 4);
            PropertyIdentifierLength = BitConverter.ToInt32(message, 8);
            int offsetPropertyIdentifier;
            // Only a length of exactly 32 means id bytes are present. Any other value, including a
            // negative one, means no id follows, and the property identifier starts after one
            // separator byte.
            if (EngineInstanceIdLength == 32)
            {
                // Guards the 32-byte read at offset 12 before the general bounds check below runs.
                if (message.Length < 12 /*Prefixes*/ + 32 /*EngineInstanceId*/)
                {
                    return false;
                }
                EngineInstanceId = new EngineInstanceId(Encoding.UTF8.GetString(message, 12, 32));
                offsetPropertyIdentifier = 12 /*Prefixes*/ + 32 /*EngineInstanceId*/ + 1 /*-sign*/;
            }
            else
            {
                EngineInstanceId = Torverex.Contracts.Internal.TypeDefinitions.EngineInstanceId.Empty;
                offsetPropertyIdentifier = 12 /*Prefixes*/ + 1 /*-sign*/;
            }
            // The sum is widened to long so a huge PropertyIdentifierLength cannot overflow past
            // the check. For example, with an id and a 5-byte property identifier: 45 + 5 + 2 =
            // 52, so the message needs at least 52 bytes, the type byte sits at 51 and the value
            // starts at 52. Without an id, the same identifier needs 20 bytes.
            if (PropertyIdentifierLength < 0 ||
                (long)offsetPropertyIdentifier + PropertyIdentifierLength + 2 /*separator, type*/ > message.Length)
            {
                return false;
            }
            // The length field counts UTF-8 bytes, not characters.
            PropertyIdentifier = Encoding.UTF8.GetString(message, offsetPropertyIdentifier, PropertyIdentifierLength);
            // byte skipped: +,
            char typeChar = Encoding.UTF8.GetChars(message, offsetPropertyIdentifier + PropertyIdentifierLength + 1, 1)[0];
            // type validation
            if (!_typeAnalyzer.IsValidType(typeChar))
            {
                // A rejected type leaves EngineInstanceId and PropertyIdentifier already holding
                // this message's values.
                return false;
            }
            object value;
            // The value starts right after the type byte. HandleMessage treats a null type
            // returned here as a deletion.
            Type = _typeAnalyzer.GetType(
                        typeChar,
                        message, offsetPropertyIdentifier + PropertyIdentifierLength + 2 /*separator, type*/, out value);
            Value = value;
            return true;
        }
    }
}
