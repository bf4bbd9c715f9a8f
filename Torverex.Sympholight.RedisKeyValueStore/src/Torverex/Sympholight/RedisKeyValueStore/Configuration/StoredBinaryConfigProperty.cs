/*
 * Resolves one binary configuration value from three layers: an instance value held by this
 * object, the shared global configuration, and a default. CurrentValue returns the instance value
 * once one has been set, otherwise the global value if the global store has the identifier,
 * otherwise DefaultValue. Global reads, writes and deletes go straight to the
 * IGlobalEngineConfiguration given at construction.
 */
using System;
using A;
using Torverex.Contracts.Internal.KeyValueStore;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
    public class StoredBinaryConfigProperty : IStoredConfigPropertyInternal<byte[]>, IStoredConfigProperty<byte[]>
    {
        private readonly IGlobalEngineConfiguration globalConfiguration;

        private byte[] instanceValue;

        /// <summary>
        /// This flag, not a null check on instanceValue, decides whether the instance layer is
        /// used.
        /// </summary>
        private bool hasInstanceValue;

        private readonly string identifier;

        private byte[] defaultValue;

        public string PropertyIdentifier => identifier;

        public byte[] CurrentValue
        {
            get
            {
                if (hasInstanceValue)
                {
                    return instanceValue;
                }
                // The global value wins over the default only when the global store reports the
                // identifier present; a stored empty array still wins.
                if (globalConfiguration.GetProperty(PropertyIdentifier, out byte[] value))
                {
                    return value;
                }
                return DefaultValue;
            }
        }

        public byte[] DefaultValue
        {
            get
            {
                return defaultValue;
            }
            set
            {
                defaultValue = value;
            }
        }

        public byte[] InstanceValue
        {
            get
            {
                return instanceValue;
            }
            set
            {
                // Null is ignored instead of clearing the value, so DeleteInstanceValue is the
                // only way back to the global and default layers.
                if (value != null)
                {
                    instanceValue = value;
                    hasInstanceValue = true;
                }
            }
        }

        public byte[] GlobalValue
        {
            get
            {
                if (globalConfiguration.GetProperty(PropertyIdentifier, out byte[] value))
                {
                    return value;
                }
                // A missing global entry comes back as null here, not as the empty array the
                // global store returns on a miss.
                return null;
            }
            set
            {
                // Null writes are dropped, so this property never sends a null to the global
                // store.
                if (value != null)
                {
                    globalConfiguration.SetProperty(PropertyIdentifier, value);
                }
            }
        }

        /// <summary>
        /// Both arguments are checked before anything is stored, and the identifier stays fixed for
        /// the object's lifetime.
        /// </summary>
        public StoredBinaryConfigProperty(IGlobalEngineConfiguration globalEngineConfiguration, string propertyIdentifier)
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

        /// <summary>
        /// With GlobalEngineConfiguration this deletes from the first typed dictionary holding the
        /// identifier, which need not be the binary one.
        /// </summary>
        public void DeleteGlobalValue()
        {
            globalConfiguration.DeleteProperty(PropertyIdentifier);
        }

        public void DeleteInstanceValue()
        {
            instanceValue = null;
            hasInstanceValue = false;
        }
    }
}
