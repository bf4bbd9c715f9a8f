/*
 * Holds typed configuration properties for one engine instance in memory, filled from and written
 * to a store reached through the accessor, and updated by change notifications. Synchronize loads
 * global entries and then instance entries, decoding each raw value with the type analyzer and
 * routing it by the resulting type to one of five dictionaries. Each dictionary maps an identifier
 * to a property object that carries separate instance, global and default values. The public
 * SetProperty and DeleteProperty overloads update the cached object first and then the store,
 * while SetPropertyInternal, SetPropertyDefaultValue and the observer callbacks change only the
 * cache. Readers get either all three stored levels or the property object's CurrentValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Sympholight.RedisKeyValueStore.Properties;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
    /// <summary>
    /// This class contains all of the properties for which this engine can request values.
    /// </summary>
    internal class EngineConfiguration : IEngineConfiguration, IConfigurationSubscriptionObserver
    {
        /// <summary>
        /// Store access. Writes and deletes pass a null engine id for global scope and Id for
        /// instance scope, so the same accessor calls serve both scopes.
        /// </summary>
        private readonly IStoredConfigurationAccessor _accessor;
        /// <summary>
        /// Handed to every property object created here; the class itself never reads it.
        /// </summary>
        private readonly IGlobalEngineConfiguration _globalEngineConfiguration;
        /// <summary>
        /// Used only by Synchronize, to turn a raw stored byte array into a Type and a decoded
        /// value.
        /// </summary>
        private readonly ITypeAnalyzer _typeAnalyzer;
        /// <summary>
        /// One dictionary per value type, all keyed by property identifier. Each typed setter looks
        /// only at its own dictionary, so one identifier can end up in several; DeleteProperty and
        /// OnConfigPropertyDeleted then act on the first match in the order long, bool, string,
        /// double, binary. Entries are added but never removed here; deletes clear values on the
        /// existing object.
        /// </summary>
        private readonly IDictionary<string, IStoredConfigPropertyInternal<long?>> _longProperties = new Dictionary<string, IStoredConfigPropertyInternal<long?>>();
        private readonly IDictionary<string, IStoredConfigPropertyInternal<bool?>> _boolProperties = new Dictionary<string, IStoredConfigPropertyInternal<bool?>>();
        private readonly IDictionary<string, IStoredConfigPropertyInternal<double?>> _doubleProperties = new Dictionary<string, IStoredConfigPropertyInternal<double?>>();
        private readonly IDictionary<string, IStoredConfigPropertyInternal<string>> _stringProperties = new Dictionary<string, IStoredConfigPropertyInternal<string>>();
        private readonly IDictionary<string, IStoredConfigPropertyInternal<byte[]>> _binaryProperties = new Dictionary<string, IStoredConfigPropertyInternal<byte[]>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EngineConfiguration"/> class.
        /// </summary>
        /// <param name="id">The EngineInstance Id.</param>
        public EngineConfiguration(IEngineInstanceId id, IStoredConfigurationAccessor accessor, IGlobalEngineConfiguration globalEngineConfiguration, ITypeAnalyzer typeAnalyzer)
        {
            // All four dependencies are required; the first null one found raises
            // ArgumentNullException naming that parameter, before any field is assigned.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            if (globalEngineConfiguration == null)
            {
                throw new ArgumentNullException("globalEngineConfiguration");
            }

            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException("typeAnalyzer");
            }

            this._accessor = accessor;
            this._globalEngineConfiguration = globalEngineConfiguration;
            this._typeAnalyzer = typeAnalyzer;
            // Id is get-only and set just here, so the instance scope this object reads and writes
            // never changes after construction.
            this.Id = id;
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        public IEngineInstanceId Id
        {
            get;
        }

        /// <summary>
        /// Loads the store's current contents into the cache without writing anything back, because
        /// it goes through the private SetPropertyInternal path rather than SetProperty. Calling it
        /// again overwrites values already cached for the same identifiers, but values cached for
        /// identifiers the store no longer returns stay as they are.
        /// </summary>
        public void Synchronize()
        {
            // Global entries are loaded first, then instance entries. Both land on the same
            // property object when the identifier and decoded type match: a global "X" decoded as
            // long 5 and an instance "X" decoded as long 7 leave one long property with
            // GlobalValue 5 and InstanceValue 7.
            foreach (KeyValuePair<string, byte[]> globalProperty in this._accessor.GetGlobalProperties())
            {
                // An empty byte array has no leading character to read, so such entries are
                // skipped entirely.
                if (globalProperty.Value.Length >= 1)
                {
                    object value;
                    // The first character of the UTF-8 decoded value is passed as a tag, together
                    // with the whole array and a start offset of 1. The analyzer returns the Type,
                    // and through the out parameter the decoded value that SetPropertyInternal
                    // casts to that type.
                    var type = this._typeAnalyzer.GetType(Encoding.UTF8.GetChars(globalProperty.Value)[0], globalProperty.Value, 1, out value);
                    
                    // true marks this as a global value, so it goes to GlobalValue rather than
                    // InstanceValue.
                    this.SetPropertyInternal(type, globalProperty, value, true);
                }
            }

            foreach (KeyValuePair<string, byte[]> instanceProperty in this._accessor.GetInstanceProperties(this.Id))
            {
                if (instanceProperty.Value.Length >= 1)
                {
                    object value;
                    var type = this._typeAnalyzer.GetType(Encoding.UTF8.GetChars(instanceProperty.Value)[0], instanceProperty.Value, 1, out value);

                    // false stores the entry as this instance's value, on the same kind of
                    // property object the global pass may already have created.
                    this.SetPropertyInternal(type, instanceProperty, value, false);
                }
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetPropertyValues(string propertyIdentifier, out string instanceValue, out string globalValue, out string defaultValue)
        {
            // All three outputs start null, so a miss returns false with nothing set. On a hit,
            // any of the three may still be null if that level holds no value.
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            IStoredConfigPropertyInternal<string> property;
            // Only the string dictionary is searched, so an identifier cached under another type
            // reports false here even though it exists.
            if (this._stringProperties.TryGetValue(propertyIdentifier, out property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetPropertyValues(string propertyIdentifier, out long? instanceValue, out long? globalValue, out long? defaultValue)
        {
            // Same pattern as the string overload, searching only the long dictionary; the
            // nullable outputs keep "not set" apart from 0.
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            IStoredConfigPropertyInternal<long?> property;
            if (this._longProperties.TryGetValue(propertyIdentifier, out property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetPropertyValues(string propertyIdentifier, out double? instanceValue, out double? globalValue, out double? defaultValue)
        {
            // Searches only the double dictionary; a value cached as long is not found here and is
            // not converted.
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            IStoredConfigPropertyInternal<double?> property;
            if (this._doubleProperties.TryGetValue(propertyIdentifier, out property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetPropertyValues(string propertyIdentifier, out bool? instanceValue, out bool? globalValue, out bool? defaultValue)
        {
            // Searches only the bool dictionary; a null output means that level has no value, not
            // false.
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            IStoredConfigPropertyInternal<bool?> property;
            if (this._boolProperties.TryGetValue(propertyIdentifier, out property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetPropertyValues(string propertyIdentifier, out byte[] instanceValue, out byte[] globalValue, out byte[] defaultValue)
        {
            // Searches only the binary dictionary; the returned arrays are whatever the property
            // object holds, and no copy is made here.
            instanceValue = null;
            globalValue = null;
            defaultValue = null;

            IStoredConfigPropertyInternal<byte[]> property;
            if (this._binaryProperties.TryGetValue(propertyIdentifier, out property))
            {
                instanceValue = property.InstanceValue;
                globalValue = property.GlobalValue;
                defaultValue = property.DefaultValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dispatches a decoded value from Synchronize to the typed SetPropertyInternal overload
        /// whose parameter matches the Type. Despite its name, globalProperty carries either a
        /// global or an instance entry, and isGlobal says which.
        /// </summary>
        private void SetPropertyInternal(Type type, KeyValuePair<string, byte[]> globalProperty, object value, bool isGlobal)
        {
            // The Type is compared exactly and value is unboxed with a direct cast, so it must be
            // boxed as exactly that type. A Type outside these five matches no branch, and the
            // entry is dropped without error.
            if (type == typeof(string))
            {
                this.SetPropertyInternal(globalProperty.Key, (string)value, isGlobal);
            }
            else if (type == typeof(long))
            {
                this.SetPropertyInternal(globalProperty.Key, (long)value, isGlobal);
            }
            else if (type == typeof(double))
            {
                this.SetPropertyInternal(globalProperty.Key, (double)value, isGlobal);
            }
            else if (type == typeof(bool))
            {
                this.SetPropertyInternal(globalProperty.Key, (bool)value, isGlobal);
            }
            else if (type == typeof(byte[]))
            {
                this.SetPropertyInternal(globalProperty.Key, (byte[])value, isGlobal);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetActivePropertyValue(string propertyIdentifier, out string propertyValue)
        {
            // On a miss the output is string.Empty rather than null. On a hit it is CurrentValue,
            // which is returned with true even when it is null.
            propertyValue = string.Empty;

            IStoredConfigPropertyInternal<string> property;
            if (this._stringProperties.TryGetValue(propertyIdentifier, out property))
            {
                propertyValue = property.CurrentValue;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetActivePropertyValue(string propertyIdentifier, out bool propertyValue)
        {
            // Returns false both when the identifier is unknown and when the property exists but
            // CurrentValue is null, so callers cannot tell these apart; in both cases the output
            // is false.
            propertyValue = false;

            IStoredConfigPropertyInternal<bool?> property;
            // The null check guards the .Value read that follows, which would otherwise throw
            // InvalidOperationException on an empty nullable.
            if (this._boolProperties.TryGetValue(propertyIdentifier, out property) && property.CurrentValue != null)
            {
                propertyValue = property.CurrentValue.Value;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetActivePropertyValue(string propertyIdentifier, out double propertyValue)
        {
            // As with bool, a missing property and a null CurrentValue both give 0 and false.
            propertyValue = 0;

            IStoredConfigPropertyInternal<double?> property;
            if (this._doubleProperties.TryGetValue(propertyIdentifier, out property) && property.CurrentValue != null)
            {
                propertyValue = property.CurrentValue.Value;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetActivePropertyValue(string propertyIdentifier, out long propertyValue)
        {
            // A missing property and a null CurrentValue both give 0 and false, so a cached 0 is
            // told apart only by the return value of true.
            propertyValue = 0;

            IStoredConfigPropertyInternal<long?> property;
            if (this._longProperties.TryGetValue(propertyIdentifier, out property) && property.CurrentValue != null)
            {
                propertyValue = property.CurrentValue.Value;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public bool GetActivePropertyValue(string propertyIdentifier, out byte[] propertyValue)
        {
            // On a miss the output is an empty array rather than null. On a hit it is
            // CurrentValue, and the method returns true without checking it for null.
            propertyValue = new byte[0];

            IStoredConfigPropertyInternal<byte[]> property;
            if (this._binaryProperties.TryGetValue(propertyIdentifier, out property))
            {
                propertyValue = property.CurrentValue;
                return true;
            }

            return false;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyInternal(string propertyIdentifier, string propertyValue, bool isGlobal = false)
        {
            // Rejects null or empty identifiers before touching the dictionary, so nothing is
            // created for a bad key.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            // Find-or-create: an existing string property is reused, so setting one level keeps
            // the other two levels already on it.
            if (!this._stringProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<string> property))
            {
                property = new StoredStringConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            // Only the chosen level changes. For example, a global set of "b" on a property with
            // instance value "a" leaves InstanceValue "a" and GlobalValue "b".
            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }

            // A new object is added only after its value is assigned, so if the assignment throws,
            // the dictionary is left without it.
            if (isNewProperty)
            {
                this._stringProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetProperty(string propertyIdentifier, string propertyValue, bool isGlobal = false)
        {
            // The cache is updated first, and its identifier check runs before the store is
            // touched, so an empty identifier throws without any store write.
            this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            if (isGlobal)
            {
                // A null engine id selects the global scope in the store.
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                // Instance-scoped writes are keyed by this object's Id.
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyDefaultValue(string propertyIdentifier, string defaultValue)
        {
            // Unlike the setters, this does not reject an empty identifier; a null one makes the
            // dictionary lookup throw ArgumentNullException. Defaults are cached only and never
            // sent to the store.
            if (!this._stringProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<string> property))
            {
                property = new StoredStringConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                this._stringProperties.Add(propertyIdentifier, property);
            }

            // Only DefaultValue changes; any instance or global value already on the property is
            // kept.
            property.DefaultValue = defaultValue;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyInternal(string propertyIdentifier, bool propertyValue, bool isGlobal = false)
        {
            // Same find-or-create and set-one-level steps as the string overload, working on the
            // bool dictionary.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._boolProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<bool?> property))
            {
                property = new StoredBoolConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }

            // Added after assignment, as in the string overload.
            if (isNewProperty)
            {
                this._boolProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetProperty(string propertyIdentifier, bool propertyValue, bool isGlobal = false)
        {
            // Cache first, then the store, with a null engine id for global scope and Id
            // otherwise.
            this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            if (isGlobal)
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyDefaultValue(string propertyIdentifier, bool defaultValue)
        {
            // Creates the bool property if needed and sets only its default; the store is not
            // written.
            if (!this._boolProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<bool?> property))
            {
                property = new StoredBoolConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                this._boolProperties.Add(propertyIdentifier, property);
            }

            property.DefaultValue = defaultValue;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyInternal(string propertyIdentifier, double propertyValue, bool isGlobal = false)
        {
            // Double version of the cache-only setter; it neither checks nor touches an entry with
            // the same identifier in the other dictionaries.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._doubleProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<double?> property))
            {
                property = new StoredDoubleConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }

            if (isNewProperty)
            {
                this._doubleProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetProperty(string propertyIdentifier, double propertyValue, bool isGlobal = false)
        {
            // Writes the double to the cache and then to the store, in the scope chosen by
            // isGlobal.
            this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            if (isGlobal)
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyDefaultValue(string propertyIdentifier, double defaultValue)
        {
            // Cache-only default for a double property, created on first use.
            if (!this._doubleProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<double?> property))
            {
                property = new StoredDoubleConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                this._doubleProperties.Add(propertyIdentifier, property);
            }

            property.DefaultValue = defaultValue;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyInternal(string propertyIdentifier, long propertyValue, bool isGlobal = false)
        {
            // Long version of the cache-only setter; the long is stored into a long? slot on the
            // property object.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._longProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<long?> property))
            {
                property = new StoredLongConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }

            if (isNewProperty)
            {
                this._longProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetProperty(string propertyIdentifier, long propertyValue, bool isGlobal = false)
        {
            // Writes the long to the cache and then to the store, in the scope chosen by isGlobal.
            this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            if (isGlobal)
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyDefaultValue(string propertyIdentifier, long defaultValue)
        {
            // Cache-only default for a long property, created on first use.
            if (!this._longProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<long?> property))
            {
                property = new StoredLongConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                this._longProperties.Add(propertyIdentifier, property);
            }

            property.DefaultValue = defaultValue;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyInternal(string propertyIdentifier, byte[] propertyValue, bool isGlobal = false)
        {
            // Binary version of the cache-only setter; the array reference is handed straight to
            // the property object without a copy here.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._binaryProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<byte[]> property))
            {
                property = new StoredBinaryConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            if (isGlobal)
            {
                property.GlobalValue = propertyValue;
            }
            else
            {
                property.InstanceValue = propertyValue;
            }

            if (isNewProperty)
            {
                this._binaryProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetProperty(string propertyIdentifier, byte[] propertyValue, bool isGlobal = false)
        {
            // Writes the array to the cache and then to the store, in the scope chosen by
            // isGlobal.
            this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);

            if (isGlobal)
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, null);
            }
            else
            {
                this._accessor.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
            }
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void SetPropertyDefaultValue(string propertyIdentifier, byte[] defaultValue)
        {
            // Cache-only default for a binary property, created on first use; the store is not
            // written.
            if (!this._binaryProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<byte[]> property))
            {
                property = new StoredBinaryConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                this._binaryProperties.Add(propertyIdentifier, property);
            }

            property.DefaultValue = defaultValue;
        }

        /// <inheritdoc cref="IEngineConfiguration"/>
        public void DeleteProperty(string propertyIdentifier, bool isGlobal = false)
        {
            // Removes one level of a property from both the cache and the store. Only the first
            // dictionary holding the identifier, in the order long, bool, string, double, binary,
            // is acted on. An identifier found in none of them produces no store call at all.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            if (this._longProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<long?> longProperty))
            {
                if (isGlobal)
                {
                    longProperty.DeleteGlobalValue();
                    // The cached global value is cleared before the store delete with a null
                    // engine id; the instance and default values are not touched here.
                    this._accessor.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    longProperty.DeleteInstanceValue();
                    // Instance scope clears only this object's instance value and deletes the
                    // store entry keyed by Id.
                    this._accessor.DeleteConfigProperty(propertyIdentifier, this.Id);
                }
            }
            else if (this._boolProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<bool?> boolProperty))
            {
                if (isGlobal)
                {
                    boolProperty.DeleteGlobalValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    boolProperty.DeleteInstanceValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, this.Id);
                }
            }
            else if (this._stringProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<string> stringProperty))
            {
                if (isGlobal)
                {
                    stringProperty.DeleteGlobalValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    stringProperty.DeleteInstanceValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, this.Id);
                }
            }
            else if (this._doubleProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<double?> doubleProperty))
            {
                if (isGlobal)
                {
                    doubleProperty.DeleteGlobalValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    doubleProperty.DeleteInstanceValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, this.Id);
                }
            }
            else if (this._binaryProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<byte[]> binaryProperty))
            {
                if (isGlobal)
                {
                    binaryProperty.DeleteGlobalValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, null);
                }
                else
                {
                    binaryProperty.DeleteInstanceValue();
                    this._accessor.DeleteConfigProperty(propertyIdentifier, this.Id);
                }
            }
        }

        /// <inheritdoc cref="IConfigurationSubscriptionObserver"/>
        public void OnConfigPropertyChanged(string propertyIdentifier, string value)
        {
            // Handles a change notification. The value is always written as the instance value and
            // is not sent to the store.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            // Creates the string property when the notification names an identifier not yet
            // cached, so values that appear after Synchronize are still picked up.
            if (!this._stringProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<string> property))
            {
                property = new StoredStringConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            property.InstanceValue = value;

            // Added only after the value is set, as in the setters.
            if (isNewProperty)
            {
                this._stringProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IConfigurationSubscriptionObserver"/>
        public void OnConfigPropertyChanged(string propertyIdentifier, bool value)
        {
            // Bool notification, with the same create-if-missing and instance-only update as the
            // string overload.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._boolProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<bool?> property))
            {
                property = new StoredBoolConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            property.InstanceValue = value;

            if (isNewProperty)
            {
                this._boolProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IConfigurationSubscriptionObserver"/>
        public void OnConfigPropertyChanged(string propertyIdentifier, long value)
        {
            // Long notification. Only the long dictionary is consulted, so a same-named property
            // of another type is left unchanged.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._longProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<long?> property))
            {
                property = new StoredLongConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            property.InstanceValue = value;

            if (isNewProperty)
            {
                this._longProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IConfigurationSubscriptionObserver"/>
        public void OnConfigPropertyChanged(string propertyIdentifier, double value)
        {
            // Double notification, applied to InstanceValue only.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._doubleProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<double?> property))
            {
                property = new StoredDoubleConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            property.InstanceValue = value;

            if (isNewProperty)
            {
                this._doubleProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IConfigurationSubscriptionObserver"/>
        public void OnConfigPropertyChanged(string propertyIdentifier, byte[] value)
        {
            // Binary notification; the array is stored as received.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            bool isNewProperty = false;

            if (!this._binaryProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<byte[]> property))
            {
                property = new StoredBinaryConfigProperty(this._globalEngineConfiguration, propertyIdentifier);
                isNewProperty = true;
            }

            property.InstanceValue = value;

            if (isNewProperty)
            {
                this._binaryProperties.Add(propertyIdentifier, property);
            }
        }

        /// <inheritdoc cref="IConfigurationSubscriptionObserver"/>
        public void OnConfigPropertyDeleted(string propertyIdentifier)
        {
            // Handles a delete notification by clearing only the instance value; global and
            // default values are not touched, and the store is not called.
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, "propertyIdentifier");
            }

            // Same first-match order as DeleteProperty; an unknown identifier is ignored without
            // error.
            if (this._longProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<long?> longProperty))
            {
                longProperty.DeleteInstanceValue();
            }
            else if (this._boolProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<bool?> boolProperty))
            {
                boolProperty.DeleteInstanceValue();
            }
            else if (this._stringProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<string> stringProperty))
            {
                stringProperty.DeleteInstanceValue();
            }
            else if (this._doubleProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<double?> doubleProperty))
            {
                doubleProperty.DeleteInstanceValue();
            }
            else if (this._binaryProperties.TryGetValue(propertyIdentifier, out IStoredConfigPropertyInternal<byte[]> binaryProperty))
            {
                binaryProperty.DeleteInstanceValue();
            }
        }
    }
}
