/*
 * Builds per-instance engine configurations filled with fixed defaults, and keeps a process-wide
 * set of typed global properties that raises a change event on each add, update or delete.
 * EngineConfigurationBuilder checks its three collaborators at construction and hands them, with
 * the instance id, to each KMM it creates, then sets that object's defaults through the
 * IEngineConfiguration interface. GlobalEngineConfiguration keeps one dictionary per value type,
 * so the same identifier can hold, for example, a string and a bool at once, and each read looks
 * only in the dictionary that matches its out type. Its observer callbacks forward to SetProperty
 * and DeleteProperty, so changes arriving from outside take the same path and raise the same
 * events as direct calls.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net.Core;

namespace A
{
    /// <summary>
    /// Creates a new configuration object on every BuildConfiguration call and keeps no
    /// per-instance state itself, so one builder can serve many engine instances.
    /// </summary>
    internal sealed class EngineConfigurationBuilder : IEngineConfigurationBuilder
    {
        /// <summary>
        /// The three collaborators are passed unchanged to every configuration this builder
        /// creates.
        /// </summary>
        private readonly IStoredConfigurationAccessor configurationAccessor;

        private readonly IGlobalEngineConfiguration globalConfiguration;

        private readonly ITypeAnalyzer analyzer;

        /// <summary>
        /// Rejects a null argument with ArgumentNullException before any field is assigned, so
        /// BuildConfiguration can pass the fields on without further checks.
        /// </summary>
        public EngineConfigurationBuilder(IStoredConfigurationAccessor storedConfigurationAccessor, IGlobalEngineConfiguration globalEngineConfiguration, ITypeAnalyzer typeAnalyzer)
        {
            if (storedConfigurationAccessor == null)
            {
                throw new ArgumentNullException(UMM.K(33175));
            }
            if (globalEngineConfiguration == null)
            {
                throw new ArgumentNullException(UMM.K(33192));
            }
            if (typeAnalyzer == null)
            {
                throw new ArgumentNullException(UMM.K(30428));
            }
            configurationAccessor = storedConfigurationAccessor;
            globalConfiguration = globalEngineConfiguration;
            analyzer = typeAnalyzer;
        }

        /// <summary>
        /// id must not be null, since its ToString() becomes the default instance name. The five
        /// MAC and IP list defaults are empty strings, two flags default to false, and enum choices
        /// are stored by name rather than as enum values.
        /// </summary>
        public IEngineConfiguration BuildConfiguration(IEngineInstanceId id)
        {
            KMM configuration = new KMM(id, configurationAccessor, globalConfiguration, analyzer);
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.InstanceNamePropertyIdentifier, id.ToString());
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.EnetMacBlacklistPropertyIdentifier, string.Empty);
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.EnetMacWhitelistPropertyIdentifier, string.Empty);
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.EnetIpBlacklistPropertyIdentifier, string.Empty);
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.EnetIpWhitelistPropertyIdentifier, string.Empty);
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.MinimumLogLevelPropertyIdentifier, Level.Info.Name.ToLowerInvariant());
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.DisableOpenClPropertyIdentifier, false);
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.RenderTargetPropertyIdentifier, Enum.GetName(typeof(RenderTarget), RenderTarget.Canvas));
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.ChannelMergeMethodPropertyIdentifier, Enum.GetName(typeof(ChannelMergeMethod), ChannelMergeMethod.DisableMerge));
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.FrameRatePropertyIdentifier, 30.0);
            ((IEngineConfiguration)configuration).SetPropertyDefaultValue(EngineConfigurationProperties.DisableRenderingPropertyIdentifier, false);
            return configuration;
        }
    }

    /// <summary>
    /// Holds global values in memory only, in five dictionaries that have no link to each other.
    /// </summary>
    internal sealed class GlobalEngineConfiguration : IGlobalEngineConfiguration, IGlobalConfigurationSubscriptionObserver
    {
        /// <summary>
        /// Each value type has its own dictionary keyed by property identifier; an identifier may
        /// be present in several of them with unrelated values.
        /// </summary>
        private readonly IDictionary<string, long> longProperties = new Dictionary<string, long>();

        private readonly IDictionary<string, bool> boolProperties = new Dictionary<string, bool>();

        private readonly IDictionary<string, double> doubleProperties = new Dictionary<string, double>();

        private readonly IDictionary<string, string> stringProperties = new Dictionary<string, string>();

        private readonly IDictionary<string, byte[]> binaryProperties = new Dictionary<string, byte[]>();

        /// <summary>
        /// One event per value type; each call carries the identifier, the ChangeAction and the
        /// value involved.
        /// </summary>
        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<string>> GlobalStringPropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<bool>> GlobalBoolPropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<double>> GlobalDoublePropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<long>> GlobalLongPropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<byte[]>> GlobalBinaryPropertyChanged;

        /// <summary>
        /// Each GetProperty overload first sets a fallback out value (empty string, false, 0.0, 0L
        /// or an empty array), so callers get a defined value when the result is false. A null
        /// identifier makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public bool GetProperty(string propertyIdentifier, out string propertyValue)
        {
            propertyValue = string.Empty;
            if (stringProperties.TryGetValue(propertyIdentifier, out string value))
            {
                propertyValue = value;
                return true;
            }
            return false;
        }

        public bool GetProperty(string propertyIdentifier, out bool propertyValue)
        {
            propertyValue = false;
            if (boolProperties.TryGetValue(propertyIdentifier, out bool value))
            {
                propertyValue = value;
                return true;
            }
            return false;
        }

        public bool GetProperty(string propertyIdentifier, out double propertyValue)
        {
            propertyValue = 0.0;
            if (doubleProperties.TryGetValue(propertyIdentifier, out double value))
            {
                propertyValue = value;
                return true;
            }
            return false;
        }

        public bool GetProperty(string propertyIdentifier, out long propertyValue)
        {
            propertyValue = 0L;
            if (longProperties.TryGetValue(propertyIdentifier, out long value))
            {
                propertyValue = value;
                return true;
            }
            return false;
        }

        public bool GetProperty(string propertyIdentifier, out byte[] propertyValue)
        {
            // On a miss the out value is a new zero-length array rather than null; a null that was
            // stored returns null with true.
            propertyValue = new byte[0];
            if (binaryProperties.TryGetValue(propertyIdentifier, out byte[] value))
            {
                propertyValue = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each SetProperty overload rejects a null or empty identifier, then adds or overwrites
        /// the entry and raises its typed event with Added for a new key or Updated for an existing
        /// one. The event is raised on every call, even when the value is unchanged, and only after
        /// the dictionary holds the new value, so handlers that read back see it.
        /// </summary>
        public void SetProperty(string propertyIdentifier, string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(2337));
            }
            if (!stringProperties.ContainsKey(propertyIdentifier))
            {
                stringProperties.Add(propertyIdentifier, propertyValue);
                GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Added, propertyValue));
            }
            else
            {
                stringProperties[propertyIdentifier] = propertyValue;
                GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Updated, propertyValue));
            }
        }

        public void SetProperty(string propertyIdentifier, bool propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(2337));
            }
            if (!boolProperties.ContainsKey(propertyIdentifier))
            {
                boolProperties.Add(propertyIdentifier, propertyValue);
                GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Added, propertyValue));
            }
            else
            {
                boolProperties[propertyIdentifier] = propertyValue;
                GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Updated, propertyValue));
            }
        }

        public void SetProperty(string propertyIdentifier, double propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(2337));
            }
            if (!doubleProperties.ContainsKey(propertyIdentifier))
            {
                doubleProperties.Add(propertyIdentifier, propertyValue);
                GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Added, propertyValue));
            }
            else
            {
                doubleProperties[propertyIdentifier] = propertyValue;
                GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Updated, propertyValue));
            }
        }

        public void SetProperty(string propertyIdentifier, long propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(2337));
            }
            if (!longProperties.ContainsKey(propertyIdentifier))
            {
                longProperties.Add(propertyIdentifier, propertyValue);
                GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Added, propertyValue));
            }
            else
            {
                longProperties[propertyIdentifier] = propertyValue;
                GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Updated, propertyValue));
            }
        }

        /// <summary>
        /// The value itself is not checked, so a null array is stored and reported like any other
        /// value.
        /// </summary>
        public void SetProperty(string propertyIdentifier, byte[] propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(ADM.ArgumentExceptionIdentifierNullOrEmpty, UMM.K(2337));
            }
            if (!binaryProperties.ContainsKey(propertyIdentifier))
            {
                binaryProperties.Add(propertyIdentifier, propertyValue);
                GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Added, propertyValue));
            }
            else
            {
                binaryProperties[propertyIdentifier] = propertyValue;
                GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Updated, propertyValue));
            }
        }

        /// <summary>
        /// Removes the identifier from the first dictionary that holds it, in the order string,
        /// bool, long, double, binary, and raises only that type's Deleted event; an entry of
        /// another type under the same identifier stays until a later call. Deleted events carry a
        /// placeholder value: empty string, false, 0L, NaN for double and null for binary.
        /// </summary>
        public void DeleteProperty(string propertyIdentifier)
        {
            if (stringProperties.Remove(propertyIdentifier))
            {
                GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Deleted, string.Empty));
                return;
            }
            if (boolProperties.Remove(propertyIdentifier))
            {
                GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Deleted, false));
                return;
            }
            if (longProperties.Remove(propertyIdentifier))
            {
                GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Deleted, 0L));
                return;
            }
            if (doubleProperties.Remove(propertyIdentifier))
            {
                GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Deleted, double.NaN));
                return;
            }
            // Reached only when none of the first four dictionaries held the identifier.
            binaryProperties.Remove(propertyIdentifier);
            GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Deleted, (byte[])null));
        }

        /// <summary>
        /// Values from the global subscription go through SetProperty, so an empty identifier from
        /// outside throws here as well, and each applied change raises the typed event again for
        /// local subscribers.
        /// </summary>
        public void OnConfigPropertyChanged(string propertyIdentifier, string value)
        {
            SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, bool value)
        {
            SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, long value)
        {
            SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, double value)
        {
            SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, byte[] value)
        {
            SetProperty(propertyIdentifier, value);
        }

        /// <summary>
        /// Goes through DeleteProperty, so the same type search order applies.
        /// </summary>
        public void OnConfigPropertyDeleted(string propertyIdentifier)
        {
            DeleteProperty(propertyIdentifier);
        }
    }
}
