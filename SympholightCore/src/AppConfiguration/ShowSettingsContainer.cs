using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Base.Data;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.AppConfiguration
{
    /// <summary>
    /// Holds show settings as text keyed by name. Numbers are stored as their text form. Saving a
    /// value whose text already matches raises no event and leaves IsDirty unchanged.
    /// </summary>
    public sealed class ShowSettingsContainer : ISettingsContainer, IEditableModel
    {
        private readonly Dictionary<string, string> _showSettings;
        private bool _isDirty;
        private long _lastChange;

        /// <summary>
        /// The settings
        /// </summary>
        public ReadOnlyDictionary<string, string> ShowSettings { get; }

        /// <summary>
        /// The constructor
        /// </summary>
        public ShowSettingsContainer()
        {
            _showSettings = new Dictionary<string, string>();
            // ReadOnlyDictionary wraps the dictionary rather than copying it, so readers always
            // see current contents but cannot change them.
            ShowSettings = new ReadOnlyDictionary<string, string>(_showSettings);
        }

        /// <summary>
        ///     Gets or sets the dirty flag.
        /// </summary>
        /// <value><c>true</c> if dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (value)
                {
                    // The time is refreshed on every true assignment, even if already dirty, so
                    // each later edit moves LastChange forward. It is set before IsDirtyChanged
                    // fires, so its handlers see the new time.
                    LastChange = HighResolutionCounter.ClockMicroseconds;
                }

                if (_isDirty != value)
                {
                    _isDirty = value;
                    IsDirtyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        ///     Gets or sets the last change time in microseconds.
        ///     When written, it is propagated to all other instances implementing IEditableModel.
        /// </summary>
        public long LastChange
        {
            get => _lastChange;
            set
            {
                _lastChange = value;
                // The shared value only ever grows. Writing an older time here updates this
                // instance but never pulls the shared value back.
                EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
            }
        }

        /// <summary>
        ///     Gets or sets whether the model got modified during an editor load operation.
        /// </summary>
        public bool ModifiedDuringLoad { get; set; }

        public event EventHandler<DictionaryChangedEventArgs<string, string>> ShowSettingChanged;
        public event EventHandler IsDirtyChanged;

        /// <summary>
        /// Saves a string setting.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        public void SaveSetting(string settingsName, string value)
        {
            if (TryGetValue(settingsName, out string oldValue))
            {
                // A match means no change. Saving "5" over a stored "5" raises nothing and does
                // not mark the show dirty.
                if (!oldValue.Equals(value))
                {
                    _showSettings[settingsName] = value;
                    OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, oldValue, value));
                }
            }
            else
            {
                _showSettings.Add(settingsName, value);
                // A new key is reported with string.Empty as its old value, so handlers cannot
                // tell an added key from one that held an empty string.
                OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, string.Empty, value));
            }
        }

        /// <summary>
        /// Saves a long setting.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        public void SaveSetting(string settingsName, long value)
        {
            var stringVal = value.ToString();
            if (TryGetValue(settingsName, out string oldValue))
            {
                if (!oldValue.Equals(stringVal))
                {
                    _showSettings[settingsName] = stringVal;
                    OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, oldValue, stringVal));
                }
            }
            else
            {
                _showSettings.Add(settingsName, stringVal);
                OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, string.Empty, stringVal));
            }
        }

        /// <summary>
        /// Saves a double setting.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        public void SaveSetting(string settingsName, double value)
        {
            // Invariant culture keeps the decimal point as '.' regardless of machine settings,
            // matching the invariant parse in the double TryGetValue.
            var stringVal = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (TryGetValue(settingsName, out string oldValue))
            {
                if (!oldValue.Equals(stringVal))
                {
                    _showSettings[settingsName] = stringVal;
                    OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, oldValue, stringVal));
                }
            }
            else
            {
                _showSettings.Add(settingsName, stringVal);
                OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, string.Empty, stringVal));
            }
        }

        /// <summary>
        /// Saves a integer setting.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        public void SaveSetting(string settingsName, int value)
        {
            // The text must match the stored text exactly for the change check, so 7 saved as int
            // or as long both give "7" and count as unchanged.
            var stringVal = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (TryGetValue(settingsName, out string oldValue))
            {
                if (!oldValue.Equals(stringVal))
                {
                    _showSettings[settingsName] = stringVal;
                    OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, oldValue, stringVal));
                }
            }
            else
            {
                _showSettings.Add(settingsName, stringVal);
                OnShowSettingsChanged(new DictionaryChangedEventArgs<string, string>(settingsName, string.Empty, stringVal));
            }
        }

        /// <summary>
        /// Tries to get a value.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        /// <param name="fallbackValue"> The fallback value. </param>
        /// <returns>
        /// True if value is found, otherwise false.
        /// </returns>
        public bool TryGetValue(string settingsName, out string value, string fallbackValue = "")
        {
            if (_showSettings.TryGetValue(settingsName, out string stringVal))
            {
                value = stringVal;
                return true;
            }

            // A missing key returns the fallback, which is an empty string unless given.
            value = fallbackValue;
            return false;
        }

        /// <summary>
        /// Tries to get a value.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        /// <param name="fallbackValue"> The fallback value. </param>
        /// <returns>
        /// True if value is found, otherwise false.
        /// </returns>
        public bool TryGetValue(string settingsName, out long value, long fallbackValue = 0)
        {
            if (_showSettings.TryGetValue(settingsName, out string stringVal))
            {
                // A stored value that does not parse is treated like a missing key. For example,
                // "abc" gives the fallback and false.
                if (long.TryParse(stringVal, out value))
                {
                    return true;
                }
            }

            value = fallbackValue;
            return false;
        }

        /// <summary>
        /// Tries to get a value.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        /// <param name="fallbackValue"> The fallback value. </param>
        /// <returns>
        /// True if value is found, otherwise false.
        /// </returns>
        public bool TryGetValue(string settingsName, out double value, double fallbackValue = 0)
        {
            if (_showSettings.TryGetValue(settingsName, out string stringVal))
            {
                // AllowThousands accepts group separators, so "1,234.5" reads back as 1234.5.
                // Float allows exponents such as "1E3".
                if (double.TryParse(stringVal, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return true;
                }
            }

            value = fallbackValue;
            return false;
        }

        /// <summary>
        /// Tries to get a value.
        /// </summary>
        /// <param name="settingsName"> The settings name. </param>
        /// <param name="value"> The value. </param>
        /// <param name="fallbackValue"> The fallback value. </param>
        /// <returns>
        /// True if value is found, otherwise false.
        /// </returns>
        public bool TryGetValue(string settingsName, out int value, int fallbackValue = 0)
        {
            if (_showSettings.TryGetValue(settingsName, out string stringVal))
            {
                // Text outside the int range, such as "3000000000", fails to parse and yields the
                // fallback.
                if (int.TryParse(stringVal, out value))
                {
                    return true;
                }
            }

            value = fallbackValue;
            return false;
        }

        public void Reset()
        {
            // Removes every setting without raising ShowSettingChanged and without marking the
            // show dirty.
            _showSettings.Clear();
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Behaves the same as Reset: no change events and IsDirty is left as it was.
            _showSettings.Clear();
        }

        private void OnShowSettingsChanged(DictionaryChangedEventArgs<string, string> e)
        {
            // Handlers run before IsDirty is set, so on a first edit they still see IsDirty as
            // false.
            ShowSettingChanged?.Invoke(this, e);

            IsDirty = true;
        }
    }
}
