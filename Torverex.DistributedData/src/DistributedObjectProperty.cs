/*
 * Holds one typed property value of a distributed object and moves it between local edits, the
 * shared pool, publishing and history. Setting Value only stages the new value and marks it dirty.
 * GetAndClearUncommittedValue hands the staged value out as MessagePack bytes for a commit.
 * UpdateFromPool is how a value becomes current: it deserializes incoming bytes, overwrites both
 * current and staged values, and passes a text form to the publish action and the history
 * accessor. It then tells the owning object about the change, unless a bulk update is running.
 */
using System;
using System.Text;
using System.Text.Json;
using Torverex.DistributedData.Properties;
using MessagePack;
using MessagePack.Resolvers;

namespace Torverex.DistributedData
{
    /// <summary>
    /// Represents an object and its property values in the repository.
    /// </summary>
    internal sealed class DistributedObjectProperty<TValueType> : IDistributedObjectProperty<TValueType>, IDistributedObjectPropertyInternal
    {
        #region Fields
        private readonly TValueType _initialValue;
        private readonly DistributedObject _owner;
        private TValueType _currentValue;
        /// <summary>
        /// Set by the Value setter and cleared by GetAndClearUncommittedValue; it decides whether a
        /// commit carries this property.
        /// </summary>
        private volatile bool _isDirty;
        /// <summary>
        /// The Value getter keeps returning _currentValue until the pool echoes a change back
        /// through UpdateFromPool.
        /// </summary>
        private TValueType _uncommittedValue;
        private Action<byte[]> _publishAction;
        private IHistoricalDataAccessorInternal _historicalDataAccessor;

        /// <summary>
        /// Is this a value type (i. e. a type in which the value is the content, not a reference)? 
        /// Serializing never-initialized property values can be avoided this way.
        /// </summary>
        private readonly bool _isValueType = typeof(TValueType).IsValueType || typeof(string) == typeof(TValueType);
        #endregion

        #region Constructors
        public DistributedObjectProperty(DistributedObject owner, string name, TValueType initialValue)
        {
            _owner = owner ?? throw new ArgumentNullException(nameof(owner));
            Owner = owner;
            // All three start equal, so assigning the initial value before any commit does not
            // mark the property dirty.
            _uncommittedValue = _currentValue = _initialValue = initialValue;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }
        #endregion

        #region Properties
        public string Name { get; }

        public DistributedObject Owner { get; }

        public TValueType Value
        {
            get => _currentValue;
            set
            {
                // While dirty, every assignment overwrites the staged value; otherwise an equal
                // value is ignored. Example with initial 5: setting 5 changes nothing, setting 7
                // stages 7, and then setting 5 stages 5 while the property stays dirty.
                if (_isDirty || !Equals(value, _uncommittedValue))
                {
                    _uncommittedValue = value;
                    _isDirty = true;
                }
            }
        }

        public string HistoryMeasurementTags { get; private set; }
        #endregion

        #region Methods
        public void UpdateFromPool(byte[] value, bool bulkUpdate)
        {
            var oldValue = _currentValue;
            if (value == null)
            {
                // Null bytes reset both values to default without publishing or writing history,
                // but the owner is still notified below.
                _uncommittedValue = _currentValue = default;
            }
            else
            {
                try
                {
                    _uncommittedValue = _currentValue = MessagePackSerializer.Deserialize<TValueType>(value);

                    string valueToPublish = null;
                    // The text form is ToString for value types and strings and JSON for other
                    // types, with null becoming an empty string; the inline assignment keeps it
                    // for the history write.
                    _publishAction?.Invoke(Encoding.UTF8.GetBytes(valueToPublish = (_isValueType ? _currentValue?.ToString() : JsonSerializer.Serialize(_currentValue)) ?? string.Empty));

                    // If there is no publish action, valueToPublish is still null here, so the
                    // text form is computed again.
                    _historicalDataAccessor?.WriteDataPoint(this, valueToPublish ?? (_isValueType ? _currentValue?.ToString() : JsonSerializer.Serialize(_currentValue)) ?? string.Empty);
                }
                catch (Exception ex)
                {
                    // A failed deserialization leaves _currentValue unchanged and is reported
                    // through the pool instead of being thrown; the owner notification below still
                    // runs.
                    _owner.Owner.Owner.NotifyRepositoryInconsistency(string.Format(Resources.RepositoryInconsistency_DataTypeMismatch, _owner.Owner.Name, _owner.Type, Name, ex.Message));
                }
            }

            // During a bulk update, individual notifications are skipped.
            if (!bulkUpdate)
            {
                _owner.OnPropertyUpdate(this, oldValue, _currentValue);
            }
        }

        public void ResetToDefault()
        {
            // Only the current value is reset; the staged value and the dirty flag are left as
            // they are.
            _currentValue = _initialValue;
        }

