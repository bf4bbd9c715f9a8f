/*
 * Writes and deletes configuration properties, either global or for one engine instance, by
 * running stored scripts through an IDataStore, and reads them back as whole hashes. Every write
 * or delete method builds the same three script arguments from the optional instance id: a scope
 * key, an identifier length and the identifier text. Global and per-instance entries therefore go
 * through the same scripts with different parameters. Reads skip the scripts and fetch every field
 * of the hash named by a resource prefix, with the instance id appended for instance reads. Values
 * come back as raw byte arrays whatever type they were written as.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
    public class RedisConfigurationAccessor : IStoredConfigurationAccessor
    {
        /// <summary>
        /// Shared by every method; all reads and writes go through this one store.
        /// </summary>
        private readonly IDataStore _dataStore;

        // The byte(1) indicates global, the 0 is for future use identifying the format of the value.
        private static string _globalScope = "10";

        /// <summary>
        /// A null store is rejected here, so no later method has to check it.
        /// </summary>
        public RedisConfigurationAccessor(IDataStore dataStore)
        {
            if (dataStore == null)
            {
                throw new ArgumentNullException("dataStore");
            }

            _dataStore = dataStore;
        }

        public void SetConfigProperty(string propertyIdentifier, bool value, IEngineInstanceId id = null)
        {
            // With no id the scope key is _globalScope, the length 0 and the identifier empty;
            // with an id both the scope key and the identifier carry the same id text and the
            // length is 32.
            string engineInstanceId = id == null ? _globalScope : id.ToString();
            int indentifierLength = id == null ? 0 : 32;
            string instanceIdentifier = id == null ? string.Empty : id.ToString();
            // The instance id is provided for future functionality, which would allow a central key value store to host configuration for multiple Redis instances using a single config redis service.
            if (value)
            {
                // The boolean is carried by the choice of script rather than by an argument, so
                // neither call passes a Value.
                _dataStore.ExecuteScript(Properties.Resources.HashSetBoolValueScript, new { EngineInstanceId = engineInstanceId, ConfigurationPropertyName = propertyIdentifier, InstanceIdentifierLength = indentifierLength, InstanceIdentifier = instanceIdentifier});
            }
            else
            {
                _dataStore.ExecuteScript(Properties.Resources.HashSetBoolFalseValueScript, new { EngineInstanceId = engineInstanceId, ConfigurationPropertyName = propertyIdentifier, InstanceIdentifierLength = indentifierLength, InstanceIdentifier = instanceIdentifier });
            }

        }

        public void SetConfigProperty(string propertyIdentifier, string value, IEngineInstanceId id = null)
        {
            string engineInstanceId = id == null ? _globalScope : id.ToString();
            int indentifierLength = id == null ? 0 : 32;
            string instanceIdentifier = id == null ? string.Empty : id.ToString();

            _dataStore.ExecuteScript(Properties.Resources.HashSetStringValueScript, new { EngineInstanceId = engineInstanceId, ConfigurationPropertyName = propertyIdentifier, InstanceIdentifierLength = indentifierLength, InstanceIdentifier = instanceIdentifier, Value = value });
        }

        public void SetConfigProperty(string propertyIdentifier, long longValue, IEngineInstanceId id = null)
        {
            string engineInstanceId = id == null ? _globalScope : id.ToString();
            int indentifierLength = id == null ? 0 : 32;
            string instanceIdentifier = id == null ? string.Empty : id.ToString();
            // BitConverter gives 8 bytes in machine byte order, so on a little-endian host the
            // value 1 is sent as 01 00 00 00 00 00 00 00.
            var value = BitConverter.GetBytes(longValue);
            _dataStore.ExecuteScript(Properties.Resources.HashSetLongValueScript, new { EngineInstanceId = engineInstanceId, ConfigurationPropertyName = propertyIdentifier, InstanceIdentifierLength = indentifierLength, InstanceIdentifier = instanceIdentifier, Value = value});
        }

        public void SetConfigProperty(string propertyIdentifier, double value, IEngineInstanceId id = null)
        {
            string engineInstanceId = id == null ? _globalScope : id.ToString();
            int indentifierLength = id == null ? 0 : 32;
            string instanceIdentifier = id == null ? string.Empty : id.ToString();

            // Unlike the long overload, the double is passed as is and its encoding is left to the
            // data store.
            _dataStore.ExecuteScript(Properties.Resources.HashSetDoubleValueScript, new { EngineInstanceId = engineInstanceId, ConfigurationPropertyName = propertyIdentifier, InstanceIdentifierLength = indentifierLength, InstanceIdentifier = instanceIdentifier, Value = value});
        }

        public void SetConfigProperty(string propertyIdentifier, byte[] value, IEngineInstanceId id = null)
        {
            string engineInstanceId = id == null ? _globalScope : id.ToString();
            int indentifierLength = id == null ? 0 : 32;
            string instanceIdentifier = id == null ? string.Empty : id.ToString();

            _dataStore.ExecuteScript(Properties.Resources.HashSetByteArrayValueScript, new { EngineInstanceId = engineInstanceId, ConfigurationPropertyName = propertyIdentifier, InstanceIdentifierLength = indentifierLength, InstanceIdentifier = instanceIdentifier, Value = value});
        }

        public void DeleteConfigProperty(string propertyIdentifier, IEngineInstanceId id = null)
        {
            string engineInstanceId = id == null ? _globalScope : id.ToString();
            int indentifierLength = id == null ? 0 : 32;
            string instanceIdentifier = id == null ? string.Empty : id.ToString();

            // The same addressing arguments as the writes are used with no Value, and this one
            // script serves properties of any type.
            _dataStore.ExecuteScript(Properties.Resources.HashStringValueDeleteScript, new { EngineInstanceId = engineInstanceId, ConfigurationPropertyName = propertyIdentifier, InstanceIdentifierLength = indentifierLength, InstanceIdentifier = instanceIdentifier });
        }

        public IEnumerable<KeyValuePair<string, byte[]>> GetGlobalProperties()
        {
            // Only the resource prefix names the hash here; _globalScope is not appended.
            return _dataStore.GetAllFromHashSet(Properties.Resources.ConfigGlobalPrefix);
        }

        public IEnumerable<KeyValuePair<string, byte[]>> GetInstanceProperties(IEngineInstanceId id)
        {
            // The id must be non-null, since id.ToString() is called unguarded and would throw a
            // NullReferenceException.
            return _dataStore.GetAllFromHashSet(Properties.Resources.EnginePrefix + id.ToString());
        }
    }
}
