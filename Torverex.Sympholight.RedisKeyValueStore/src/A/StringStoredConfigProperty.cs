/*
 * Resolves one string setting in three tiers: a per-object instance value, else the value in the
 * shared global configuration under the same identifier, else a local default. The instance value
 * and the default live in this object. The global tier is read and written through the shared
 * configuration, so other objects using the same identifier see global changes.
 */
namespace A
{
    using System;
    using Torverex.Contracts.Internal.KeyValueStore;

    internal class StringStoredConfigProperty : IStoredConfigPropertyInternal<string>, IStoredConfigProperty<string>
    {
        private readonly IGlobalEngineConfiguration globalConfiguration;

        private string defaultValue;

        private string instanceValue;

        /// <summary>
        /// This flag is needed because DeleteInstanceValue leaves instanceValue as an empty string,
        /// which is also a valid instance value.
        /// </summary>
        private bool hasInstanceValue;

        private readonly string propertyIdentifier;

        public string PropertyIdentifier => this.propertyIdentifier;

        /// <summary>
        /// For example, with default "a", global "b" and no instance value, this returns "b"; after
        /// InstanceValue = "c" it returns "c". With no tier set it returns null, because
        /// defaultValue starts unset.
        /// </summary>
        public string CurrentValue
        {
            get
            {
                if (this.hasInstanceValue)
                {
                    return this.instanceValue;
                }

                bool globalValue = this.globalConfiguration.GetProperty(PropertyIdentifier, out string propertyValue);
                if (globalValue)
                {
                    return propertyValue;
                }

                return this.defaultValue;
            }
        }

        public string DefaultValue
        {
            get
            {
                return this.defaultValue;
            }
            // All three setters ignore null, so setting null never clears a tier; the Delete
            // methods clear the instance and global tiers.
            set
            {
                if (value != null)
                {
                    this.defaultValue = value;
                }
            }
        }

        public string InstanceValue
        {
            get
            {
                return this.instanceValue;
            }
            set
            {
                if (value != null)
                {
                    this.instanceValue = value;
                    this.hasInstanceValue = true;
                }
            }
        }

        public string GlobalValue
        {
            get
            {
                if (this.globalConfiguration.GetProperty(this.PropertyIdentifier, out string propertyValue))
                {
                    return propertyValue;
                }

                // Reports absence as null, unlike CurrentValue, which falls back to the default.
                return null;
            }
            set
            {
                if (value != null)
                {
                    this.globalConfiguration.SetProperty(this.PropertyIdentifier, value);
                }
            }
        }

        public StringStoredConfigProperty(IGlobalEngineConfiguration globalConfiguration, string propertyIdentifier)
        {
            if (globalConfiguration == null)
            {
                throw new ArgumentNullException(LTE.H(33192));
            }

            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(MUE.ArgumentExceptionIdentifierNullOrEmpty, LTE.H(2337));
            }

            this.globalConfiguration = globalConfiguration;
            this.propertyIdentifier = propertyIdentifier;
        }

        public void DeleteGlobalValue()
        {
            this.globalConfiguration.DeleteProperty(this.PropertyIdentifier);
        }

        public void DeleteInstanceValue()
        {
            this.instanceValue = string.Empty;
            this.hasInstanceValue = false;
        }
    }
}