        public (bool Updated, byte[] Value) GetAndClearUncommittedValue()
        {
            var wasUpdated = _isDirty;
            _isDirty = false;
            // Serializes the staged value only if it changed since the previous call, so a second
            // call without a new assignment returns (false, null).
            return wasUpdated ? (true, MessagePackSerializer.Serialize(_uncommittedValue)) : (false, null);
        }

        public void SetPublishAction(Action<byte[]> publishAction)
        {
            _publishAction = publishAction;
        }

        public void SetHistoricalDataAccessor(IHistoricalDataAccessorInternal historicalDataAccessor)
        {
            // Commas, equals signs and spaces become underscores because they separate the
            // key=value tags built below; for example, "my repo" becomes "my_repo".
            var sanitizedRepositoryName = Owner.Owner.Name.Replace(',', '_').Replace('=', '_').Replace(' ', '_');
            var sanitizedObjectIdentifier = Owner.Identifier.Replace(',', '_').Replace('=', '_').Replace(' ', '_');
            var sanitizedPropertyName = Name.Replace(',', '_').Replace('=', '_').Replace(' ', '_');

            HistoryMeasurementTags = $"repo={sanitizedRepositoryName},object={sanitizedObjectIdentifier},property={sanitizedPropertyName}";
            _historicalDataAccessor = historicalDataAccessor;
        }

        public void WriteToJson(Utf8JsonWriter writer)
        {
            if (_isValueType)
            {
                // Only the type codes listed below write output; any other value type, such as a
                // struct reporting TypeCode.Object, writes nothing for this property.
                switch (Type.GetTypeCode(typeof(TValueType)))
                {
                    case TypeCode.Boolean:
                        writer.WriteBoolean(Name, (bool)Convert.ChangeType(_currentValue, typeof(bool)));
                        break;

                    case TypeCode.Byte:
                        writer.WriteNumber(Name, (byte)Convert.ChangeType(_currentValue, typeof(byte)));
                        break;

                    case TypeCode.Decimal:
                        writer.WriteNumber(Name, (decimal)Convert.ChangeType(_currentValue, typeof(decimal)));
                        break;

                    case TypeCode.Double:
                        writer.WriteNumber(Name, (double)Convert.ChangeType(_currentValue, typeof(double)));
                        break;

                    case TypeCode.Int16:
                        writer.WriteNumber(Name, (short)Convert.ChangeType(_currentValue, typeof(short)));
                        break;

                    case TypeCode.Int32:
                        writer.WriteNumber(Name, (int)Convert.ChangeType(_currentValue, typeof(int)));
                        break;
                        
                    case TypeCode.Int64:
                        writer.WriteNumber(Name, (long)Convert.ChangeType(_currentValue, typeof(long)));
                        break;

                    case TypeCode.SByte:
                        writer.WriteNumber(Name, (sbyte)Convert.ChangeType(_currentValue, typeof(sbyte)));
                        break;

                    case TypeCode.Single:
                        writer.WriteNumber(Name, (float)Convert.ChangeType(_currentValue, typeof(float)));
                        break;

                    case TypeCode.UInt16:
                        writer.WriteNumber(Name, (ushort)Convert.ChangeType(_currentValue, typeof(ushort)));
                        break;

                    case TypeCode.UInt32:
                        writer.WriteNumber(Name, (uint)Convert.ChangeType(_currentValue, typeof(uint)));
                        break;
                        
                    case TypeCode.UInt64:
                        writer.WriteNumber(Name, (ulong)Convert.ChangeType(_currentValue, typeof(ulong)));
                        break;

                    case TypeCode.String:
                        // A null string property is left out of the JSON object instead of being
                        // written as null.
                        if (_currentValue != null)
                        {
                            writer.WriteString(Name, _currentValue.ToString());
                        }
                        break;

                    case TypeCode.Char:
                    case TypeCode.DateTime:
                        // Char and DateTime values are written as their ToString text, so the
                        // DateTime format follows the current culture.
                        writer.WriteString(Name, _currentValue.ToString());
                        break;
                }
            }
            else if (_currentValue != null)
            {
                writer.WritePropertyName(Name);
                // Serializing and then reparsing lets the value's JSON be written as a nested
                // value under the property name.
                JsonDocument.Parse(JsonSerializer.Serialize(_currentValue)).RootElement.WriteTo(writer);
            }
        }

        public void PublishToMqtt()
        {
            // The local copy ensures that the null check and the call use the same delegate, even
            // if SetPublishAction replaces it in between.
            var publishAction = _publishAction;
            if (publishAction != null)
            {
                var serializedValue = _isValueType ? _currentValue?.ToString() : JsonSerializer.Serialize(_currentValue);
                publishAction(Encoding.UTF8.GetBytes(serializedValue ?? string.Empty));
            }
        }

        /// <summary>
        /// Falls back to the default object text when the current value is null.
        /// </summary>
        public override string ToString() => _currentValue?.ToString() ?? base.ToString();
        #endregion
    }
}
