/*
 * Store of named settings, exposed as a read-only string-to-string dictionary with an event raised
 * when an entry changes. SaveSetting has overloads for string, long, double and int values. Each
 * TryGetValue overload returns a bool, fills an out value of its type and takes a fallback value
 * of that same type.
 */
using System;
using System.Collections.ObjectModel;
using Torverex.Contracts.Internal.EventArgs;

namespace Torverex.Base.Data
{
    public interface ISettingsContainer
    {
        ReadOnlyDictionary<string, string> ShowSettings { get; }
        event EventHandler<DictionaryChangedEventArgs<string, string>> ShowSettingChanged;
        void SaveSetting(string settingsName, string value);
        void SaveSetting(string settingsName, long value);
        void SaveSetting(string settingsName, double value);
        void SaveSetting(string settingsName, int value);
        bool TryGetValue(string settingsName, out string value, string fallbackValue);
        bool TryGetValue(string settingsName, out long value, long fallbackValue);
        bool TryGetValue(string settingsName, out double value, double fallbackValue);
        bool TryGetValue(string settingsName, out int value, int fallbackValue);
    }
}
