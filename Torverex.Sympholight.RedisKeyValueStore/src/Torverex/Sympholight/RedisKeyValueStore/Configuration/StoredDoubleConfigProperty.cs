using System;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
	/// <summary>
	/// Represents a key-value property (part of dynamic engine config) that has a default (null) value.
	/// </summary>
	public class StoredDoubleConfigProperty : IStoredConfigPropertyInternal<double?>
	{
		readonly IGlobalEngineConfiguration _globalEngineConfiguration;
		double? _defaultValue;

		double? _instanceValue;
		bool _instanceValueWasSet;

		readonly string _propertyIdentifier;


		/// <summary>
		/// Creates a property instance.
		/// </summary>
		/// <param name="globalEngineConfiguration">The global engine configuration in which property values will be stored and retrieved.</param>
		/// <param name="propertyIdentifier">The string identifier of the property (key under which the value is stored in the key-value store).</param>
		public StoredDoubleConfigProperty (IGlobalEngineConfiguration globalEngineConfiguration, string propertyIdentifier)
		{
			if (globalEngineConfiguration == null)
				throw new ArgumentNullException (nameof (globalEngineConfiguration));
			if (string.IsNullOrEmpty (propertyIdentifier))
				throw new ArgumentException (Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof (propertyIdentifier));

			_globalEngineConfiguration = globalEngineConfiguration;
			_propertyIdentifier = propertyIdentifier;
		}


		public string PropertyIdentifier { get { return _propertyIdentifier; } }

		public double? CurrentValue
		{
			get 
			{
				// The instance flag wins even over a stored global value, so a local override
				// hides later global changes until DeleteInstanceValue runs.
				if (_instanceValueWasSet)
					return _instanceValue;

				// if set in global config, return that value
				double globalValue;
				// Only consulted when no instance value is set; a missing key falls through to the
				// default, which stays null until DefaultValue is assigned.
				if (_globalEngineConfiguration.GetProperty (PropertyIdentifier, out globalValue))
					return globalValue;

				// otherwise, return default value
				return _defaultValue;
			}
		}

		public double? DefaultValue 
		{
			get { return _defaultValue; } 
			set
			{
				// Null is ignored rather than clearing the default, so once set a default can be
				// replaced but never removed.
				if (value == null)
					return;

				_defaultValue = value.Value;
			}
		}
		
		/// <summary>
		/// Gets/sets the value specific to an instance (bypassing global configuration setting).
		/// </summary>
		public double? InstanceValue
		{ 
			get { return _instanceValue; }
			set
			{
				// Assigning null is ignored and keeps any earlier override; DeleteInstanceValue is
				// the only way to drop it.
				if (value == null)
					return;

				_instanceValue = value.Value;
				_instanceValueWasSet = true;
			}
		}

		public double? GlobalValue
		{
			get
			{
				double globalValue;
				if (_globalEngineConfiguration.GetProperty (PropertyIdentifier, out globalValue))
					return globalValue;

				// Null here means the key is absent, so callers can tell it apart from a stored
				// value.
				return null;
			}
			set
			{
				if (value == null)
					return;

				// store value in config; no need to handle "instance value" flag
				_globalEngineConfiguration.SetProperty (PropertyIdentifier, value.Value);
			}
		}

		public void DeleteGlobalValue ()
		{
			_globalEngineConfiguration.DeleteProperty (PropertyIdentifier);
		}

		public void DeleteInstanceValue ()
		{
			// Clearing the flag is what reverts CurrentValue to the global or default value; after
			// this, InstanceValue reads 0, not null.
			_instanceValue = 0;
			_instanceValueWasSet = false;
		}
	}
}
