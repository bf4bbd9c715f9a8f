using System;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	/// <summary>
	/// String counterpart of the stored config properties, with the same precedence: instance
	/// value, then global value, then default.
	/// </summary>
	internal sealed class StoredStringProperty : IStoredConfigPropertyInternal<string>
	{
		readonly IGlobalEngineConfiguration _globalEngineConfiguration;
		string _defaultValue;

		string _instanceValue;
		bool _instanceValueWasSet;

		readonly string _propertyIdentifier;


		/// <summary>
		/// Creates a property instance.
		/// </summary>
		/// <param name="globalEngineConfiguration">The global engine configuration in which property values will be stored and retrieved.</param>
		/// <param name="propertyIdentifier">The string identifier of the property (key under which the value is stored in the key-value store).</param>
		public StoredStringProperty (IGlobalEngineConfiguration globalEngineConfiguration, string propertyIdentifier)
		{
			if (globalEngineConfiguration == null)
				throw new ArgumentNullException (nameof (globalEngineConfiguration));
			if (string.IsNullOrEmpty (propertyIdentifier))
				throw new ArgumentException (Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof (propertyIdentifier));

			_globalEngineConfiguration = globalEngineConfiguration;
			_propertyIdentifier = propertyIdentifier;
		}


		public string PropertyIdentifier { get { return _propertyIdentifier; } }
		
		public string CurrentValue
		{
			get 
			{ 
				// The instance flag wins even over a stored global value; an empty string set as
				// instance value is returned as is.
				if (_instanceValueWasSet)
					return _instanceValue;

				// if set in global config, return that value
				string globalValue;
				if (_globalEngineConfiguration.GetProperty (PropertyIdentifier, out globalValue))
					return globalValue;

				// otherwise, return default value
				return _defaultValue;
			}
		}

		public string DefaultValue 
		{
			get { return _defaultValue; } 
			set
			{
				// Null is ignored, so the default cannot be cleared once set; an empty string is
				// accepted.
				if (value == null)
					return;

				_defaultValue = value;
			}
		}
		
		/// <summary>
		/// Gets/sets the value specific to an instance (bypassing global configuration setting).
		/// </summary>
		public string InstanceValue
		{ 
			get { return _instanceValue; }
			set
			{
				// Null is ignored and keeps any earlier override; DeleteInstanceValue is the only
				// way to drop it.
				if (value == null)
					return;

				_instanceValue = value;
				_instanceValueWasSet = true;
			}
		}

		public string GlobalValue
		{
			get
			{
				string globalValue;
				if (_globalEngineConfiguration.GetProperty (PropertyIdentifier, out globalValue))
					return globalValue;

				// Null means the key is absent from the shared store.
				return null;
			}
			set
			{
				if (value == null)
					return;

				// store value in config; no need to handle "instance value" flag
				_globalEngineConfiguration.SetProperty (PropertyIdentifier, value);
			}
		}

		public void DeleteGlobalValue ()
		{
			_globalEngineConfiguration.DeleteProperty (PropertyIdentifier);
		}

		public void DeleteInstanceValue ()
		{
			// Clearing the flag reverts CurrentValue to the global or default value; InstanceValue
			// then reads an empty string.
			_instanceValue = string.Empty;
			_instanceValueWasSet = false;
		}
	}
}
