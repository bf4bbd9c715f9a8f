/*
 * Holds one cached value of a DALI device property, together with its last confirmed value, a
 * ValueState lifecycle and an optional expiry deadline, and reports changes to a property observer
 * and to the owning device. Values arrive as byte lists from evaluated command sequences or memory
 * banks, and subclasses decode them in UpdateByArray. SetValue and the setters move the state, and
 * IsReadyForSendSetterCmdSeq and IsReadyForSendGetterCmdSeq turn that state into write or read
 * decisions. A queue of instant update jobs feeds CurrentInstantUpdateJob, whose staged value
 * TransferInstantWriteValue later moves into the value. A reader-writer lock guards the value and
 * the confirmed value, and change events are raised only after that lock is released.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torverex.Dali.Engine.Commands;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System;
using log4net;
using Torverex.Base.Utils;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Abstract base for typed properties. Subclasses supply decoding (UpdateByArray), copying
    /// (CopyValue) and equality (IsValueEquals), while this class owns the state, locking, expiry
    /// and event plumbing.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    internal abstract class DaliBaseProperty : IDaliCommandSequenceObserver, IComparable, IDisposable
    {
        /// <summary>
        /// Only SetCastedValue writes to this logger, and only when a value's runtime type does not
        /// match the property subclass.
        /// </summary>
        private static readonly log4net.ILog _logbook = LogManager.GetLogger(DaliLogRepositories.Ensure("Log"), "DALI");

        /// <summary>
        /// Initial is the priority that NeedsInitialRead looks for. The other members are only
        /// stored here.
        /// </summary>
        public enum UpdatePriority
        {
            None,
            Initial,
            Lowest,
            Low,
            Normal,
            High,
            Highest
        }

        /// <summary>
        /// State drives scheduling. Modified makes a property ready for a setter sequence, while
        /// Initial and WaitForConfirmation make it ready for a getter sequence. IgnoreUpdate and
        /// WaitForConfirmation suppress change events in SetValue.
        /// </summary>
        public enum ValueState
        {
            Initial,
            Modified,
            WaitForConfirmation,
            Confirmed,
            Error,
            IgnoreUpdate
        }

        /// <summary>
        /// The declaration order is significant: CanSubstituteInstantUpdateJob compares these
        /// members numerically, so a later member outranks every earlier one.
        /// </summary>
        public enum InstantUpdateType
        {
            None,
            UpdateByReading,
            UpdateByReadingThenWriting,
            UpdateByWriting
        }

        // constructor
        #region Constructor
        internal DaliBaseProperty(DaliBaseProperties parent, string id, ValueState state,
                DaliCommandSequenceFactory.DaliCommandSequenceType setterType, DaliCommandSequenceFactory.DaliCommandSequenceType getterType,
                object value, UpdatePriority priority, uint expirationTimeRangeInMs, bool enableExternalChangeEvent, byte instanceNo, Dictionary<string, object> @params)
        {
            // Created first because the InstantUpdate getter and the job methods assume the list
            // exists.
            _instantUpdateJobs = new List<DaliPropertyInstantUpdateJob>();
            EnableExternalChangeEvent = enableExternalChangeEvent;
            // A new dictionary is built, so adding or removing entries in the caller's dictionary
            // later does not change this property's Params. The values themselves are shared
            // references.
            Params = new Dictionary<string, object>();
            if (@params != null)
            {
                foreach (var param in @params)
                {
                    Params.Add(param.Key, param.Value);
                }
            }

            Parent = parent;
            PropertyObserver = null;
            // 0xFF keeps the plain id. Any other number is combined into an instance-specific id.
            // Id is built from the raw argument, whereas InstanceNo stores the value after its
            // setter has mapped anything of 32 or more to 0xFF.
            Id = instanceNo == 0xFF ? id : DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceNo, id);
            BaseId = id;
            InstanceNo = instanceNo;
            // Must exist before the Value and ConfirmedValue assignments below, because both
            // setters take this lock.
            CacheLock = new System.Threading.ReaderWriterLockSlim();
            // Runs the Value setter, which sets the state to Modified. ValuesEqual treats null as
            // unequal, so this happens even when the value is null. No event reaches anyone yet
            // because PropertyObserver is still null.
            Value = DeepClone(value);
            // The ConfirmedValue setter then flips the internal state to Confirmed. The State
            // assignment below is therefore a no-op when state is Confirmed, and otherwise
            // overwrites it.
            ConfirmedValue = DeepClone(value);
            _instantWriteValue = null;
            NeedsConfirmationAfterSendSetterCmdSeq = true;
            State = state;
            SetterDaliCommandSequenceType = setterType;
            GetterDaliCommandSequenceType = getterType;
            DoReadInOfflineMode = false;
            Priority = priority;
            // Assigning through the property also computes ExpireTimeAfterInMicros from the
            // current counter. A value of 0 leaves the property without expiry.
            ExpirationTimeRangeInMs = expirationTimeRangeInMs;
            if (Parent != null)
            {
                // Registration comes last, so the parent only sees a fully initialised property.
                Parent.Add(this);
            }
        }
        #endregion

        public readonly Dictionary<string, object> Params;
        public readonly bool EnableExternalChangeEvent;

        /// <summary>
        /// Pending jobs waiting to become CurrentInstantUpdateJob, oldest at index 0. Every add or
        /// removal also refreshes the parent's instant-update dictionary.
        /// </summary>
        private readonly List<DaliPropertyInstantUpdateJob> _instantUpdateJobs;

        /// <summary>
        /// Reading this has side effects. If no job is current and the queue is not empty, the
        /// getter promotes the first queued job and stages its value.
        /// </summary>
        public InstantUpdateType InstantUpdate
        {
            get { return GetInstantUpdate(); }
        }

        public bool DoReadInOfflineMode;

        /// <summary>
        /// Guarded by CacheLock in the Value getter, the Value setter and SetValue.
        /// TransferInstantWriteValue, CompareTo and ForceFirePropertyValueChangedEvent access the
        /// field directly.
        /// </summary>
        private object _value;
        private object _confirmedValue;
        private ValueState _state;
        private uint _expirationTimeRangeInMs;
        private bool _disposedValue;
        /// <summary>
        /// Value staged by RefreshInstantUpdate for a writing job. TransferInstantWriteValue moves
        /// it into _value and clears it.
        /// </summary>
        private object _instantWriteValue;
        /// <summary>
        /// Can only hold true while State is Error, because the setter ANDs the requested value
        /// with that condition.
        /// </summary>
        private bool _collisionOccurred;
        /// <summary>
        /// Either below 32 or 0xFF, as enforced by the private setter.
        /// </summary>
        private byte _instanceNo;

        public DaliBaseProperties Parent { get; private set; }

        public IDaliPropertyObserver PropertyObserver { get; set; }

        public string Id { get; }

        public string BaseId { get; }

        public UpdatePriority Priority { get; internal set; }

        /// <summary>
        /// Changing the range restarts the expiry window from the current time instead of from the
        /// last confirmation.
        /// </summary>
        public uint ExpirationTimeRangeInMs
        {
            get { return _expirationTimeRangeInMs; }
            set 
            { 
                _expirationTimeRangeInMs = value;
                UpdateExpireTimeAfter();
            }
        }

        public DaliCommandSequenceFactory.DaliCommandSequenceType SetterDaliCommandSequenceType { get; protected internal set; }

        public DaliCommandSequenceFactory.DaliCommandSequenceType GetterDaliCommandSequenceType { get; protected internal set; }

        public ValueState State
        {
            get { return _state; }
            // Becoming Confirmed snapshots a deep clone of Value into ConfirmedValue and restarts
            // expiry. That clone triggers a ConfirmedValueChanged event unless it equals the old
            // confirmed value. Other transitions only store the new state and fire nothing.
            set
            {
                if (_state != value)
                {
                    if (value == ValueState.Confirmed)
                    {
                        ConfirmedValue = DeepClone(Value);
                        UpdateExpireTimeAfter();
                    }
                    _state = value;
                }
            }
        }

        public bool NeedsConfirmationAfterSendSetterCmdSeq { get; set; }
        public object ConfirmedValue
        {
            get
            {
                CacheLock.EnterReadLock();
                try
                {
                    return _confirmedValue;
                }
                finally
                {
                    CacheLock.ExitReadLock();
                }
            }
            // Equal values return before locking, so no event fires. Any real change also forces
            // the internal state to Confirmed and clears the collision flag.
            protected set
            {
                if (ValuesEqual(_confirmedValue, value))
                    return;
                CacheLock.EnterWriteLock();
                try
                {
                    _confirmedValue = value;
                    _state = ValueState.Confirmed;
                    CollisionOccurred = false;
                }
                finally
                {
                    CacheLock.ExitWriteLock();
                }
                // Raised after the write lock is released. ReaderWriterLockSlim disallows
                // recursion by default, so an observer reading Value inside the handler would
                // otherwise throw.
                FirePropertyValueChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.ConfirmedValueChanged, System.Guid.Empty, 0xFF, GetDeviceId(), GetProtocolTypeFromDevice(), GetShortAddressFromDevice(), InstanceNo, Id, BaseId, value, EnableExternalChangeEvent));
            }
        }

        public object Value
        {
            get
            {
                CacheLock.EnterReadLock();
                try
                {
                    return _value;
                }
                finally
                {
                    CacheLock.ExitReadLock();
                }
            }
            // Same pattern as ConfirmedValue, except that a real change marks the state Modified,
            // which makes IsReadyForSendSetterCmdSeq true when a setter sequence type exists.
            protected set
            {
                if (ValuesEqual(_value, value))
                    return;
                CacheLock.EnterWriteLock();
                try
                {
                    _value = value;
                    _state = ValueState.Modified;
                    CollisionOccurred = false;
                }
                finally
                {
                    CacheLock.ExitWriteLock();
                }
                FirePropertyValueChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.ValueChanged, System.Guid.Empty, 0xFF, GetDeviceId(), GetProtocolTypeFromDevice(), GetShortAddressFromDevice(), InstanceNo, Id, BaseId, value, EnableExternalChangeEvent));
            }
        }

        public bool CollisionOccurred
        {
            get { return _collisionOccurred; }
            // Example: with State Error, setting true stores true. With State Confirmed, setting
            // true stores false.
            set { _collisionOccurred = (State == ValueState.Error) && value; }
        }

        public DaliPropertyInstantUpdateJob CurrentInstantUpdateJob { get; private set; }

        public byte InstanceNo
        {
            get
            {
                return _instanceNo;
            }
            private set
            {
                // Example: 5 is kept, while 32 or 200 becomes 0xFF.
                _instanceNo = value < 32 ? value : (byte)0xFF;
            }
        }

        protected System.Threading.ReaderWriterLockSlim CacheLock { get; set; }

        /// <summary>
        /// Absolute deadline on HighResolutionCounter's microsecond scale. 0 means the property
        /// never expires.
        /// </summary>
        protected long ExpireTimeAfterInMicros { get; set; }

        // set methods
        #region Set methods

        [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
        public void SetCastedValue(object value)
        {
            // A null value is ignored silently. Nothing is stored, no state changes and nothing is
            // logged.
            if (value == null)
            {
                return;
            }
            else if (value is byte && this is DaliByteProperty)
            {
                DaliByteProperty byteProp = this as DaliByteProperty;
                if (byteProp != null)
                {
                    byteProp.Value = (byte)value;
                    return;
                }
            }
            else if (value is uint && this is DaliUIntProperty)
            {
                DaliUIntProperty uintProp = this as DaliUIntProperty;
                if (uintProp != null)
                {
                    uintProp.Value = (uint)value;
                    return;
                }
            }
            else if (value is int && this is DaliIntProperty)
            {
                DaliIntProperty intProp = this as DaliIntProperty;
                if (intProp != null)
                {
                    intProp.Value = (int)value;
                    return;
                }
            }
            else if (value is ulong && this is DaliULongProperty)
            {
                DaliULongProperty ulongProp = this as DaliULongProperty;
                if (ulongProp != null)
                {
                    ulongProp.Value = (ulong)value;
                    return;
                }
            }
            else if (value is double && this is DaliDoubleProperty)
            {
                DaliDoubleProperty doubleProp = this as DaliDoubleProperty;
                if (doubleProp != null)
                {
                    doubleProp.Value = (double)value;
                    return;
                }
            }
            else if (value is string && this is DaliStringProperty)
            {
                DaliStringProperty stringProp = this as DaliStringProperty;
                if (stringProp != null)
                {
                    stringProp.Value = (string)value;
                    return;
                }
            }
            else if (value is Guid && this is DaliGuidProperty)
            {
                DaliGuidProperty guidProp = this as DaliGuidProperty;
                if (guidProp != null)
                {
                    guidProp.Value = (Guid)value;
                    return;
                }
            }
            else
            {
                // Reached only when the value's type matches none of the branch types; a matching
                // type on a different subclass is skipped with no log. Example: an int passed to a
                // DaliByteProperty fails the byte branch, fails the int branch on the subclass
                // check, and logs nothing.
                _logbook.Debug("DaliBaseProperty.SetCastedValue() Id:" + Id + " ShortAddress:" + GetShortAddressFromDevice() + " InstanceNo:" + InstanceNo + " not supported value type for property casting!");
            }
        }
        #endregion

        #region Public methods

        public static bool ValuesEqual(object valueA, object valueB)
        {
            // Null on either side counts as unequal, even null versus null. The setters therefore
            // always write and fire an event when given null.
            if (valueA == null || valueB == null)
                return false;
            return valueA.Equals(valueB);
        }

        public abstract bool IsValueEquals(object obj);

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            Dispose(true);
        }

        public abstract void UpdateByArray(List<byte> queryResults);

        public abstract void CopyValue(DaliBaseProperty sourceProperty);

        /// <summary>
        /// Expiry also makes IsReadyForSendGetterCmdSeq true, whatever the state or getter type.
        /// </summary>
        public bool IsExpired()
        {
            if (ExpireTimeAfterInMicros == 0)
            {
                return false;
            }
            return ExpireTimeAfterInMicros < HighResolutionCounter.Microseconds;
        }

        public System.Guid GetDeviceId()
        {
            // The device is the parent's parent. Guid.Empty stands for a property that is not
            // attached to a device.
            if (Parent == null || Parent.Parent == null)
            {
                return System.Guid.Empty;
            }
            return Parent.Parent.DeviceId;
        }

        public void FirePropertyValueChangedEvent(DaliDevicePropertyEventArgs eventArgs)
        {
            // The observer is copied to a local so that a concurrent reassignment between the null
            // check and the call cannot change which observer is used.
            IDaliPropertyObserver propertyObserver = PropertyObserver;
            if (propertyObserver == null || Parent == null)
            {
                return;
            }

            // Events are dropped unless an observer, a parent and a device all exist. When they
            // do, the device is notified before the observer.
            IDaliRequiredDeviceProperties requiredDeviceProperties = Parent.Parent;
            if (requiredDeviceProperties == null)
            {
                return;
            }

            requiredDeviceProperties.OnPropertyChanged(eventArgs);
            propertyObserver.OnPropertyValueChanged(eventArgs);
        }

        public void FirePropertyIsWrittenToDevice()
        {
            if (Parent?.Parent == null)
            {
                return;
            }
            Parent.Parent.OnPropertyIsWrittenToDevice(this);
        }

        public void FirePropertyIsReadFromDevice()
        {
            if (Parent?.Parent == null)
            {
                return;
            }
            Parent.Parent.OnPropertyIsReadFromDevice(this);
        }
        #endregion

        #region Compare
        public virtual int CompareTo(object value)
        {
            // Throws ArgumentException for a non-property argument, for a null value on the other
            // side, or when either value is not IComparable. A null own value falls into that last
            // case.
            DaliBaseProperty inputProperty = value as DaliBaseProperty;
            if (inputProperty == null)
            {
                throw new ArgumentException("can only compare DaliBaseProperty types");
            }

            if (inputProperty.Value == null)
            {
                throw new ArgumentException("can only compare DaliBaseProperty objects with valid value objects");
            }

            IComparable comparableObj = this._value as IComparable;
            IComparable compareToObj = inputProperty.Value as IComparable;

            if (comparableObj == null || compareToObj == null)
            {
                throw new ArgumentException("invalid value object type in DaliBaseProperty");
            }

            return comparableObj.CompareTo(compareToObj);
        }
        #endregion

        #region IDaliCommandSequenceObserver Members

        public void OnCommandSequenceEvaluated(DaliCommandSequence sequence)
        {
            // Sequences with errors leave the value untouched, so the state stays as it was and a
            // getter may be retried.
            if (!sequence.HasErrors)
            {
                if (sequence.EvaluateOrder == DaliCommandEvaluateOrder.BigEndian) //not reverse the read query results
                {
                    UpdateByArray(sequence.QueryResults);
                }
                else
                {
                    // Any order other than BigEndian reverses a copy of the results before
                    // decoding. Example: [0x12, 0x34] becomes [0x34, 0x12].
                    List<byte> queryResults = new List<byte>(sequence.QueryResults.ToArray().Reverse()); //reverse the read query results #5205
                    UpdateByArray(queryResults);
                }
            }
        }
        #endregion

        public void UpdateExpireTimeAfter()
        {
            // Called on confirmation and on range changes. A range of 0 clears the deadline;
            // otherwise the deadline is the current counter plus the range, converted by
            // DaliCommand.AddMilliSecondsToMicros.
            ExpireTimeAfterInMicros = ExpirationTimeRangeInMs == 0 ? 0 : DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, ExpirationTimeRangeInMs);
        }

        // fill up bytelist
        #region Fill queryResults if it does not contain the proper number of bytes
        // ! THIS IS A POSSIBLE WORKAROUND FOR AN ACCEPTED SEQUENCE DISCREPANCY !
        // A CMD, wich should return more than 1 byte, can not return all bytes if the query
        // command is declined CMD_NOT_IMPLEMENTED
        // Because the sequence has to be defined before the device is identified
        // the sequence is not modified to hold the right properties.
        // As a workaround we fill                 
        public static void FillUpByteList(List<byte> queryResults, byte count, byte value = 0)
        {  // #5326 #5357 safe: prevent Nullreference Exception
            // The list is padded in place and never shortened. Example: [5] with count 3 and value
            // 0 becomes [5, 0, 0], while a list already at count or longer is left unchanged.
            if (queryResults == null)
                return;

            while (queryResults.Count < count)
            {  // too min. results
                queryResults.Add(value);
            }

        }
        #endregion

        #region DeepClone

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static T DeepClone<T>(T obj)
        {
            if (obj == null)
            {
                return obj;
            }

            Type type = obj.GetType();
            // Value types are copied on assignment, and strings are immutable, so neither needs a
            // serializer round trip.
            if (type.IsValueType || obj is string)
            {
                return obj;
            }

            using (var ms = new MemoryStream())
            {
                // Other objects are cloned by XML serialization. Their type must be serializable
                // by XmlSerializer or this throws, and only the public read/write state survives
                // the round trip.
                var serializer = new XmlSerializer(type);
                serializer.Serialize(ms, obj);
                ms.Position = 0;

                return (T)serializer.Deserialize(ms);
            }
        }
        #endregion

        public void UpdateByMemoryBanks(DaliMemoryBanks banks, byte bankIndex, byte cellIndex, byte cellCount, ByteOrder byteOrder)
        {
            // Each failed check returns without calling UpdateByArray, so the value and state stay
            // as they were.
            if (banks == null)
            {
                return;
            }

            if (bankIndex >= banks.Count)
            {
                return;
            }

            DaliMemoryBank bank = banks[bankIndex];
            if (bank == null)
            {
                return;
            }

            if (cellIndex >= bank.Count)
            {
                return;
            }

            // Example: cellIndex 2 and cellCount 3 give lastIndex 4, which needs a bank of at
            // least 5 cells. A cellCount of 0 gives lastIndex 1, the loop is skipped, and
            // UpdateByArray receives an empty list.
            int lastIndex = cellIndex + cellCount - 1;
            if (lastIndex >= bank.Count)
            {
                return;
            }

            List<byte> queryResults = new List<byte>();
            for (int i = cellIndex; i <= lastIndex; i++)
            {
                DaliMemoryCell cell = bank[i];
                if (cell == null)
                {
                    // A single missing or unset cell abandons the whole update; no partial list is
                    // decoded.
                    return;
                }
                if (!cell.Value.HasValue)
                {
                    return;
                }
                if (byteOrder == ByteOrder.BigEndian)
                {
                    // Inserting at the front reverses the cells. Example: cells A, B, C produce
                    // [C, B, A] for BigEndian and [A, B, C] otherwise.
                    queryResults.Insert(0, cell.Value.Value);
                }
                else
                {
                    queryResults.Add(cell.Value.Value);
                }
            }

            UpdateByArray(queryResults);
        }

        public bool NeedsInitialRead()
        {
            // True only for a property that has never been read or set, is flagged for initial
            // reading, and has a getter sequence.
            return (State == ValueState.Initial) && (Priority == UpdatePriority.Initial) && GetterDaliCommandSequenceType != DaliCommandSequenceFactory.DaliCommandSequenceType.None;
        }

        public static T CorrectValueByMinMax<T>(T value, T minValue, T maxValue, List<T> exceptionalValues) where T : IComparable
        {
            if (exceptionalValues != null)
            {
                // Exceptional values bypass the range check. Example: with min 0, max 254 and
                // exception 255, an input of 255 is returned unchanged, while 300 is clamped to
                // 254.
                foreach (T exceptVal in exceptionalValues)
                {
                    if (value.Equals(exceptVal))
                    {
                        return value;
                    }
                }
            }

            // Strings are never clamped, even though they are IComparable.
            if (value is string)
            {
                return value;
            }
            if (value.CompareTo(minValue) < 0)
            {
                return minValue;
            }
            if (value.CompareTo(maxValue) > 0)
            {
                return maxValue;
            }

            return value;
        }

        public void ForceFirePropertyValueChangedEvent(DaliDevicePropertyEventArgs.PropertyEventType propertyEventType)
        {
            // Fires even when nothing changed, with the current value and the caller's event type.
            FirePropertyValueChangedEvent(new DaliDevicePropertyEventArgs(propertyEventType, System.Guid.Empty, 0xFF, GetDeviceId(), GetProtocolTypeFromDevice(), GetShortAddressFromDevice(), InstanceNo, Id, BaseId, _value, EnableExternalChangeEvent));
        }

        protected void SetValue(object value, ValueState state, bool forceChangeEvent = false, System.Guid deviceId = default)
        {
            // The change flags are computed before the lock is taken, from the fields as they are
            // at this moment.
            bool valueChanged = !ValuesEqual(_value, value);
            bool stateChanged = _state != state;
            bool confirmedValueChanged = !ValuesEqual(value, _confirmedValue);

            // With no value or state change and no forcing, the method returns without locking or
            // firing an event.
            if (valueChanged || stateChanged)
            {
                CacheLock.EnterWriteLock();
                try
                {
                    if (stateChanged)
                    {
                        _state = state;
                        // Clearing here always leaves the flag false, because the
                        // CollisionOccurred setter only keeps true in the Error state.
                        CollisionOccurred = false;
                    }

                    if (valueChanged)
                    {
                        _value = value;
                    }

                    // ConfirmedValue only moves when the target state is Confirmed, and it then
                    // gets a deep clone so that later edits to the value do not alter it.
                    if ((state == ValueState.Confirmed) && confirmedValueChanged)
                    {
                        _confirmedValue = DeepClone(value);
                    }
                }
                finally
                {
                    CacheLock.ExitWriteLock();
                }
            }
            else if (!forceChangeEvent)
            {
                return;
            }

            // Callers can pass a device id for the event. The default Guid.Empty falls back to the
            // id found through the parent chain.
            if (deviceId == System.Guid.Empty)
            {
                deviceId = GetDeviceId();
            }

            // The event type follows the target state. A state-only change fires nothing unless
            // forced. Example: going from Modified to Error with an unchanged value raises no
            // ReadError.
            switch (state)
            {
                case ValueState.Initial:
                    if (valueChanged || forceChangeEvent)
                    {
                        FirePropertyValueChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.InitialValueChanged, System.Guid.Empty, 0xFF, deviceId, GetProtocolTypeFromDevice(), GetShortAddressFromDevice(), InstanceNo, Id, BaseId, value, EnableExternalChangeEvent));
                    }
                    break;
                case ValueState.Confirmed:
                    // For Confirmed, the comparison is against the previous confirmed value, not
                    // the previous current value.
                    if (confirmedValueChanged || forceChangeEvent)
                    {
                        FirePropertyValueChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.ConfirmedValueChanged, System.Guid.Empty, 0xFF, deviceId, GetProtocolTypeFromDevice(), GetShortAddressFromDevice(), InstanceNo, Id, BaseId, value, EnableExternalChangeEvent));
                    }
                    break;
                case ValueState.Modified:
                    if (valueChanged || forceChangeEvent)
                    {
                        FirePropertyValueChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.ValueChanged, System.Guid.Empty, 0xFF, deviceId, GetProtocolTypeFromDevice(), GetShortAddressFromDevice(), InstanceNo, Id, BaseId, value, EnableExternalChangeEvent));
                    }
                    break;
                case ValueState.Error:
                    if (valueChanged || forceChangeEvent)
                    {
                        FirePropertyValueChangedEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.ReadError, System.Guid.Empty, 0xFF, deviceId, GetProtocolTypeFromDevice(), GetShortAddressFromDevice(), InstanceNo, Id, BaseId, value, EnableExternalChangeEvent));
                    }
                    break;
                case ValueState.IgnoreUpdate: // #5294 fallthrough
                case ValueState.WaitForConfirmation:
                default:
                    break;
            }
        }

        private static bool CanSubstituteInstantUpdateJob(InstantUpdateType newUpdateType, InstantUpdateType oldUpdateType)
            {
            // Example: a new UpdateByReadingThenWriting job replaces queued None, UpdateByReading
            // and UpdateByReadingThenWriting jobs, but not UpdateByWriting.
            return oldUpdateType <= newUpdateType;
            }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Set before cleanup so that a second Dispose call does nothing.
                _disposedValue = true;
                if (disposing)
                {
                    // Only the managed path detaches from the parent by Id and clears Params.
                    Parent?.RemoveProperty(Id);
                    Params.Clear();
                }
                // ValuesEqual treats null as unequal, so this always runs the setter. It marks the
                // state Confirmed and attempts a ConfirmedValueChanged event while Parent is still
                // set.
                ConfirmedValue = null;
                Parent = null;
            }
        }

        /// <summary>
        /// Counts queued jobs only. CurrentInstantUpdateJob is not included.
        /// </summary>
        internal bool HasInstantUpdateJobs { get { return _instantUpdateJobs.Count > 0; } }

        //  Converts the value of the Protocol Type property.
        /// <summary>
        /// Converts the value of the DaliProtocolType property.
        /// </summary>
        /// <returns>
        /// DaliProtocolType.DALI_UNKNOWN - if parent.Parent or ProtocolType empty
        /// If not parent.Parent.ProtocolType 
        /// </returns>
        protected DaliProtocolType GetProtocolTypeFromDevice()
        {
            if (Parent?.Parent == null)
            {
                return DaliProtocolType.DALI_UNKNOWN;
            }
            return Parent.Parent.ProtocolType;
        }
        //  Converts the value of the Short Address property.
        /// <summary>
        /// Converts the value of the Short Address  property.
        /// </summary>
        /// <returns>
        /// 0xFF- if parent.Parent.ShortAddress returns  null
        /// Otherwise the byte value of parent.Parent.ShortAddress 
        /// </returns>
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        protected byte GetShortAddressFromDevice()
        {
            if (Parent?.Parent == null || !Parent.Parent.ShortAddress.HasValue)
            {
                return 0xFF;
            }
            return Parent.Parent.ShortAddress.Value;
        }

        internal void AddInstantUpdateJob(InstantUpdateType updateType, object value)
        {
            // None is never queued.
            if (updateType == InstantUpdateType.None)
            {
                return;
            }

            DaliPropertyInstantUpdateJob newInstantUpdateJob = new DaliPropertyInstantUpdateJob(updateType, value);

            // Walks the queue backwards so each RemoveAt shifts only entries that have already
            // been visited. Example: queue [Writing, Reading] plus a new ReadingThenWriting drops
            // Reading and keeps Writing, giving [Writing, ReadingThenWriting].
            for (int jobIndex = _instantUpdateJobs.Count - 1; jobIndex >= 0; jobIndex--)
            {
                DaliPropertyInstantUpdateJob oldInstantUpdateJob = _instantUpdateJobs[jobIndex];
                if (oldInstantUpdateJob == null)
                {
                    RemoveInstantUpdateJobAt(jobIndex);
                    //cleanup
                }
                else if (CanSubstituteInstantUpdateJob(newInstantUpdateJob.UpdateType, oldInstantUpdateJob.UpdateType))
                {
                    RemoveInstantUpdateJobAt(jobIndex);
                }
            }

            // The current job is not affected. The new job waits until FinishInstantUpdateJob or
            // the InstantUpdate getter promotes it.
            AddInstantUpdateJob(newInstantUpdateJob);
        }

        internal void TransferInstantWriteValue()
        {
            // Reading InstantUpdate may first promote a queued job and stage its value.
            InstantUpdateType instantUpdateType = InstantUpdate;
            switch (instantUpdateType)
            {
                case InstantUpdateType.UpdateByReadingThenWriting:
                case InstantUpdateType.UpdateByWriting:
                {
                    // Writes the field directly, bypassing the Value setter. No lock is taken, the
                    // state is not changed and no event fires. After this, the staged value is
                    // gone.
                    _value = _instantWriteValue;
                    _instantWriteValue = null;
                    break;
                }

                default:
                    break;
            }
        }

        internal void FinishInstantUpdateJob()
        {
            // Promotes the next queued job in FIFO order, or clears the current job when the queue
            // is empty.
            if (_instantUpdateJobs.Count > 0)
            {
                CurrentInstantUpdateJob = _instantUpdateJobs[0];
                RemoveInstantUpdateJobAt(0);
            }
            else
            {
                CurrentInstantUpdateJob = null;
            }
            // With an empty queue, RefreshInstantUpdate is not called. The staged write value and
            // the state are left as they were.
            if (CurrentInstantUpdateJob != null)
            {
                RefreshInstantUpdate();
            }
        }

        internal void ChangeInstantUpdateJobToUpdateByWriting()
        {
            if (CurrentInstantUpdateJob != null)
            {
                // Mutates the current job in place and restages its value. This also sets
                // WaitForConfirmation.
                CurrentInstantUpdateJob.UpdateType = InstantUpdateType.UpdateByWriting;
                RefreshInstantUpdate();
            }
        }

        internal bool IsReadyForSendSetterCmdSeq()
        {
            // A setter is only sent after the value was modified locally and a setter sequence
            // type exists.
            return SetterDaliCommandSequenceType != DaliCommandSequenceFactory.DaliCommandSequenceType.None && State == ValueState.Modified;
        }

        internal bool IsReadyForSendGetterCmdSeq()
        {
            // Expiry alone makes the property ready, even without a getter sequence type.
            return (GetterDaliCommandSequenceType != DaliCommandSequenceFactory.DaliCommandSequenceType.None && (State == ValueState.WaitForConfirmation || State == ValueState.Initial)) || IsExpired();
        }

        private void RemoveInstantUpdateJobAt(int index)
        {
            _instantUpdateJobs.RemoveAt(index);
            Parent?.RefreshInstantUpdatePropertyDictionary(this);
        }

        private void AddInstantUpdateJob(DaliPropertyInstantUpdateJob instantUpdateJob)
        {
            _instantUpdateJobs.Add(instantUpdateJob);
            // The parent's instant-update dictionary is refreshed after every queue change.
            Parent?.RefreshInstantUpdatePropertyDictionary(this);
        }

        private InstantUpdateType GetInstantUpdate()
        {
            // Lazy promotion, so a queued job becomes current the first time anyone asks for the
            // update type.
            if (CurrentInstantUpdateJob == null && _instantUpdateJobs.Count > 0)
            {
                CurrentInstantUpdateJob = _instantUpdateJobs[0];
                RemoveInstantUpdateJobAt(0);
                RefreshInstantUpdate();
            }

            if (CurrentInstantUpdateJob != null)
            {
                return CurrentInstantUpdateJob.UpdateType;
            }

            return InstantUpdateType.None;
        }

        private void RefreshInstantUpdate()
        {
            // With no current job, the staged value and the collision flag are cleared.
            if (CurrentInstantUpdateJob == null)
            {
                _instantWriteValue = null;
                CollisionOccurred = false;
                return;
            }

            switch (CurrentInstantUpdateJob.UpdateType)
            {
                case InstantUpdateType.None:
                {
                    _instantWriteValue = null;
                    break;
                }
                case InstantUpdateType.UpdateByReading:
                {
                    _instantWriteValue = null;
                    break;
                }
                case InstantUpdateType.UpdateByReadingThenWriting:
                {
                    _instantWriteValue = CurrentInstantUpdateJob.Value != null ? DeepClone(CurrentInstantUpdateJob.Value) : null;
                    // Both writing types set _state directly, bypassing the State setter, so
                    // ConfirmedValue is not snapshotted and no event fires. WaitForConfirmation
                    // then makes IsReadyForSendGetterCmdSeq true if a getter sequence type exists.
                    _state = ValueState.WaitForConfirmation;
                    CollisionOccurred = false;
                    break;
                }
                case InstantUpdateType.UpdateByWriting:
                {
                    // The job value is deep-cloned, so later changes to the job's object do not
                    // alter what gets written.
                    _instantWriteValue = CurrentInstantUpdateJob.Value != null ? DeepClone(CurrentInstantUpdateJob.Value) : null;
                    _state = ValueState.WaitForConfirmation;
                    CollisionOccurred = false;
                    break;
                }
                default:
                    break;
            }
        }
    }
}
