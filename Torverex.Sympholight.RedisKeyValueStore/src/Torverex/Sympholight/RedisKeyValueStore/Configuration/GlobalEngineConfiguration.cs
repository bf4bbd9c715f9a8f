/*
 * Holds engine configuration values shared across instances in memory, with one dictionary per
 * value type. It raises a typed change event whenever a value is added, changed or removed. Values
 * arrive either through direct SetProperty and DeleteProperty calls or through the
 * OnConfigPropertyChanged and OnConfigPropertyDeleted observer callbacks, which forward to those
 * same methods, so both paths update the maps and notify listeners identically. Readers use the
 * GetProperty overloads, which pick the map by the out parameter's type. Because each type has its
 * own map, one identifier can hold a string, a bool and a long at the same time.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Sympholight.RedisKeyValueStore.Properties;

namespace Torverex.Sympholight.RedisKeyValueStore.Configuration
{
    internal class GlobalEngineConfiguration : IGlobalEngineConfiguration, IGlobalConfigurationSubscriptionObserver
    {
        /// <summary>
        /// Each value type has its own store, so an identifier set as a long is invisible to the
        /// string, bool, double and binary getters, which report it as missing.
        /// </summary>
        private readonly IDictionary<string, long> _longProperties = new Dictionary<string, long>();
        private readonly IDictionary<string, bool> _boolProperties = new Dictionary<string, bool>();
        private readonly IDictionary<string, double> _doubleProperties = new Dictionary<string, double>();
        private readonly IDictionary<string, string> _stringProperties = new Dictionary<string, string>();
        private readonly IDictionary<string, byte[]> _binaryProperties = new Dictionary<string, byte[]>();
        
        /// <summary>
        /// Each event fires synchronously inside the set or delete call, after the dictionary has
        /// been updated, so a handler that reads the property back sees the new state.
        /// </summary>
        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<string>> GlobalStringPropertyChanged;
        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<bool>> GlobalBoolPropertyChanged;
        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<double>> GlobalDoublePropertyChanged;
        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<long>> GlobalLongPropertyChanged;
        public event EventHandler<EngineConfigurationPropertyChangedEventArgs<byte[]>> GlobalBinaryPropertyChanged;

        /// <summary>
        /// Every getter first writes a neutral value to the out parameter, so callers get a defined
        /// value even on a miss. It returns false when the identifier is absent, and for this
        /// overload a miss yields an empty string.
        /// </summary>
        public bool GetProperty(string propertyIdentifier, out string propertyValue)
        {
            propertyValue = string.Empty;

            if (_stringProperties.TryGetValue(propertyIdentifier, out string currentValue))
            {
                propertyValue = currentValue;
                return true;
            }

            return false;
        }

        public bool GetProperty(string propertyIdentifier, out bool propertyValue)
        {
            propertyValue = false;

            if (_boolProperties.TryGetValue(propertyIdentifier, out bool currentValue))
            {
                propertyValue = currentValue;
                return true;
            }

            return false;
        }

        public bool GetProperty(string propertyIdentifier, out double propertyValue)
        {
            propertyValue = 0.0;

            if (_doubleProperties.TryGetValue(propertyIdentifier, out double currentValue))
            {
                propertyValue = currentValue;
                return true;
            }

            return false;
        }

        public bool GetProperty(string propertyIdentifier, out long propertyValue)
        {
            propertyValue = 0L;

            if (_longProperties.TryGetValue(propertyIdentifier, out long currentValue))
            {
                propertyValue = currentValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A miss yields a newly allocated empty array rather than null, while a hit returns the
        /// stored array reference itself.
        /// </summary>
        public bool GetProperty(string propertyIdentifier, out byte[] propertyValue)
        {
            propertyValue = new byte[0];

            if (_binaryProperties.TryGetValue(propertyIdentifier, out byte[] currentValue))
            {
                propertyValue = currentValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty identifier is rejected before the map is touched, but the value is not
        /// checked, so null can be stored for strings and arrays. The first write raises the event
        /// with ChangeAction.Add and any later write raises ChangeAction.Change, even when the new
        /// value equals the old one.
        /// </summary>
        public void SetProperty(string propertyIdentifier, string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }

            if (!_stringProperties.ContainsKey(propertyIdentifier))
            {
                _stringProperties.Add(propertyIdentifier, propertyValue);
                GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Add, propertyValue));
                return;
            }

            _stringProperties[propertyIdentifier] = propertyValue;
            GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Change, propertyValue));
        }

        /// <summary>
        /// This follows the same add-or-change pattern as the string overload. For example, setting
        /// "x" to true and then to false raises Add(true) and then Change(false).
        /// </summary>
        public void SetProperty(string propertyIdentifier, bool propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }

            if (!_boolProperties.ContainsKey(propertyIdentifier))
            {
                _boolProperties.Add(propertyIdentifier, propertyValue);
                GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Add, propertyValue));
                return;
            }

            _boolProperties[propertyIdentifier] = propertyValue;
            GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Change, propertyValue));
        }

        public void SetProperty(string propertyIdentifier, double propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }

            if (!_doubleProperties.ContainsKey(propertyIdentifier))
            {
                _doubleProperties.Add(propertyIdentifier, propertyValue);
                GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Add, propertyValue));
                return;
            }

            _doubleProperties[propertyIdentifier] = propertyValue;
            GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Change, propertyValue));
        }

        public void SetProperty(string propertyIdentifier, long propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }

            if (!_longProperties.ContainsKey(propertyIdentifier))
            {
                _longProperties.Add(propertyIdentifier, propertyValue);
                GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Add, propertyValue));
                return;
            }

            _longProperties[propertyIdentifier] = propertyValue;
            GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Change, propertyValue));
        }

        /// <summary>
        /// The array reference is stored as given, so later changes the caller makes to that array
        /// show up in what GetProperty returns.
        /// </summary>
        public void SetProperty(string propertyIdentifier, byte[] propertyValue)
        {
            if (string.IsNullOrEmpty(propertyIdentifier))
            {
                throw new ArgumentException(Resources.ArgumentExceptionIdentifierNullOrEmpty, nameof(propertyIdentifier));
            }

            if (!_binaryProperties.ContainsKey(propertyIdentifier))
            {
                _binaryProperties.Add(propertyIdentifier, propertyValue);
                GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Add, propertyValue));
                return;
            }

            _binaryProperties[propertyIdentifier] = propertyValue;
            GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Change, propertyValue));
        }

        /// <summary>
        /// Removes the identifier from the first map that holds it, checking string, bool, long,
        /// double and then binary, and stops there. If the same identifier also exists in a later
        /// map, that entry stays. Remove events carry a placeholder value per type: empty string,
        /// false, zero, NaN and null. A null identifier makes Dictionary.Remove throw
        /// ArgumentNullException.
        /// </summary>
        public void DeleteProperty(string propertyIdentifier)
        {
            if (_stringProperties.Remove(propertyIdentifier))
            {
                GlobalStringPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<string>(propertyIdentifier, ChangeAction.Remove, string.Empty));
            }
            else if (_boolProperties.Remove(propertyIdentifier))
            {
                GlobalBoolPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<bool>(propertyIdentifier, ChangeAction.Remove, false));
            }
            else if (_longProperties.Remove(propertyIdentifier))
            {
                GlobalLongPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<long>(propertyIdentifier, ChangeAction.Remove, default(long)));
            }
            else if (_doubleProperties.Remove(propertyIdentifier))
            {
                // NaN rather than 0.0 marks the removed double, so handlers cannot test for it
                // with ==, because NaN never equals itself.
                GlobalDoublePropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<double>(propertyIdentifier, ChangeAction.Remove, double.NaN));
            }
            else
            {
                _binaryProperties.Remove(propertyIdentifier);
                GlobalBinaryPropertyChanged?.Invoke(this, new EngineConfigurationPropertyChangedEventArgs<byte[]>(propertyIdentifier, ChangeAction.Remove, null));
            }
        }

        /// <summary>
        /// This observer callback routes an incoming value through SetProperty, so it passes the
        /// same identifier check, is stored, and raises the same Add or Change event as a direct
        /// call.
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
        /// A deletion notice is routed through DeleteProperty, so listeners get the same Remove
        /// event as for a local delete.
        /// </summary>
        public void OnConfigPropertyDeleted(string propertyIdentifier)
        {
            DeleteProperty(propertyIdentifier);
        }
    }
}
