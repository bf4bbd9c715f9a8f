/*
 * Holds process-wide engine properties in memory, in five dictionaries split by value type
 * (string, bool, double, long and byte array), and announces each add, replace and delete through
 * one event per type. Reads go through GetProperty overloads, which report whether the property is
 * present. Writes go through SetProperty or DeleteProperty, either directly or through the
 * OnConfigPropertyChanged and OnConfigPropertyDeleted observer callbacks, which just forward to
 * them. Because the dictionaries are independent, one identifier can hold values of several types
 * at once. Events are raised synchronously after the dictionary changes, so a handler that reads
 * the property back sees the new state.
 */
namespace A
{
    using System;
    using System.Collections.Generic;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.KeyValueStore;
    using Torverex.Contracts.Internal.PublishSubscribe;

    internal class GlobalEngineConfiguration : IGlobalEngineConfiguration, IGlobalConfigurationSubscriptionObserver
    {
        /// <summary>
        /// There is one map per value type, and the value's type picks the map, so a key is unique
        /// only within its own map.
        /// </summary>
        private readonly IDictionary<string, long> longProperties = new Dictionary<string, long>();

        private readonly IDictionary<string, bool> boolProperties = new Dictionary<string, bool>();

        private readonly IDictionary<string, double> doubleProperties = new Dictionary<string, double>();

        private readonly IDictionary<string, string> stringProperties = new Dictionary<string, string>();

        private readonly IDictionary<string, byte[]> binaryProperties = new Dictionary<string, byte[]>();

        /// <summary>
        /// Each event fires only for changes to its own type's map. Delete notifications carry a
        /// placeholder value, not the removed one.
        /// </summary>
        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<string>> GlobalStringPropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<bool>> GlobalBoolPropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<double>> GlobalDoublePropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<long>> GlobalLongPropertyChanged;

        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<byte[]>> GlobalBinaryPropertyChanged;

        /// <summary>
        /// Returns false and sets the out value to the empty string when the identifier is absent.
        /// A null identifier is not checked here, so the dictionary lookup throws
        /// ArgumentNullException.
        /// </summary>
        public bool GetProperty(string propertyIdentifier, out string propertyValue)
        {
            propertyValue = string.Empty;
            bool num = this.stringProperties.TryGetValue(propertyIdentifier, out var value);
            if (!num)
            {
                return num;
            }

            propertyValue = value;
            return true;
        }

        /// <summary>
        /// Returns false with a false out value when absent; the double and long getters follow the
        /// same pattern with 0.0 and 0.
        /// </summary>
        public bool GetProperty(string propertyIdentifier, out bool propertyValue)
        {
            propertyValue = false;
            bool num = this.boolProperties.TryGetValue(propertyIdentifier, out var value);
            if (!num)
            {
                return num;
            }

            propertyValue = value;
            return true;
        }

        public bool GetProperty(string propertyIdentifier, out double propertyValue)
        {
            propertyValue = 0.0;
            bool num = this.doubleProperties.TryGetValue(propertyIdentifier, out var value);
            if (!num)
            {
                return num;
            }

            propertyValue = value;
            return true;
        }

        public bool GetProperty(string propertyIdentifier, out long propertyValue)
        {
            propertyValue = 0L;
            bool num = this.longProperties.TryGetValue(propertyIdentifier, out var value);
            if (!num)
            {
                return num;
            }

            propertyValue = value;
            return true;
        }

        /// <summary>
        /// When the identifier is absent, the out value is a new empty array, not null. When it is
        /// present, the out value is the same array instance that was stored.
        /// </summary>
        public bool GetProperty(string propertyIdentifier, out byte[] propertyValue)
        {
            propertyValue = new byte[0];
            bool num = this.binaryProperties.TryGetValue(propertyIdentifier, out var value);
            if (!num)
            {
                return num;
            }

            propertyValue = value;
            return true;
        }

        /// <summary>
        /// Rejects a null or empty identifier before anything changes. A new key raises
        /// ChangeAction.Add and an existing key raises ChangeAction.Replace, even when the value is
        /// the same. For example, setting "a" to "x" twice gives Add and then Replace. A null value
        /// is stored as given.
        /// </summary>
        public void SetProperty(string propertyIdentifier, string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(MUE.ArgumentExceptionIdentifierNullOrEmpty, LTE.H(2337));
            }

