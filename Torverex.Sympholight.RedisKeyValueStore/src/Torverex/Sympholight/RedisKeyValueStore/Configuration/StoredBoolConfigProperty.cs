/*
 * Does for a bool what the binary property does for an array, using bool? so that null can stand
 * for no value. CurrentValue returns the instance value once set, otherwise the global bool,
 * otherwise the default, which stays null until a non-null default is assigned. The default,
 * instance and global setters all ignore null, so clearing a layer goes through the Delete
 * methods.
 */
using System;
using A;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
    public class StoredBoolConfigProperty : IStoredConfigPropertyInternal<bool?>, IStoredConfigProperty<bool?>
    {
        private readonly IGlobalEngineConfiguration globalConfiguration;

        private bool? defaultValue;

        private bool? instanceValue;

        /// <summary>
        /// This flag, not instanceValue, decides whether the instance layer is used.
        /// </summary>
        private bool hasInstanceValue;

        private readonly string identifier;

        public string PropertyIdentifier => identifier;

        public bool? CurrentValue
        {
            get
            {
                if (hasInstanceValue)
                {
                    return instanceValue;
                }
                // Example: with no instance value, a global true and a default of false, this
                // returns true; with no global entry it returns the default, false.
                if (globalConfiguration.GetProperty(PropertyIdentifier, out bool value))
                {
                    return value;
                }
                return defaultValue;
            }
        }

        public bool? DefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                // Assigning null keeps the earlier default.
                if (value.HasValue)
                {
                    defaultValue = value.Value;
                }
            }
        }

        public bool? InstanceValue
        {
            get
            {
                return instanceValue;
            }
            set
            {
                if (value.HasValue)
                {
                    instanceValue = value.Value;
                    hasInstanceValue = true;
                }
            }
        }

        public bool? GlobalValue
        {
            get
            {
                if (globalConfiguration.GetProperty(PropertyIdentifier, out bool value))
                {
                    return value;
                }
                // Null here tells a missing global entry apart from a stored false, which the
                // false out value of GetProperty alone could not.
                return null;
            }
            set
            {
                // Null writes are dropped, so this property never changes the global store with a
                // null.
                if (value.HasValue)
                {
                    globalConfiguration.SetProperty(PropertyIdentifier, value.Value);
                }
            }
        }

        public StoredBoolConfigProperty(IGlobalEngineConfiguration globalEngineConfiguration, string propertyIdentifier)
        {
            if (globalEngineConfiguration == null)
            {
                throw new ArgumentNullException(UMM.K(33192));
            }
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(2337));
            }
            globalConfiguration = globalEngineConfiguration;
            identifier = propertyIdentifier;
        }

        public void DeleteGlobalValue()
        {
            globalConfiguration.DeleteProperty(PropertyIdentifier);
        }

        /// <summary>
        /// Clearing the flag is what returns CurrentValue to the global and default layers;
        /// afterwards the InstanceValue getter reads false, not null.
        /// </summary>
        public void DeleteInstanceValue()
        {
            instanceValue = new bool?(false);
            hasInstanceValue = false;
        }
    }
}
