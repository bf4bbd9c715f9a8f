/*
 * Keeps the value configurations and their named groups in memory. ValueConfigs owns the
 * identifier-keyed store and creates one ValueConfigGroups that points back at it, so the group
 * collection can ask whether a configuration exists. Each class guards its own collections with
 * its own lock object. GetValueConfigGroups hands out a copy, while Configs is a read-only view of
 * the live list.
 */
using System;
using System.Collections.Generic;
using Torverex.Modbus.Devices;

namespace Torverex.Modbus.Configs
{
    #region ValueConfigGroups

    class ValueConfigGroups : IValueConfigGroups
    {
        private readonly ValueConfigs _valueConfigs;
        private readonly object _accessLock = new object();
        /// <summary>
        /// Groups keyed by their Identifier; AddGroup rejects duplicates.
        /// </summary>
        private readonly Dictionary<string, ValueConfigGroup> _configGroupDict = new Dictionary<string, ValueConfigGroup>();

        public ValueConfigGroups([Annotations.NotNull] ValueConfigs valueConfigs)
        {
            // A null store is refused at construction with ArgumentNullException.
            _valueConfigs = valueConfigs ?? throw new ArgumentNullException("valueConfigs");
        }


        public void Dispose()
        {
            // no need to dispose something
        }

        /// <summary>
        /// A plain property with no check against existing groups; while it is unset or unknown,
        /// GetDefaultGroup returns null.
        /// </summary>
        public string DefaultGroupIdentifier
        {
            get; set;
        }

        /// <summary>
        /// Only the concrete ValueConfigGroup type is accepted. Other implementations, and
        /// identifiers already present, return false without changing anything.
        /// </summary>
        public bool AddGroup(IValueConfigGroup valueConfigGroup)
        {
            if (!(valueConfigGroup is ValueConfigGroup configGroup))
            {
                return false;
            }

            lock (_accessLock)
            {
                if (!_configGroupDict.ContainsKey(configGroup.Identifier))
                {
                    _configGroupDict.Add(configGroup.Identifier, configGroup);
                    return true;
                }
            }

            return false;
        }

        public List<IValueConfigGroup> GetValueConfigGroups()
        {
            lock (_accessLock)
            {
                // Returns a copy taken under the lock, so callers can iterate it while groups are
                // added or removed.
                return new List<IValueConfigGroup>(_configGroupDict.Values);
            }
        }

        public IValueConfigGroup GetGroup(string identifier)
        {
            // A null or empty identifier returns null without taking the lock; an unknown
            // identifier also returns null.
            if (!string.IsNullOrEmpty(identifier))
            {
                lock (_accessLock)
                {
                    if (_configGroupDict.TryGetValue(identifier, out var configGroup))
                    {
                        return configGroup;
                    }
                }
            }

            return null;
        }

        public IValueConfigGroup GetDefaultGroup()
        {
            return GetGroup(DefaultGroupIdentifier);
        }

        public bool RemoveGroup(string identifier)
        {
            lock (_accessLock)
            {
                // Returns false when no group had that identifier.
                return _configGroupDict.Remove(identifier);
            }
        }

        public bool IsValueConfigPresent(string valueConfigIdentifier)
        {
            // Delegates to the owning store, which takes its own lock.
            return _valueConfigs.IsValueConfigPresent(valueConfigIdentifier);
        }
    }

    #endregion ValueConfigGroups

    #region ValueConfigs

    class ValueConfigs : IValueConfigs
    {
        public IReadOnlyList<IValueConfig> Configs
        {
            get;
        }

        public IValueConfigGroups Groups => _valueConfigGroups;

        /// <summary>
        /// Two views of the same entries: the dictionary for lookup by identifier, and the list for
        /// insertion order, which is exposed through Configs.
        /// </summary>
        private readonly Dictionary<string, ValueConfig> _valueConfigDict;
        private readonly List<IValueConfig> _valueConfigList;
        private readonly ValueConfigGroups _valueConfigGroups;
        private readonly object _accessLock = new object();

        internal ValueConfigs()
        {
            _valueConfigDict = new Dictionary<string, ValueConfig>();

            _valueConfigList = new List<IValueConfig>();
            // AsReadOnly wraps the list rather than copying it, so Configs shows later additions
            // and removals.
            Configs = _valueConfigList.AsReadOnly();

            // The group collection gets a reference to this store so it can check whether a
            // configuration is present.
            _valueConfigGroups = new ValueConfigGroups(this);
        }

        public bool IsValueConfigPresent(string identifier)
        {
            lock (_accessLock)
            {
                return _valueConfigDict.ContainsKey(identifier);
            }
        }

        public IValueConfig GetValueConfigByIdentifier(string identifier)
        {
            lock (_accessLock)
            {
                if (_valueConfigDict.TryGetValue(identifier, out ValueConfig valueConfig))
                {
                    return valueConfig;
                }

                return null;
            }
        }

        /// <summary>
        /// A duplicate identifier returns false and leaves both collections unchanged. Otherwise
        /// the entry goes into the dictionary and the list under one lock, so the two stay in step.
        /// </summary>
        public bool AddValueConfig(IValueConfig valueConfig)
        {
            lock (_accessLock)
            {
                if (_valueConfigDict.ContainsKey(valueConfig.Identifier))
                {
                    return false;
                }

                _valueConfigDict.Add(valueConfig.Identifier, valueConfig as ValueConfig);
                _valueConfigList.Add(valueConfig);
            }

            return true;
        }

        public bool RemoveValueConfig(string identifier)
        {
            lock (_accessLock)
            {
                // Once the dictionary entry is removed, the first list entry with the same
                // identifier is removed too; an unknown identifier returns false.
                if (_valueConfigDict.Remove(identifier))
                {
                    for (int i = 0; i < _valueConfigList.Count; i++)
                    {
                        var valueConfig = _valueConfigList[i];
                        if (valueConfig != null && valueConfig.Identifier == identifier)
                        {
                            _valueConfigList.RemoveAt(i);
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }

    #endregion ValueConfigs
}
