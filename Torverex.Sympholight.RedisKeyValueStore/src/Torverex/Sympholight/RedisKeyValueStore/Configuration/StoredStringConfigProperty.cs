/*
 * Resolves one string configuration setting from three layers: a value set on this instance, the
 * shared global configuration, and a default. The instance and default values live in this object.
 * The global layer is read and written straight through to the injected global configuration, so
 * changing it affects every property object that shares that store.
 */
using System;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Sympholight.RedisKeyValueStore.Properties;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
    internal class StoredStringConfigProperty : IStoredConfigPropertyInternal<string>
    {
        private readonly IGlobalEngineConfiguration _globalEngineConfiguration;
        private string _defaultValue;

        private string _instanceValue;
        private bool _hasInstanceValue;

        public StoredStringConfigProperty(IGlobalEngineConfiguration globalEngineConfiguration, string propertyIdentifier)
        {
            if (globalEngineConfiguration == null)
            {
                throw new ArgumentNullException(nameof(globalEngineConfiguration));
            }

            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }

            _globalEngineConfiguration = globalEngineConfiguration;

            PropertyIdentifier = propertyIdentifier;
        }

        public string PropertyIdentifier { get; }

        /// <summary>
        /// Precedence runs instance, then global, then default. With default "a", global "b" and no
        /// instance value the result is "b", and after InstanceValue = "c" it is "c". With nothing
        /// set it returns null, since the default field starts unset.
        /// </summary>
        public string CurrentValue
        {
            get
            {
                if (_hasInstanceValue)
                {
                    return _instanceValue;
                }
                if (_globalEngineConfiguration.GetProperty(PropertyIdentifier, out string globalValue))
                {
                    return globalValue;
                }
                return _defaultValue;
            }
        }

        public string DefaultValue
        {
            get => _defaultValue;
            set
            {
                // Null assignments are ignored here and in the other setters, so assigning null
                // cannot clear a layer.
                if (value != null)
                {
                    _defaultValue = value;
                }
            }
        }

        public string InstanceValue
        {
            get => _instanceValue;
            set
            {
                if (value != null)
                {
                    _instanceValue = value;
                    _hasInstanceValue = true;
                }
            }
        }

        public string GlobalValue
        {
            get
            {
                if (_globalEngineConfiguration.GetProperty(PropertyIdentifier, out string value))
                {
                    return value;
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    _globalEngineConfiguration.SetProperty(PropertyIdentifier, value);
                }
            }
        }

        public void DeleteGlobalValue()
        {
            _globalEngineConfiguration.DeleteProperty(PropertyIdentifier);
        }

        /// <summary>
        /// Clearing the flag makes CurrentValue fall back to the global or default value again.
        /// InstanceValue then reads as an empty string, not null.
        /// </summary>
        public void DeleteInstanceValue()
        {
            _instanceValue = string.Empty;
            _hasInstanceValue = false;
        }
    }
}
