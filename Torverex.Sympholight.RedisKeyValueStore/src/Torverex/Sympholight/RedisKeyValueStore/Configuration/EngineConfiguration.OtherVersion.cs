using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Contracts.Internal;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
	/// <summary>
	/// Provides a strongly-typed interface to the configuration properties stored for a given engine instance.
	/// </summary>
	/// <remarks>
	/// 	<para> This object shall keep the configuration properties synchronized with the
	///             underlying <see cref="IStoredConfigurationAccessor"/>, which it refers to as the backing store.
	///     </para>
	/// </remarks>
	/// <seealso cref="IStoredConfigurationAccessor"/>
	internal class EngineConfiguration : IEngineConfiguration, IConfigurationSubscriptionObserver
	{
		#region Private Data Members

		/// <summary>
		/// Read and written by the SetProperty, DeleteProperty and Synchronize paths. Callbacks
		/// from it arrive through the IConfigurationSubscriptionObserver members.
		/// </summary>
		private readonly IStoredConfigurationAccessor backingStore;
		private readonly IGlobalEngineConfiguration global;
		private readonly ITypeAnalyzer typeAnalyzer;
		private readonly IEngineInstanceId instanceId;

		/// <summary>
		/// The five dictionaries have no locking, so concurrent calls, such as store callbacks
		/// arriving while Synchronize runs, need to be serialized by the caller.
		/// </summary>
		private readonly IDictionary<string, IStoredConfigPropertyInternal<long?>> storedValueDictForLong =
		    new Dictionary<string, IStoredConfigPropertyInternal<long?>>();
		private readonly IDictionary<string, IStoredConfigPropertyInternal<bool?>> storedValueDictForBool =
			    new Dictionary<string, IStoredConfigPropertyInternal<bool?>>();
		private readonly IDictionary<string, IStoredConfigPropertyInternal<double?>> storedValueDictForDouble =
				new Dictionary<string, IStoredConfigPropertyInternal<double?>>();
		private readonly IDictionary<string, IStoredConfigPropertyInternal<string>> storedValueDictForString =
			    new Dictionary<string, IStoredConfigPropertyInternal<string>>();
		private readonly IDictionary<string, IStoredConfigPropertyInternal<byte[]>> storedValueDictForBinary =
			    new Dictionary<string, IStoredConfigPropertyInternal<byte[]>>();

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for the object instance.
		/// </summary>
		/// <param name="currInstId">Identifies the engine instance for this configuration object.</param>
		/// <param name="configAccessor">Provides access to the stored configuration.</param>
		/// <param name="engineConfig">Provides access to global engine configuration information.</param>
		/// <param name="typeAnalyzer">Provides access to message serialization / deserialzation classes.</param>
		public EngineConfiguration(IEngineInstanceId currInstId,
			IStoredConfigurationAccessor configAccessor,
			IGlobalEngineConfiguration engineConfig,
            ITypeAnalyzer typeAnalyzer)
		{
			// Every dependency is checked before any field is set, so a failed construction leaves
			// no partially filled object.
			if (currInstId == null)
				throw new ArgumentNullException(KeyValueStoreConstants.ArgumentExceptionCurrInstIdNull);
			if (configAccessor == null)
				throw new ArgumentNullException(KeyValueStoreConstants.ArgumentExceptionConfigAccessorNull);
			if (engineConfig == null)
				throw new ArgumentNullException(KeyValueStoreConstants.ArgumentExceptionEngineConfigNull);
            if (typeAnalyzer == null)
                throw new ArgumentNullException(RedisKeyValueStoreConstants.ArgumentExceptionTypeAnalyzerNull);

            this.backingStore = configAccessor;
			this.global = engineConfig;
            this.typeAnalyzer = typeAnalyzer;
			this.instanceId = currInstId;
		}

		#endregion

		#region IEngineConfiguration Members

		/// <summary>
		/// Retrieves the unique identifier for this object instance.
		/// </summary>
		public IEngineInstanceId Id => this.instanceId;

		/// <summary>
		/// Synchronizes the contents of the configuration dictionaries with the stored configuration
		///  properties.
		/// </summary>
		/// <remarks
		/// >This method will read the following information from the configured backing store:
		/// 	<para>- all global properties;</para>
		/// 	<para>- all instance properties that correspond to this instance's identifier</para>
		/// </remarks>
		public void Synchronize()
		{
		    // Global values are loaded before instance values, so both land in the same cell for
		    // an identifier and the instance value does not get overwritten by the global pass.
		    // The dictionaries are never cleared here, so an identifier that has vanished from the
		    // store keeps its cached values after a resync.
		    var globalProps = this.backingStore.GetGlobalProperties();
		    foreach (var prop in globalProps)
		    {
		        // An empty stored value has no type marker to read, so it is skipped rather than
		        // letting the indexing below throw.
		        if (prop.Value.Length < 1)
		        {
		            continue;
		        }
		        // The first decoded character of the stored bytes is the type marker, and the
		        // payload is parsed from byte offset 1 onward. Anything written to the store must
		        // keep that one-byte prefix, or it will be read as the wrong type or dropped.
		        var t = this.typeAnalyzer.GetType(Encoding.UTF8.GetChars(prop.Value)[0], prop.Value,
		            1, out var obj);

		        // true routes the value into the global slot of the cell, not the instance slot.
		        this.CreateProperty(t, prop, obj, true);
		    }
		    // Instance values are read only for this engine's own identifier. Other instances'
		    // values are not cached here.
		    var localProps = this.backingStore.GetInstanceProperties( this.Id);
            foreach (var prop in localProps)
            {
                // Same rule as the global pass: a value with no marker byte cannot be typed and is
                // skipped.
                if (prop.Value.Length < 1)
                {
                    continue;
                }

                var t = this.typeAnalyzer.GetType(Encoding.UTF8.GetChars(prop.Value)[0], prop.Value,
                    1, out var obj);

                // false routes the value into the instance slot, next to any global value loaded
                // by the first loop.
                this.CreateProperty(t, prop, obj, false);
            }
        }

        /// <summary>
        /// Dispatches a decoded value to the typed overload for its dictionary. A type outside
        /// these five is ignored without error, so that property is simply absent from the cache.
        /// The cast must match t, so the type analyzer's returned type and its out object have to
        /// agree.
        /// </summary>
        private void CreateProperty(Type t, KeyValuePair<string, byte[]> prop, object obj, bool isGlobal)
        {
            if (t == typeof(string))
            {
                this.SetPropertyInternal(prop.Key, (string)obj, isGlobal);
            }
            else if (t == typeof(long))
            {
                this.SetPropertyInternal(prop.Key, (long)obj, isGlobal);
            }
            else if (t == typeof(double))
            {
                this.SetPropertyInternal(prop.Key, (double)obj, isGlobal);
            }
            else if (t == typeof(bool))
            {
                this.SetPropertyInternal(prop.Key, (bool)obj, isGlobal);
            }
            else if (t == typeof(byte[]))
            {
                this.SetPropertyInternal(prop.Key, (byte[])obj, isGlobal);
            }
        }

        /// <summary>
        /// Retrieves a configuration property whose type is string.
        /// </summary>
        /// <param name="propertyIdentifier">The identifier for the requested property.</param>
        /// <param name="propertyValue">Out parameter for the value of the requested property.  If
        /// the requested property was not found, this value shall be set to an empty string.</param>
        /// <returns>true if the requested property was found, false otherwise</returns>
        public bool GetActivePropertyValue(string propertyIdentifier, out string propertyValue)
		{
		    // Set before the lookup so callers get an empty string, not null, on a miss.
		    propertyValue = String.Empty;
			IStoredConfigPropertyInternal<string> valueCell;
			if (storedValueDictForString.TryGetValue(propertyIdentifier, out valueCell))
			{
				// Unlike the bool, long and double overloads, this returns true whenever the cell
				// exists, even if the resolved current value is null. That can happen when only
				// some of its values have been deleted.
				propertyValue = ((IStoredConfigProperty<string>)valueCell).CurrentValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is boolean.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="propertyValue">Out parameter for the value of the requested property.  If
		/// the requested property was not found, this value shall be set to false.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		public bool GetActivePropertyValue(string propertyIdentifier, out bool propertyValue)
		{
			// The bool, double and long getters return false both on a miss and when the cell
			// exists but resolves to no current value. A false result does not mean the identifier
			// is unknown.
			propertyValue = false;
			IStoredConfigPropertyInternal<bool?> valueCell;
			if (storedValueDictForBool.TryGetValue(propertyIdentifier, out valueCell))
			{
				// Which of instance, global or default becomes the current value is decided inside
				// the property cell, not here.
				if (((IStoredConfigProperty<bool?>)valueCell).CurrentValue.HasValue)
				{
					propertyValue = ((IStoredConfigProperty<bool?>)valueCell).CurrentValue.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is double.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="propertyValue">Out parameter for the value of the requested property.  If
		/// the requested property was not found, this value shall be set to 0.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		public bool GetActivePropertyValue(string propertyIdentifier, out double propertyValue)
		{
			propertyValue = 0;
			IStoredConfigPropertyInternal<double?> valueCell;
			if (storedValueDictForDouble.TryGetValue(propertyIdentifier, out valueCell))
			{
				if (((IStoredConfigProperty<double?>)valueCell).CurrentValue.HasValue)
				{
					propertyValue = ((IStoredConfigProperty<double?>)valueCell).CurrentValue.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is long.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="propertyValue">Out parameter for the value of the requested property.  If
		/// the requested property was not found, this value shall be set to 0.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		public bool GetActivePropertyValue(string propertyIdentifier, out long propertyValue)
		{
			propertyValue = 0;
			IStoredConfigPropertyInternal<long?> valueCell;
			if (storedValueDictForLong.TryGetValue(propertyIdentifier, out valueCell))
			{
				if (((IStoredConfigProperty<long?>)valueCell).CurrentValue.HasValue)
				{
					propertyValue = ((IStoredConfigProperty<long?>)valueCell).CurrentValue.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is binary (byte[]).
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="propertyValue">Out parameter for the value of the requested property.  If
		/// the requested property was not found, this value shall be set to an empty array of
		/// appropriate binary type.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		public bool GetActivePropertyValue(string propertyIdentifier, out byte[] propertyValue)
		{
			// A fresh zero-length array is handed out on a miss, so callers may index or take
			// Length without a null check.
			propertyValue = new byte[0];
			IStoredConfigPropertyInternal<byte[]> valueCell;
			if (storedValueDictForBinary.TryGetValue(propertyIdentifier, out valueCell))
			{
				// The returned array is whatever the cell exposes, so a caller that writes into it
				// may alter the cached value.
				propertyValue = ((IStoredConfigProperty<byte[]>)valueCell).CurrentValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is string.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="instanceValue">Out parameter for the instance value of the requested property.</param>
		/// <param name="globalValue">Out parameter for the global value of the requested property.</param>
		/// <param name="defaultValue">Out parameter for the default value of the requested property.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		/// <remarks>
		/// 	<para>This method shall set all parameters to <c>null</c> if the requested property was not found.</para>
		/// </remarks>
		/// <seealso cref="IStoredConfigProperty&lt;T&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;long&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;bool&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;double&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;byte[]&gt;"/>
		public bool GetPropertyValues(string propertyIdentifier, out string instanceValue,
				out string globalValue, out string defaultValue)
		{
			// Clearing all three outs first gives a definite null for every level that has no
			// value. It also gives nulls for the whole miss case.
			instanceValue = null;
			globalValue = null;
			defaultValue = null;
			IStoredConfigPropertyInternal<string> valueCell;
			if (storedValueDictForString.TryGetValue(propertyIdentifier, out valueCell))
			{
				// All three levels are returned as stored, with no fallback applied. The resolved
				// value comes from GetActivePropertyValue instead.
				instanceValue = valueCell.InstanceValue;
				globalValue = valueCell.GlobalValue;
				defaultValue = valueCell.DefaultValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is long.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="instanceValue">Out parameter for the instance value of the requested property.</param>
		/// <param name="globalValue">Out parameter for the global value of the requested property.</param>
		/// <param name="defaultValue">Out parameter for the default value of the requested property.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		/// <remarks>
		/// 	<para>This method shall set all parameters to <c>null</c> if the requested property was not found.</para>
		/// </remarks>
		/// <seealso cref="IStoredConfigProperty&lt;T&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;string&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;bool&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;double&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;byte[]&gt;"/>
		public bool GetPropertyValues(string propertyIdentifier, out long? instanceValue,
				out long? globalValue, out long? defaultValue)
		{
			instanceValue = null;
			globalValue = null;
			defaultValue = null;
			IStoredConfigPropertyInternal<long?> valueCell;
			if (storedValueDictForLong.TryGetValue(propertyIdentifier, out valueCell))
			{
				instanceValue = valueCell.InstanceValue;
				globalValue = valueCell.GlobalValue;
				defaultValue = valueCell.DefaultValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is double.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="instanceValue">Out parameter for the instance value of the requested property.</param>
		/// <param name="globalValue">Out parameter for the global value of the requested property.</param>
		/// <param name="defaultValue">Out parameter for the default value of the requested property.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		/// <remarks>
		/// 	<para>This method shall set all parameters to <c>null</c> if the requested property was not found.</para>
		/// </remarks>
		/// <seealso cref="IStoredConfigProperty&lt;T&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;string&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;long&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;bool&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;byte[]&gt;"/>
		public bool GetPropertyValues(string propertyIdentifier, out double? instanceValue,
				out double? globalValue, out double? defaultValue)
		{
			instanceValue = null;
			globalValue = null;
			defaultValue = null;
			IStoredConfigPropertyInternal<double?> valueCell;
			if (storedValueDictForDouble.TryGetValue(propertyIdentifier, out valueCell))
			{
				instanceValue = valueCell.InstanceValue;
				globalValue = valueCell.GlobalValue;
				defaultValue = valueCell.DefaultValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is boolean.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="instanceValue">Out parameter for the instance value of the requested property.</param>
		/// <param name="globalValue">Out parameter for the global value of the requested property.</param>
		/// <param name="defaultValue">Out parameter for the default value of the requested property.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		/// <remarks>
		/// 	<para>This method shall set all parameters to <c>null</c> if the requested property was not found.</para>
		/// </remarks>
		/// <seealso cref="IStoredConfigProperty&lt;T&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;string&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;long&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;double&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;byte[]&gt;"/>
		public bool GetPropertyValues(string propertyIdentifier, out bool? instanceValue,
				out bool? globalValue, out bool? defaultValue)
		{
			instanceValue = null;
			globalValue = null;
			defaultValue = null;
			IStoredConfigPropertyInternal<bool?> valueCell;
			if (storedValueDictForBool.TryGetValue(propertyIdentifier, out valueCell))
			{
				instanceValue = valueCell.InstanceValue;
				globalValue = valueCell.GlobalValue;
				defaultValue = valueCell.DefaultValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Retrieves a configuration property whose type is binary (byte[]).
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the requested property.</param>
		/// <param name="instanceValue">Out parameter for the instance value of the requested property.</param>
		/// <param name="globalValue">Out parameter for the global value of the requested property.</param>
		/// <param name="defaultValue">Out parameter for the default value of the requested property.</param>
		/// <returns>true if the requested property was found, false otherwise</returns>
		/// <remarks>
		/// 	<para>This method shall set all parameters to <c>null</c> if the requested property was not found.</para>
		/// </remarks>
		/// <seealso cref="IStoredConfigProperty&lt;T&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;string&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;long&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;bool&gt;"/>
		/// <seealso cref="IStoredConfigProperty&lt;double&gt;"/>
		public bool GetPropertyValues(string propertyIdentifier, out byte[] instanceValue,
				out byte[] globalValue, out byte[] defaultValue)
		{
			instanceValue = null;
			globalValue = null;
			defaultValue = null;
			IStoredConfigPropertyInternal<byte[]> valueCell;
			if (storedValueDictForBinary.TryGetValue(propertyIdentifier, out valueCell))
			{
				instanceValue = valueCell.InstanceValue;
				globalValue = valueCell.GlobalValue;
				defaultValue = valueCell.DefaultValue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets the value of a string configuration property without propagating it to the backing store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		public void SetPropertyInternal(string propertyIdentifier, string propertyValue, bool isGlobal = false)
		{
			// Null and empty identifiers are rejected here. The SetPropertyDefaultValue overloads
			// have no such check, so an empty identifier can still get a default.
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<string> valueCell;
			// Identifiers are kept per type. The same identifier may sit in several dictionaries
			// at once, because nothing here checks the other four.
			if (!storedValueDictForString.TryGetValue(propertyIdentifier, out valueCell))
			{
				// New cells get the global configuration object, which they may use in resolving
				// their current value.
				valueCell = new StoredStringConfigProperty(global, propertyIdentifier);
				isNew = true;
			}

			if (isGlobal)
			{
				// Only one slot is touched, so setting the instance value leaves the global and
				// default values of the cell in place, and the reverse holds too.
				valueCell.GlobalValue = propertyValue;
			}
			else
			{
				valueCell.InstanceValue = propertyValue;
			}
			// The cell joins the dictionary only after the value has been assigned. If the
			// assignment throws, no half-filled cell is left behind.
			if (isNew)
			{
				storedValueDictForString.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Sets the configuration property value.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The instance-specific value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		/// <remarks>
		/// 	<para>This method shall propagate the property value to the backing store; the
		/// 		backing store shall provide this notification to all subscribers of the property.
		/// 	</para>
		/// </remarks>
		public void SetProperty(string propertyIdentifier, string propertyValue, bool isGlobal = false)
		{
			// The cache is updated before the store is written. If the store call throws, the
			// local value has already changed and the two stay out of step until the next
			// Synchronize.
			this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);
			// Omitting the instance id writes the global key, and passing this.Id writes this
			// engine's instance key. The same split is used by DeleteProperty.
			if (isGlobal)
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue);
			else
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
		}

		/// <summary>
		/// Sets the default value of a string configuration property.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="defaultValue">The default value of the property.</param>
		public void SetPropertyDefaultValue(string propertyIdentifier, string defaultValue)
		{
			// A null identifier makes the dictionary lookup throw ArgumentNullException instead of
			// the ArgumentException the setters use.
			IStoredConfigPropertyInternal<string> valueCell;
			if (!storedValueDictForString.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredStringConfigProperty(global, propertyIdentifier);
				// A default may create a cell with no instance or global value. The cell then
				// counts as found in both getters.
				storedValueDictForString.Add(propertyIdentifier, valueCell);
			}
			// Defaults stay local to this object and are never written to the backing store, so
			// they must be set again after each construction.
			valueCell.DefaultValue = defaultValue;
		}

		/// <summary>
		/// Sets the value of a boolean configuration property without propagating it to the backing store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		public void SetPropertyInternal(string propertyIdentifier, bool propertyValue, bool isGlobal = false)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<bool?> valueCell;
			if (!storedValueDictForBool.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredBoolConfigProperty(global, propertyIdentifier);
				isNew = true;
			}

			if (isGlobal)
			{
				valueCell.GlobalValue = propertyValue;
			}
			else
			{
				valueCell.InstanceValue = propertyValue;
			}
			if (isNew)
			{
				storedValueDictForBool.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Sets the configuration property value.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The instance-specific value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		/// <remarks>
		/// 	<para>This method shall propagate the property value to the backing store; the
		/// 		backing store shall provide this notification to all subscribers of the property.
		/// 	</para>
		/// </remarks>
		public void SetProperty(string propertyIdentifier, bool propertyValue, bool isGlobal = false)
		{
			this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);
			if (isGlobal)
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue);
			else
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
		}

		/// <summary>
		/// Sets the default value of a boolean configuration property.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="defaultValue">The default value of the property.</param>
		public void SetPropertyDefaultValue(string propertyIdentifier, bool defaultValue)
		{
			IStoredConfigPropertyInternal<bool?> valueCell;
			if (!storedValueDictForBool.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredBoolConfigProperty(global, propertyIdentifier);
				storedValueDictForBool.Add(propertyIdentifier, valueCell);
			}
			valueCell.DefaultValue = defaultValue;
		}

		/// <summary>
		/// Sets the value of a double configuration property without propagating it to the backing store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		public void SetPropertyInternal(string propertyIdentifier, double propertyValue, bool isGlobal = false)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<double?> valueCell;
			if (!storedValueDictForDouble.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredDoubleConfigProperty(global, propertyIdentifier);
				isNew = true;
			}

			if (isGlobal)
			{
				valueCell.GlobalValue = propertyValue;
			}
			else
			{
				valueCell.InstanceValue = propertyValue;
			}
			if (isNew)
			{
				storedValueDictForDouble.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Sets the configuration property value.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The instance-specific value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		/// <remarks>
		/// 	<para>This method shall propagate the property value to the backing store; the
		/// 		backing store shall provide this notification to all subscribers of the property.
		/// 	</para>
		/// </remarks>
		public void SetProperty(string propertyIdentifier, double propertyValue, bool isGlobal = false)
		{
			this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);
			if (isGlobal)
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue);
			else
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
		}

		/// <summary>
		/// Sets the default value of a double configuration property.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="defaultValue">The default value of the property.</param>
		public void SetPropertyDefaultValue(string propertyIdentifier, double defaultValue)
		{
			IStoredConfigPropertyInternal<double?> valueCell;
			if (!storedValueDictForDouble.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredDoubleConfigProperty(global, propertyIdentifier);
				storedValueDictForDouble.Add(propertyIdentifier, valueCell);
			}
			valueCell.DefaultValue = defaultValue;
		}

		/// <summary>
		/// Sets the value of a long configuration property without propagating it to the backing store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		public void SetPropertyInternal(string propertyIdentifier, long propertyValue, bool isGlobal = false)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<long?> valueCell;
			if (!storedValueDictForLong.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredLongConfigProperty(global, propertyIdentifier);
				isNew = true;
			}

			if (isGlobal)
			{
				valueCell.GlobalValue = propertyValue;
			}
			else
			{
				valueCell.InstanceValue = propertyValue;
			}
			if (isNew)
			{
				storedValueDictForLong.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Sets the configuration property value.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The instance-specific value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		/// <remarks>
		/// 	<para>This method shall propagate the property value to the backing store; the
		/// 		backing store shall provide this notification to all subscribers of the property.
		/// 	</para>
		/// </remarks>
		public void SetProperty(string propertyIdentifier, long propertyValue, bool isGlobal = false)
		{
			this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);
			if (isGlobal)
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue);
			else
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
		}

		/// <summary>
		/// Sets the default value of a long configuration property.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="defaultValue">The default value of the property.</param>
		public void SetPropertyDefaultValue(string propertyIdentifier, long defaultValue)
		{
			IStoredConfigPropertyInternal<long?> valueCell;
			if (!storedValueDictForLong.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredLongConfigProperty(global, propertyIdentifier);
				storedValueDictForLong.Add(propertyIdentifier, valueCell);
			}
			valueCell.DefaultValue = defaultValue;
		}

		/// <summary>
		/// Sets the value of a byte[] configuration property without propagating it to the backing store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		public void SetPropertyInternal(string propertyIdentifier, byte[] propertyValue, bool isGlobal = false)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<byte[]> valueCell;
			if (!storedValueDictForBinary.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredBinaryConfigProperty(global, propertyIdentifier);
				isNew = true;
			}

			if (isGlobal)
			{
				valueCell.GlobalValue = propertyValue;
			}
			else
			{
				valueCell.InstanceValue = propertyValue;
			}
			if (isNew)
			{
				storedValueDictForBinary.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Sets the configuration property value.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="propertyValue">The instance-specific value of the property.</param>
		/// <param name="isGlobal">If true, sets the global value of the property; false sets
		/// the instance value.</param>
		/// <remarks>
		/// 	<para>This method shall propagate the property value to the backing store; the
		/// 		backing store shall provide this notification to all subscribers of the property.
		/// 	</para>
		/// </remarks>
		public void SetProperty(string propertyIdentifier, byte[] propertyValue, bool isGlobal = false)
		{
			this.SetPropertyInternal(propertyIdentifier, propertyValue, isGlobal);
			if (isGlobal)
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue);
			else
				backingStore.SetConfigProperty(propertyIdentifier, propertyValue, this.Id);
		}

		/// <summary>
		/// Sets the default value of a byte[] configuration property.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property.</param>
		/// <param name="defaultValue">The default value of the property.</param>
		public void SetPropertyDefaultValue(string propertyIdentifier, byte[] defaultValue)
		{
			IStoredConfigPropertyInternal<byte[]> valueCell;
			if (!storedValueDictForBinary.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredBinaryConfigProperty(global, propertyIdentifier);
				storedValueDictForBinary.Add(propertyIdentifier, valueCell);
			}
			valueCell.DefaultValue = defaultValue;
		}

		/// <summary>
		/// Deletes a configuration property.
		/// </summary>
		/// <param name="propertyIdentifier">Identifies the property to be deleted.</param>
		/// <param name="isGlobal">true to delete the global value; false to delete the instance value.</param>
		public void DeleteProperty(string propertyIdentifier, bool isGlobal = false)
		{
			// Unlike SetPropertyDefaultValue, deletion requires a non-empty identifier.
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}


			// The dictionaries are searched in a fixed order: long, bool, string, double, binary.
			// Only the first one holding the identifier is affected, so a name that also exists
			// under another type keeps its other cell.
			IStoredConfigPropertyInternal<long?> valueCellLong;
			// An identifier that is not cached is never deleted from the backing store.
			// Synchronize must have loaded it, or it must have been set here, for a delete to
			// reach the store.
			if (storedValueDictForLong.TryGetValue(propertyIdentifier, out valueCellLong))
			{
				if (isGlobal)
				{
					// Only the global slot is cleared. The cell stays in the dictionary with any
					// instance and default values, so later lookups can still find it.
					valueCellLong.DeleteGlobalValue();
					// This deletes the global key, which affects every engine instance that reads
					// it.
					backingStore.DeleteConfigProperty(propertyIdentifier);
				}
				else
				{
					// The cache is cleared before the store call. If that call throws, the local
					// value is already gone.
					valueCellLong.DeleteInstanceValue();
					backingStore.DeleteConfigProperty(propertyIdentifier, this.Id);
				}
				// The return stops the search, so duplicates in later dictionaries are left alone.
				return;
			}
			IStoredConfigPropertyInternal<bool?> valueCellBool;
			if (storedValueDictForBool.TryGetValue(propertyIdentifier, out valueCellBool))
			{
				if (isGlobal)
				{
					valueCellBool.DeleteGlobalValue();
					backingStore.DeleteConfigProperty(propertyIdentifier);
				}
				else
				{
					valueCellBool.DeleteInstanceValue();
					backingStore.DeleteConfigProperty(propertyIdentifier, this.Id);
				}
				return;
			}
			IStoredConfigPropertyInternal<string> valueCellString;
			if (storedValueDictForString.TryGetValue(propertyIdentifier, out valueCellString))
			{
				if (isGlobal)
				{
					valueCellString.DeleteGlobalValue();
					backingStore.DeleteConfigProperty(propertyIdentifier);
				}
				else
				{
					valueCellString.DeleteInstanceValue();
					backingStore.DeleteConfigProperty(propertyIdentifier, this.Id);
				}
				return;
			}
			IStoredConfigPropertyInternal<double?> valueCellDouble;
			if (storedValueDictForDouble.TryGetValue(propertyIdentifier, out valueCellDouble))
			{
				if (isGlobal)
				{
					valueCellDouble.DeleteGlobalValue();
					backingStore.DeleteConfigProperty(propertyIdentifier);
				}
				else
				{
					valueCellDouble.DeleteInstanceValue();
					backingStore.DeleteConfigProperty(propertyIdentifier, this.Id);
				}
				return;
			}
			IStoredConfigPropertyInternal<byte[]> valueCellBinary;
			if (storedValueDictForBinary.TryGetValue(propertyIdentifier, out valueCellBinary))
			{
				if (isGlobal)
				{
					valueCellBinary.DeleteGlobalValue();
					backingStore.DeleteConfigProperty(propertyIdentifier);
				}
				else
				{
					valueCellBinary.DeleteInstanceValue();
					backingStore.DeleteConfigProperty(propertyIdentifier, this.Id);
				}
			}
		}

		/// <summary>
		/// Provides notification that the instance value has been changed in the backing
		/// store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property that was affected.</param>
		/// <param name="value">The new instance value of the property.</param>
		public void OnConfigPropertyChanged(string propertyIdentifier, string value)
		{
			// Notifications from the backing store always land in the instance slot. A change
			// announced here never alters the global or default value of the cell.
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<string> valueCell;
			// A notification for an identifier not yet cached creates the cell, so the cache can
			// gain entries that Synchronize never read.
			if (!storedValueDictForString.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredStringConfigProperty(global, propertyIdentifier);
				isNew = true;
			}
			// Only the cache is written. Echoing the value back to the store would announce the
			// same change again.
			valueCell.InstanceValue = value;

			if (isNew)
			{
				storedValueDictForString.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Provides notification that the instance value has been changed in the backing
		/// store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property that was affected.</param>
		/// <param name="value">The new instance value of the property.</param>
		public void OnConfigPropertyChanged(string propertyIdentifier, bool value)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<bool?> valueCell;
			if (!storedValueDictForBool.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredBoolConfigProperty(global, propertyIdentifier);
				isNew = true;
			}
			valueCell.InstanceValue = value;

			if (isNew)
			{
				storedValueDictForBool.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Provides notification that the instance value has been changed in the backing
		/// store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property that was affected.</param>
		/// <param name="value">The new instance value of the property.</param>
		public void OnConfigPropertyChanged(string propertyIdentifier, long value)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<long?> valueCell;
			if (!storedValueDictForLong.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredLongConfigProperty(global, propertyIdentifier);
				isNew = true;
			}
			valueCell.InstanceValue = value;

			if (isNew)
			{
				storedValueDictForLong.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Provides notification that the instance value has been changed in the backing
		/// store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property that was affected.</param>
		/// <param name="value">The new instance value of the property.</param>
		public void OnConfigPropertyChanged(string propertyIdentifier, double value)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<double?> valueCell;
			if (!storedValueDictForDouble.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredDoubleConfigProperty(global, propertyIdentifier);
				isNew = true;
			}
			valueCell.InstanceValue = value;

			if (isNew)
			{
				storedValueDictForDouble.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Provides notification that the instance value has been changed in the backing
		/// store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier for the property that was affected.</param>
		/// <param name="value">The new instance value of the property.</param>
		public void OnConfigPropertyChanged(string propertyIdentifier, byte[] value)
		{
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			bool isNew = false;
			IStoredConfigPropertyInternal<byte[]> valueCell;
			if (!storedValueDictForBinary.TryGetValue(propertyIdentifier, out valueCell))
			{
				valueCell = new StoredBinaryConfigProperty(global, propertyIdentifier);
				isNew = true;
			}
			valueCell.InstanceValue = value;

			if (isNew)
			{
				storedValueDictForBinary.Add(propertyIdentifier, valueCell);
			}
		}

		/// <summary>
		/// Provides notification that the instance value has been removed in the backing store.
		/// </summary>
		/// <param name="propertyIdentifier">The identifier of the property that was affected.</param>
		public void OnConfigPropertyDeleted(string propertyIdentifier)
		{
			// Called by the backing store when an instance value is removed. Nothing is written
			// back to the store from here.
			if (String.IsNullOrEmpty(propertyIdentifier))
			{
				throw new ArgumentException(RedisKeyValueStoreConstants.ArgumentExceptionIdentifierNullOrEmpty,
						KeyValueStoreConstants.ArgumentExceptionPropertyIdentifierParam);
			}

			// The same search order as DeleteProperty is used, and only the first matching cell
			// loses its instance value. An unknown identifier is silently ignored.
			IStoredConfigPropertyInternal<long?> valueCellLong;
			if (storedValueDictForLong.TryGetValue(propertyIdentifier, out valueCellLong))
			{
				// The cell is kept, so its global and default values still resolve after the
				// instance value is gone.
				valueCellLong.DeleteInstanceValue();
				return;
			}
			IStoredConfigPropertyInternal<bool?> valueCellBool;
			if (storedValueDictForBool.TryGetValue(propertyIdentifier, out valueCellBool))
			{
				valueCellBool.DeleteInstanceValue();
				return;
			}
			IStoredConfigPropertyInternal<string> valueCellString;
			if (storedValueDictForString.TryGetValue(propertyIdentifier, out valueCellString))
			{
				valueCellString.DeleteInstanceValue();
				return;
			}
			IStoredConfigPropertyInternal<double?> valueCellDouble;
			if (storedValueDictForDouble.TryGetValue(propertyIdentifier, out valueCellDouble))
			{
				valueCellDouble.DeleteInstanceValue();
				return;
			}
			IStoredConfigPropertyInternal<byte[]> valueCellBinary;
			if (storedValueDictForBinary.TryGetValue(propertyIdentifier, out valueCellBinary))
			{
				valueCellBinary.DeleteInstanceValue();
			}
		}
		#endregion

	}
}