            if (!this.stringProperties.ContainsKey(propertyIdentifier))
            {
                this.stringProperties.Add(propertyIdentifier, propertyValue);
                this.GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Add, propertyValue));
            }
            else
            {
                this.stringProperties[propertyIdentifier] = propertyValue;
                this.GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Replace, propertyValue));
            }
        }

        /// <summary>
        /// Same add-or-replace flow as the string overload, using the bool map and event.
        /// </summary>
        public void SetProperty(string propertyIdentifier, bool propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(MUE.ArgumentExceptionIdentifierNullOrEmpty, LTE.H(2337));
            }

            if (!this.boolProperties.ContainsKey(propertyIdentifier))
            {
                this.boolProperties.Add(propertyIdentifier, propertyValue);
                this.GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Add, propertyValue));
            }
            else
            {
                this.boolProperties[propertyIdentifier] = propertyValue;
                this.GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Replace, propertyValue));
            }
        }

        /// <summary>
        /// Same add-or-replace flow, using the double map and event.
        /// </summary>
        public void SetProperty(string propertyIdentifier, double propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(MUE.ArgumentExceptionIdentifierNullOrEmpty, LTE.H(2337));
            }

            if (!this.doubleProperties.ContainsKey(propertyIdentifier))
            {
                this.doubleProperties.Add(propertyIdentifier, propertyValue);
                this.GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Add, propertyValue));
            }
            else
            {
                this.doubleProperties[propertyIdentifier] = propertyValue;
                this.GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Replace, propertyValue));
            }
        }

        /// <summary>
        /// Same add-or-replace flow, using the long map and event.
        /// </summary>
        public void SetProperty(string propertyIdentifier, long propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(MUE.ArgumentExceptionIdentifierNullOrEmpty, LTE.H(2337));
            }

            if (!this.longProperties.ContainsKey(propertyIdentifier))
            {
                this.longProperties.Add(propertyIdentifier, propertyValue);
                this.GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Add, propertyValue));
            }
            else
            {
                this.longProperties[propertyIdentifier] = propertyValue;
                this.GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Replace, propertyValue));
            }
        }

        /// <summary>
        /// The array reference is stored as passed in, so later changes to the caller's array show
        /// up in this store without any event.
        /// </summary>
        public void SetProperty(string propertyIdentifier, byte[] propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(MUE.ArgumentExceptionIdentifierNullOrEmpty, LTE.H(2337));
            }

            if (!this.binaryProperties.ContainsKey(propertyIdentifier))
            {
                this.binaryProperties.Add(propertyIdentifier, propertyValue);
                this.GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Add, propertyValue));
            }
            else
            {
                this.binaryProperties[propertyIdentifier] = propertyValue;
                this.GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Replace, propertyValue));
            }
        }

        /// <summary>
        /// Removes the identifier from the first map that holds it, checking in the order string,
        /// bool, long, double, and raises only that type's Delete event; later maps keep any entry
        /// with the same identifier. If none of those four maps holds it, the binary map is tried
        /// last, and the binary Delete event is raised whether or not a binary entry existed. A
        /// null identifier throws from the first Remove call.
        /// </summary>
        public void DeleteProperty(string propertyIdentifier)
        {
            if (this.stringProperties.Remove(propertyIdentifier))
            {
                this.GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Delete, string.Empty));
            }
            else if (this.boolProperties.Remove(propertyIdentifier))
            {
                this.GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Delete, false));
            }
            else if (this.longProperties.Remove(propertyIdentifier))
            {
                this.GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Delete, 0L));
            }
            else if (this.doubleProperties.Remove(propertyIdentifier))
            {
                // NaN marks a deleted double, where the other types use the empty string, false, 0
                // or null.
                this.GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Delete, double.NaN));
            }
            else
            {
                this.binaryProperties.Remove(propertyIdentifier);
                this.GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Delete, null));
            }
        }

        /// <summary>
        /// Observer callbacks go through SetProperty, so a change reported from outside is
        /// validated the same way and raised again through this class's events. An empty identifier
        /// from the source throws here.
        /// </summary>
        public void OnConfigPropertyChanged(string propertyIdentifier, string value)
        {
            this.SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, bool value)
        {
            this.SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, long value)
        {
            this.SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, double value)
        {
            this.SetProperty(propertyIdentifier, value);
        }

        public void OnConfigPropertyChanged(string propertyIdentifier, byte[] value)
        {
            this.SetProperty(propertyIdentifier, value);
        }

        /// <summary>
        /// Forwards to DeleteProperty, so the type-order search and the fallback to the binary
        /// event apply here as well.
        /// </summary>
        public void OnConfigPropertyDeleted(string propertyIdentifier)
        {
            this.DeleteProperty(propertyIdentifier);
        }
    }
}
