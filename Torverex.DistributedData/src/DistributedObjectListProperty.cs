/*
 * Holds one list-valued property of a DistributedObject: the list last received from the pool and
 * a pending local list, which Commit collects as MessagePack bytes. Each pool update replaces the
 * current list, sends it as UTF-8 JSON through an optional publish action, writes the same JSON to
 * an optional historical data accessor, and, unless the update is a bulk one, passes the old and
 * new lists to the owner's OnPropertyListUpdate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading;
using MessagePack;

namespace Torverex.DistributedData
{
    internal sealed class DistributedObjectListProperty<TValueType> : IDistributedObjectListProperty<TValueType>, IDistributedObjectPropertyInternal
    {
        private readonly DistributedObject _owner;

        /// <summary>
        /// Pool updates replace this list rather than change it, so the earlier instance can serve
        /// as the old list. ResetToDefault is the exception, because it clears the list in place.
        /// </summary>
        private List<TValueType> _currentList = new List<TValueType>();
        /// <summary>
        /// Null means nothing is pending, so UpdateValue(null) discards a pending list.
        /// </summary>
        private List<TValueType> _uncommittedList;

        private Action<byte[]> _publishAction;
        private IHistoricalDataAccessorInternal _historicalDataAccessor;

        public DistributedObjectListProperty(DistributedObject owner, string name)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            Owner = owner;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }
        public DistributedObject Owner { get; }
        public string HistoryMeasurementTags { get; private set; }

        public IReadOnlyCollection<TValueType> Value => _currentList.AsReadOnly();

        public void UpdateValue(IEnumerable<TValueType> newList)
        {
            // The input is copied, so later changes to the caller's sequence do not alter what
            // gets committed.
            _uncommittedList = newList != null ? new List<TValueType>(newList) : null;
        }

        public void UpdateFromPool(byte[] value, bool bulkUpdate)
        {
            var previous = _currentList;
            if (value == null)
            {
                _currentList = new List<TValueType>();
            }
            else
            {
                try
                {
                    _currentList = MessagePackSerializer.Deserialize<List<TValueType>>(value);
                }
                catch (Exception ex)
                {
                    // If the payload cannot be read, the previous list stays current, and the
                    // steps below still run with old and new equal.
                    _owner.Owner.Owner.NotifyRepositoryInconsistency(string.Format(Properties.Resources.RepositoryInconsistency_DataTypeMismatch, _owner.Owner.Name, _owner.Type, Name, ex.Message));
                }
            }

            var jsonString = JsonSerializer.Serialize(_currentList);
            _publishAction?.Invoke(Encoding.UTF8.GetBytes(jsonString));
            _historicalDataAccessor?.WriteDataPoint(this, jsonString);

            // DistributedObject passes true when it applies a stored value at registration and for
            // batches above its reload threshold, where OnReload follows.
            if (!bulkUpdate)
            {
                _owner.OnPropertyListUpdate(this, previous.AsReadOnly(), _currentList.AsReadOnly());
            }
        }

        public void ResetToDefault()
        {
            _currentList.Clear();
        }

        public (bool Updated, byte[] Value) GetAndClearUncommittedValue()
        {
            // Exchange takes and clears the pending list in one step, so a list set meanwhile is
            // kept for the next commit. An empty list still counts as a change.
            var newValue = Interlocked.Exchange(ref _uncommittedList, null);
            if (newValue != null)
            {
                return (true, MessagePackSerializer.Serialize(newValue));
            }
            return (false, null);
        }

        public void SetPublishAction(Action<byte[]> publishAction)
        {
            _publishAction = publishAction;
        }

        public void SetHistoricalDataAccessor(IHistoricalDataAccessorInternal historicalDataAccessor)
        {
            // Commas, equals signs and spaces become underscores so names cannot break the
            // key=value,key=value tag layout; for example, property "a,b" gives property=a_b.
            var sanitizedRepositoryName = Owner.Owner.Name.Replace(',', '_').Replace('=', '_').Replace(' ', '_');
            var sanitizedIdentifier = Owner.Identifier.Replace(',', '_').Replace('=', '_').Replace(' ', '_');
            var sanitizedPropertyName = Name.Replace(',', '_').Replace('=', '_').Replace(' ', '_');
            HistoryMeasurementTags = $"repo={sanitizedRepositoryName},object={sanitizedIdentifier},property={sanitizedPropertyName}";
            _historicalDataAccessor = historicalDataAccessor;
        }

        public void WriteToJson(Utf8JsonWriter writer)
        {
            writer.WritePropertyName(Name);
            var jsonString = JsonSerializer.Serialize(_currentList);
            // The serialized string is parsed again so the array can be written as a raw JSON
            // value under the property name.
            var jDoc = JsonDocument.Parse(jsonString);
            jDoc.RootElement.WriteTo(writer);
        }

        public void PublishToMqtt()
        {
            _publishAction?.Invoke(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(_currentList)));
        }
    }
}
