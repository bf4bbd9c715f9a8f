/*
 * Keeps an in-memory copy of typed configuration properties for one engine instance, split by
 * value type into five dictionaries for long, bool, double, string and byte-array values, each
 * entry holding separate instance, global and default slots plus a current value. Synchronize
 * reads the raw byte values of the global properties and then of this instance's properties from
 * the stored configuration accessor. The type analyzer turns each raw value into a Type and a
 * value, and SynchronizeInternal routes the pair to the matching SetPropertyInternal overload.
 * SetProperty updates the local entry first and then writes through to the accessor, passing a
 * null instance id for global values and Id otherwise. OnConfigPropertyChanged and
 * OnConfigPropertyDeleted apply incoming changes to the instance slot only and make no accessor
 * call. Readers use GetPropertyValues to see all three slots, or GetActivePropertyValue to see the
 * entry's current value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using A;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Contracts.Internal;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
    /// <summary>
    /// One object serves local reads, local writes and change notifications, and all three work on
    /// the same five dictionaries.
    /// </summary>
    internal sealed class EngineConfiguration : IEngineConfiguration, IConfigurationSubscriptionObserver
    {
        /// <summary>
        /// All four dependencies are required, and each null argument throws ArgumentNullException
        /// before any field is assigned. The parameter-name strings come from UMM.K lookups. The
        /// dictionaries start empty, so every getter returns false until Synchronize, a setter or a
        /// notification has added entries.
        /// </summary>
        public EngineConfiguration(IEngineInstanceId INSTANCE, IStoredConfigurationAccessor accessor, IGlobalEngineConfiguration globalConfiguration, ITypeAnalyzer typeAnalyzer)
        {
            if (INSTANCE == null)
            {
                throw new ArgumentNullException(UMM.K(33170));
            }

            if (accessor == null)
            {
                throw new ArgumentNullException(UMM.K(33175));
            }

            if (globalConfiguration == null)
            {
                throw new ArgumentNullException(UMM.K(33192));
            }

            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(UMM.K(30428));
            }

            // The accessor is used both to read raw values in Synchronize and to write or delete
            // values in SetProperty and DeleteProperty.
            _configurationQueryHelper = accessor;
            _globalConfiguration = globalConfiguration;
            _typeAnalyzer = typeAnalyzer;
            _INSTANCEId = INSTANCE;

        }
        /// <summary>
        /// Id is the instance key passed to the accessor for instance-scoped reads, writes and
        /// deletes; global operations pass null in its place.
        /// </summary>
        public IEngineInstanceId Id => _INSTANCEId;

        /// <summary>
        /// Global values are loaded before instance values, and each group goes through the same
        /// SetPropertyInternal path with a different isGlobal flag, so a property can end up with
        /// both slots filled. Calling this again overwrites the slots for every key the accessor
        /// returns. Keys the accessor no longer returns keep their old slot values.
        /// </summary>
        public void Synchronize()
        {
            var globalProperties = _configurationQueryHelper.GetGlobalProperties();
            foreach(var kvp in globalProperties)
            {
                // Empty values are skipped. On an empty array GetChars returns no characters, so
                // indexing [0] would throw IndexOutOfRangeException.
                if(kvp.Value.Length >= 1)
                {
                    // GetChars decodes the whole byte array, and only its first character is
                    // passed on. The analyzer also receives the raw bytes and the offset 1, and it
                    // returns the Type together with the value through the out parameter. For
                    // example, bytes whose first decoded character is the analyzer's marker for
                    // long come back as typeof(long) and a boxed long.
                    var type = _typeAnalyzer.GetType(Encoding.UTF8.GetChars(kvp.Value)[0], kvp.Value, 1, out var value);
                    SynchronizeInternal(type, kvp, value, true);
                }
            }

            // The instance set is fetched with this instance's Id. Its values land in the
            // InstanceValue slots, beside any GlobalValue loaded in the first loop.
            var instanceProperties = _configurationQueryHelper.GetInstanceProperties(Id);
            foreach (var kvp in instanceProperties)
            {
                if (kvp.Value.Length >= 1)
                {
                    var type = _typeAnalyzer.GetType(Encoding.UTF8.GetChars(kvp.Value)[0], kvp.Value, 1, out var value);
                    SynchronizeInternal(type, kvp, value, false);
                }
            }
        }

        /// <summary>
        /// Returns false and three nulls when the identifier has no string entry. Otherwise it
        /// copies the three raw slots, any of which may still be null. A null identifier makes the
        /// dictionary lookup throw ArgumentNullException. The overloads below for long, double,
        /// bool and byte arrays follow the same pattern, each using its own dictionary.
        /// </summary>
        public bool GetPropertyValues(string propertyIdentifier, out string instanceValue, out string globalValue, out string defaultValue)
        {
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            if (_stringPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }
            return false;
        }
        /// <summary>
        /// A null in the nullable outputs means the entry exists but that slot was never set, or it
        /// was deleted.
        /// </summary>
        public bool GetPropertyValues(string propertyIdentifier, out long? instanceValue, out long? globalValue, out long? defaultValue)
        {
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            if (_longPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }
            return false;
        }

        public bool GetPropertyValues(string propertyIdentifier, out double? instanceValue, out double? globalValue, out double? defaultValue)
        {
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            if (_doublePropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }
            return false;
        }

        public bool GetPropertyValues(string propertyIdentifier, out bool? instanceValue, out bool? globalValue, out bool? defaultValue)
        {
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            if (_boolPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The arrays returned are the same references the entry holds, so changing their contents
        /// changes the stored configuration.
        /// </summary>
        public bool GetPropertyValues(string propertyIdentifier, out byte[] instanceValue, out byte[] globalValue, out byte[] defaultValue)
        {
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            if (_binaryPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the five supported types are handled. Any other Type returned by the analyzer falls
        /// through every branch, and the value is dropped without an error. The cast matches the
        /// compared type, so value must be the boxed form that the analyzer produced for that type.
        /// </summary>
        void SynchronizeInternal(Type type, KeyValuePair<string, byte[]> kvp, object value, bool isGlobal)
        {
            if (type == typeof(string))
            {
                SetPropertyInternal(kvp.Key, (string)value, isGlobal);
            }
            else if (type == typeof(long))
            {
                SetPropertyInternal(kvp.Key, (long)value, isGlobal);
            }
            else if (type == typeof(double))
            {
                SetPropertyInternal(kvp.Key, (double)value, isGlobal);
            }
            else if (type == typeof(bool))
            {
                SetPropertyInternal(kvp.Key, (bool)value, isGlobal);
            }
            else if(type == typeof(byte[]))
            {
                SetPropertyInternal(kvp.Key, (byte[])value, isGlobal);
            }
        }


        /// <summary>
        /// Returns the entry's CurrentValue whenever a string entry exists, even if that value is
        /// null. Only a missing entry yields false, with the output set to string.Empty.
        /// </summary>
        public bool GetActivePropertyValue(string propertyIdentifier, out string propertyValue)
        {
            propertyValue = string.Empty;
            if (_stringPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                propertyValue = property.CurrentValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// For bool, double and long, an existing entry with no current value still returns false,
        /// with the output left at its zero default. The caller cannot tell this case from a
        /// missing entry.
        /// </summary>
        public bool GetActivePropertyValue(string propertyIdentifier, out bool propertyValue)
        {
            propertyValue = false;
            if (_boolPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                if (property.CurrentValue.HasValue)
                {
                    propertyValue = property.CurrentValue.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If the identifier is missing, or the entry has no current value, this returns false and
        /// sets the output to 0.0.
        /// </summary>
        public bool GetActivePropertyValue(string propertyIdentifier, out double propertyValue)
        {
            propertyValue = 0.0;
            if (_doublePropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                if (property.CurrentValue.HasValue)
                {
                    propertyValue = property.CurrentValue.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If the identifier is missing, or the entry has no current value, this returns false and
        /// sets the output to 0L.
        /// </summary>
        public bool GetActivePropertyValue(string propertyIdentifier, out long propertyValue)
        {
            propertyValue = 0L;
            if (_longPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                if (property.CurrentValue.HasValue)
                {
                    propertyValue = property.CurrentValue.Value;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A missing entry gives a new empty array, not null. A found entry returns CurrentValue as
        /// it stands.
        /// </summary>
        public bool GetActivePropertyValue(string propertyIdentifier, out byte[] propertyValue)
        {
            propertyValue = new byte[0];
            if(_binaryPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                propertyValue = property.CurrentValue;
                return true;
            }
            return false;
        }



        // Set local values only.
        public void SetPropertyInternal(string propertyIdentifier, string propertyValue, bool isGlobal=false)
        {
            // Null and empty identifiers are rejected before any dictionary lookup. This overload
            // and the four like it change only the in-memory entry and never call the accessor.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            // The flag defers Add until the slot has been set, so a new entry enters the
            // dictionary already carrying its value. Add cannot hit a duplicate key here, because
            // the flag is set only when TryGetValue missed.
            var requiresLocalAdd = false;
            if (!_stringPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                // A new entry is created with the global engine configuration and the identifier.
                // Its other slots stay unset until later calls fill them.
                property = new MMM(_globalConfiguration, propertyIdentifier);

                requiresLocalAdd = true;
            }

            // Only the slot chosen by isGlobal changes. The other slot and the default keep their
            // values.
            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }

            if (requiresLocalAdd)
            {
                _stringPropertyConfiguration.Add(propertyIdentifier, property);
            }
        }
        /// <summary>
        /// The local entry is updated before the accessor call. If SetConfigProperty throws, the
        /// in-memory value has already changed and the exception reaches the caller.
        /// </summary>
        public void SetProperty(string propertyIdentifier, string propertyValue, bool isGlobal = false)
        {
            // Set local configuration entry
            SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            // Propogate this to the central configuration keyvalue store.

            if (isGlobal)
            {
                // A null instance id stores the value at global scope, where all instances can see
                // it.
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                // Passing Id limits the stored value to this engine instance.
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, Id);
            }
        }

        /// <summary>
        /// Sets only the local default slot; the accessor is not called. There is no empty check,
        /// and a null identifier makes TryGetValue throw ArgumentNullException. The instance and
        /// global slots of an existing entry are left untouched.
        /// </summary>
        public void SetPropertyDefaultValue(string propertyIdentifier, string defaultValue)
        {
            if (!_stringPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new MMM(_globalConfiguration, propertyIdentifier);
                _stringPropertyConfiguration.Add(propertyIdentifier, property);
            }
            property.DefaultValue = defaultValue;
        }


        /// <summary>
        /// This is the bool version of the string overload above: it validates the identifier, gets
        /// or creates the entry, sets one slot and adds a new entry last.
        /// </summary>
        public void SetPropertyInternal(string propertyIdentifier, bool propertyValue, bool isGlobal=false)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_boolPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredBoolConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }

            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }
            if (requiresLocalAdd)
            {
                _boolPropertyConfiguration.Add(propertyIdentifier, property);
            }
        }
        /// <summary>
        /// The bool value is written to the local entry first and then sent to the accessor, using
        /// null for global scope and Id for this instance.
        /// </summary>
        public void SetProperty(string propertyIdentifier, bool propertyValue, bool isGlobal = false)
        {
            // Set local configuration entry
            SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);


            if (isGlobal)
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, Id);
            }
        }

        /// <summary>
        /// Creates the bool entry if it is missing, so a default can exist before any instance or
        /// global value has been set.
        /// </summary>
        public void SetPropertyDefaultValue(string propertyIdentifier, bool defaultValue)
        {
            if (!_boolPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredBoolConfigProperty(_globalConfiguration, propertyIdentifier);
                _boolPropertyConfiguration.Add(propertyIdentifier, property);
            }
            property.DefaultValue = defaultValue;
        }



        /// <summary>
        /// This is the double version of the same get-or-create-then-set pattern; only
        /// _doublePropertyConfiguration is read or changed.
        /// </summary>
        public void SetPropertyInternal(string propertyIdentifier, double propertyValue, bool isGlobal = false)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_doublePropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredDoubleConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }
            if (requiresLocalAdd)
            {
                _doublePropertyConfiguration.Add(propertyIdentifier, property);
            }
        }
        /// <summary>
        /// The local entry is written before the store call. If SetConfigProperty fails, this
        /// instance keeps the new value even though the store did not take it.
        /// </summary>
        public void SetProperty(string propertyIdentifier, double propertyValue, bool isGlobal=false)
        {
            // Set local configuration entry
            SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            // Propogate this to the central configuration keyvalue store.
            if (isGlobal)
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, Id);
            }
        }

        /// <summary>
        /// The double default is stored only in memory and is not sent to the accessor.
        /// </summary>
        public void SetPropertyDefaultValue(string propertyIdentifier, double defaultValue)
        {
            if (!_doublePropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredDoubleConfigProperty(_globalConfiguration, propertyIdentifier);
                _doublePropertyConfiguration.Add(propertyIdentifier, property);
            }
            property.DefaultValue = defaultValue;
        }



        /// <summary>
        /// This is the long version. Because each overload checks only its own dictionary, setting
        /// the same identifier here and in another type's overload creates two separate entries.
        /// </summary>
        public void SetPropertyInternal(string propertyIdentifier, long propertyValue, bool isGlobal = false)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_longPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredLongConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }
            if (requiresLocalAdd)
            {
                _longPropertyConfiguration.Add(propertyIdentifier, property);
            }
            
        }
        /// <summary>
        /// Routes the long value to the local entry first and then to global scope or to this
        /// instance, following isGlobal.
        /// </summary>
        public void SetProperty(string propertyIdentifier, long propertyValue, bool isGlobal = false)
        {
            // Set local configuration entry
            SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            // Propogate this to the central configuration keyvalue store.
            if (isGlobal)
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, Id);
            }
        }

        /// <summary>
        /// A null identifier throws from the dictionary lookup, not from an argument check.
        /// </summary>
        public void SetPropertyDefaultValue(string propertyIdentifier, long defaultValue)
        {
            if (!_longPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredLongConfigProperty(_globalConfiguration, propertyIdentifier);
                _longPropertyConfiguration.Add(propertyIdentifier, property);
            }
            property.DefaultValue = defaultValue;
        }



        /// <summary>
        /// The array is kept as given, so any later change to its contents by the caller also
        /// changes the stored slot.
        /// </summary>
        public void SetPropertyInternal(string propertyIdentifier, byte[] propertyValue, bool isGlobal = false)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_binaryPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredBinaryConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }
            if (requiresLocalAdd)
            {
                _binaryPropertyConfiguration.Add(propertyIdentifier, property);
            }

        }
        /// <summary>
        /// The same array reference goes both to the local entry and to the accessor.
        /// </summary>
        public void SetProperty(string propertyIdentifier, byte[] propertyValue, bool isGlobal = false)
        {
            // Set local configuration entry
            SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            // Propogate this to the central configuration keyvalue store.
            if (isGlobal)
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                _configurationQueryHelper.SetConfigProperty(propertyIdentifier, propertyValue, Id);
            }
        }

        /// <summary>
        /// Sets the byte-array default in memory only, creating the entry when the identifier is
        /// new.
        /// </summary>
        public void SetPropertyDefaultValue(string propertyIdentifier, byte[] defaultValue)
        {
            if (!_binaryPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredBinaryConfigProperty(_globalConfiguration, propertyIdentifier);
                _binaryPropertyConfiguration.Add(propertyIdentifier, property);
            }
            property.DefaultValue = defaultValue;
        }

       
        /// <summary>
        /// Nothing happens, and no accessor call is made, when the identifier is in none of the
        /// five dictionaries. The entry itself stays in its dictionary; only one value slot is
        /// cleared.
        /// </summary>
        public void DeleteProperty(string propertyIdentifier, bool isGlobal=false)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            // Dictionaries are checked in the order long, bool, string, double, binary, and only
            // the first match is used. An identifier held in several dictionaries is deleted only
            // from the first one and from the store.
            if (_longPropertyConfiguration.TryGetValue(propertyIdentifier, out var longProperty))
            {
                if (isGlobal)
                {
                    longProperty.DeleteGlobalValue();
                    // For each type the local slot is cleared before DeleteConfigProperty is
                    // called, with null for global scope and Id for this instance, mirroring
                    // SetProperty.
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    longProperty.DeleteInstanceValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, Id);
                }
            }
            else if (_boolPropertyConfiguration.TryGetValue(propertyIdentifier, out var boolProperty))
            {
                if (isGlobal)
                {
                    boolProperty.DeleteGlobalValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    boolProperty.DeleteInstanceValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, Id);
                }
            }
            else if (_stringPropertyConfiguration.TryGetValue(propertyIdentifier, out var stringProperty))
            {
                if (isGlobal)
                {
                    stringProperty.DeleteGlobalValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    stringProperty.DeleteInstanceValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, Id);
                }
            }
            else if (_doublePropertyConfiguration.TryGetValue(propertyIdentifier, out var doubleProperty))
            {
                if (isGlobal)
                {
                    doubleProperty.DeleteGlobalValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    doubleProperty.DeleteInstanceValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, Id);
                }
            }
            else if (_binaryPropertyConfiguration.TryGetValue(propertyIdentifier, out var binaryProperty))
            {
                if (isGlobal)
                {
                    binaryProperty.DeleteGlobalValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    binaryProperty.DeleteInstanceValue();
                    _configurationQueryHelper.DeleteConfigProperty(propertyIdentifier, Id);
                }
            }
        }

        /// <summary>
        /// Handles change notifications by writing only to the InstanceValue slot, even when the
        /// change came from global scope. Unlike SetProperty, it makes no accessor call, so a
        /// notification is not written back to the store.
        /// </summary>
        public void OnConfigPropertyChanged(string propertyIdentifier, string value)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_stringPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new MMM(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            // The slot is set before a new entry is added, so the dictionary never holds a
            // half-filled entry.
            property.InstanceValue = value;
            if (requiresLocalAdd)
            {
                _stringPropertyConfiguration.Add(propertyIdentifier, property);
            }
        }

        /// <summary>
        /// The bool notification follows the same path: it validates the identifier, gets or
        /// creates the entry, sets the instance value, and adds the entry if it is new.
        /// </summary>
        public void OnConfigPropertyChanged(string propertyIdentifier, bool value)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_boolPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredBoolConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            property.InstanceValue = value;
            if (requiresLocalAdd)
            {
                _boolPropertyConfiguration.Add(propertyIdentifier, property);
            }
        }

        /// <summary>
        /// The long notification creates an entry the first time it sees an identifier, so a
        /// notified property can be read without Synchronize having run.
        /// </summary>
        public void OnConfigPropertyChanged(string propertyIdentifier, long value)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_longPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredLongConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            property.InstanceValue = value;
            if (requiresLocalAdd)
            {
                _longPropertyConfiguration.Add(propertyIdentifier, property);
            }
        }

        /// <summary>
        /// The double notification updates only the instance slot; the global and default slots are
        /// left unchanged.
        /// </summary>
        public void OnConfigPropertyChanged(string propertyIdentifier, double value)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_doublePropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredDoubleConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            property.InstanceValue = value;
            if (requiresLocalAdd)
            {
                _doublePropertyConfiguration.Add(propertyIdentifier, property);
            }
        }

        /// <summary>
        /// The byte-array notification stores the received array directly as the instance value.
        /// </summary>
        public void OnConfigPropertyChanged(string propertyIdentifier, byte[] value)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            var requiresLocalAdd = false;
            if (!_binaryPropertyConfiguration.TryGetValue(propertyIdentifier, out var property))
            {
                property = new StoredBinaryConfigProperty(_globalConfiguration, propertyIdentifier);
                requiresLocalAdd = true;
            }
            property.InstanceValue = value;
            if (requiresLocalAdd)
            {
                _binaryPropertyConfiguration.Add(propertyIdentifier, property);
            }
        }



        /// <summary>
        /// Clears only the instance slot and never calls the accessor. It uses the same first-match
        /// order as DeleteProperty, and an unknown identifier is ignored.
        /// </summary>
        public void OnConfigPropertyDeleted(string propertyIdentifier)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }
            if (_longPropertyConfiguration.TryGetValue(propertyIdentifier, out var longProperty))
            {
                longProperty.DeleteInstanceValue();
            }
            else if (_boolPropertyConfiguration.TryGetValue(propertyIdentifier, out var boolProperty))
            {
                boolProperty.DeleteInstanceValue();
            }
            else if (_stringPropertyConfiguration.TryGetValue(propertyIdentifier, out var stringProperty))
            {
                stringProperty.DeleteInstanceValue();
            }
            else if (_doublePropertyConfiguration.TryGetValue(propertyIdentifier, out var doubleProperty))
            {
                doubleProperty.DeleteInstanceValue();
            }
            else if (_binaryPropertyConfiguration.TryGetValue(propertyIdentifier, out var binaryProperty))
            {
                binaryProperty.DeleteInstanceValue();
            }
        }

        /// <summary>
        /// Set once in the constructor; Synchronize reads through it, and the setters and
        /// DeleteProperty write through it.
        /// </summary>
        readonly IStoredConfigurationAccessor _configurationQueryHelper;
        /// <summary>
        /// Each new property entry receives this object, which is handed to the entry's
        /// constructor.
        /// </summary>
        readonly IGlobalEngineConfiguration _globalConfiguration;
        readonly ITypeAnalyzer _typeAnalyzer;
        readonly IEngineInstanceId _INSTANCEId;
        /// <summary>
        /// Keyed by property identifier. Each of the five dictionaries is filled independently, so
        /// the same identifier may appear in more than one.
        /// </summary>
        readonly IDictionary<string, IStoredConfigPropertyInternal<long?>> _longPropertyConfiguration = new Dictionary<string, IStoredConfigPropertyInternal<long?>>();
        readonly IDictionary<string, IStoredConfigPropertyInternal<bool?>> _boolPropertyConfiguration = new Dictionary<string, IStoredConfigPropertyInternal<bool?>>();
        readonly IDictionary<string, IStoredConfigPropertyInternal<double?>> _doublePropertyConfiguration = new Dictionary<string, IStoredConfigPropertyInternal<double?>>();
        readonly IDictionary<string, IStoredConfigPropertyInternal<string>> _stringPropertyConfiguration = new Dictionary<string, IStoredConfigPropertyInternal<string>>();
        readonly IDictionary<string, IStoredConfigPropertyInternal<byte[]>> _binaryPropertyConfiguration = new Dictionary<string, IStoredConfigPropertyInternal<byte[]>>();
    }
}
