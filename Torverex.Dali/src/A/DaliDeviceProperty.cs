/*
 * Base for one cached device property. It keeps the current value, the last verified value and a
 * PropertyState, guards both values with a reader-writer lock, and reports changes through
 * RaiseEvent, first to the owning device and then to the observer. Writes go through the Value and
 * VerifiedValue setters or UpdateValue, which set the state and raise Changed, Verified, Fetched
 * or Timeout events. Instant updates are queued as NI jobs, and the oldest is promoted when
 * CurrentInstantUpdateType is read or StartNextInstantUpdateJob runs. A Write or Rewrite job
 * copies its value into pendingValue and marks the property Pending until ApplyPendingValue moves
 * that value into the current value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using log4net;

namespace A;

internal abstract class DaliDeviceProperty : BW, IComparable, IDisposable
{
	public enum InstantUpdateType
	{
		None,
		Read,
		Write,
		Rewrite
	}

	public enum PropertyState
	{
		Initial,
		Changed,
		Pending,
		Verified,
		TimedOut,
		Failed
	}

	public enum PropertyPriority
	{
		Level0,
		Level1,
		Level2,
		Level3,
		Level4,
		Level5,
		Level6
	}

	public readonly Dictionary<string, object> Metadata;

	public readonly bool Flag;

	/// <summary>
	/// Queue of instant-update jobs waiting behind CurrentInstantUpdateJob; jobs are always taken
	/// from index zero.
	/// </summary>
	private readonly List<NI> pendingJobs;

	public bool IsMarked;

	private object currentValue;

	private object verifiedValue;

	private PropertyState state;

	private uint cacheTimeoutInMicros;

	private bool disposed;

	/// <summary>
	/// Value carried by the current Write or Rewrite job, deep-copied in PrepareCurrentJob and
	/// moved into currentValue by ApplyPendingValue.
	/// </summary>
	private object pendingValue;

	private bool isTimedOut;

	private byte instanceIndex;

	private TH parent;

	private EW propertyObserver;

	private readonly string id;

	private readonly string baseId;

	private PropertyPriority priority;

	private UX.EX setterDaliCommandSequenceType;

	private UX.EX getterDaliCommandSequenceType;

	private bool needsConfirmationAfterSendSetterCmdSeq;

	private NI currentInstantUpdateJob;

	private ReaderWriterLockSlim cacheLock;

	/// <summary>
	/// Absolute HighResolutionCounter time after which IsExpired reports true; zero means the
	/// cached value never expires.
	/// </summary>
	private long expireTimeAfterInMicros;

	private static readonly ILog Log = LogManager.GetLogger(DaliLogRepositories.Ensure(QBY.K(4942)), QBY.K(4949));

	/// <summary>
	/// Reading this can change state: when no job is current and one is queued, it promotes the
	/// oldest queued job and prepares it.
	/// </summary>
	public InstantUpdateType CurrentInstantUpdateType => GetInstantUpdateType();

	public TH Parent
	{
		get
		{
			return parent;
		}
		private set
		{
			parent = value;
		}
	}

	public EW PropertyObserver
	{
		get
		{
			return propertyObserver;
		}
		set
		{
			propertyObserver = value;
		}
	}

	public string Id => id;

	public string BaseId => baseId;

	public PropertyPriority Priority
	{
		get
		{
			return priority;
		}
		internal set
		{
			priority = value;
		}
	}

	public uint CacheTimeoutInMicros
	{
		get
		{
			return cacheTimeoutInMicros;
		}
		set
		{
			// Any assignment recomputes the expiry from the current time, so it restarts the cache
			// window.
			cacheTimeoutInMicros = value;
			UpdateExpireTime();
		}
	}

	public UX.EX SetterDaliCommandSequenceType
	{
		get
		{
			return setterDaliCommandSequenceType;
		}
		protected internal set
		{
			setterDaliCommandSequenceType = value;
		}
	}

	public UX.EX GetterDaliCommandSequenceType
	{
		get
		{
			return getterDaliCommandSequenceType;
		}
		protected internal set
		{
			getterDaliCommandSequenceType = value;
		}
	}

	public PropertyState State
	{
		get
		{
			return state;
		}
		set
		{
			if (state != value)
			{
				// Entering Verified stores a deep copy of Value through the VerifiedValue setter,
				// which may raise a Verified event, and then restarts the expiry window.
				if (value == PropertyState.Verified)
				{
					VerifiedValue = DeepCopy(Value);
					UpdateExpireTime();
				}
				state = value;
			}
		}
	}

	public bool NeedsConfirmationAfterSendSetterCmdSeq
	{
		get
		{
			return needsConfirmationAfterSendSetterCmdSeq;
		}
		set
		{
			needsConfirmationAfterSendSetterCmdSeq = value;
		}
	}

	public object VerifiedValue
	{
		get
		{
			CacheLock.EnterReadLock();
			try
			{
				return verifiedValue;
			}
			finally
			{
				CacheLock.ExitReadLock();
			}
		}
		protected set
		{
			// AreEqual treats null as unequal to everything, so assigning null, or assigning over
			// a null, always writes and raises an event.
			if (AreEqual(verifiedValue, value))
			{
				return;
			}
			CacheLock.EnterWriteLock();
			try
			{
				verifiedValue = value;
				state = PropertyState.Verified;
				IsTimedOut = false;
			}
			finally
			{
				CacheLock.ExitWriteLock();
			}
			// Raised after the write lock is released, so a handler that reads the values does not
			// re-enter the non-recursive lock.
			RaiseEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.Verified, Guid.Empty, byte.MaxValue, GetDeviceId(), GetProtocolType(), GetShortAddress(), InstanceIndex, Id, BaseId, value, Flag));
		}
	}

	public object Value
	{
		get
		{
			CacheLock.EnterReadLock();
			try
			{
				return currentValue;
			}
			finally
			{
				CacheLock.ExitReadLock();
			}
		}
		protected set
		{
			if (AreEqual(currentValue, value))
			{
				return;
			}
			CacheLock.EnterWriteLock();
			try
			{
				currentValue = value;
				// Any effective change of the current value marks the property Changed, and that
				// state is what NeedsSetterCommand checks.
				state = PropertyState.Changed;
				IsTimedOut = false;
			}
			finally
			{
				CacheLock.ExitWriteLock();
			}
			RaiseEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.Changed, Guid.Empty, byte.MaxValue, GetDeviceId(), GetProtocolType(), GetShortAddress(), InstanceIndex, Id, BaseId, value, Flag));
		}
	}

	public bool IsTimedOut
	{
		get
		{
			return isTimedOut;
		}
		set
		{
			// Stores true only while State is TimedOut; for example, assigning true in the Changed
			// state stores false, and every assignment of false clears the flag.
			isTimedOut = State == PropertyState.TimedOut & value;
		}
	}

	public NI CurrentInstantUpdateJob
	{
		get
		{
			return currentInstantUpdateJob;
		}
		private set
		{
			currentInstantUpdateJob = value;
		}
	}

	public byte InstanceIndex
	{
		get
		{
			return instanceIndex;
		}
		private set
		{
			// Indexes 0 to 31 are kept; anything else, such as 40, is stored as 255, the index
			// that the constructor treats as having no instance part in the id.
			instanceIndex = ((value < 32) ? value : byte.MaxValue);
		}
	}

	protected ReaderWriterLockSlim CacheLock
	{
		get
		{
			return cacheLock;
		}
		set
		{
			cacheLock = value;
		}
	}

	protected long ExpireTimeAfterInMicros
	{
		get
		{
			return expireTimeAfterInMicros;
		}
		set
		{
			expireTimeAfterInMicros = value;
		}
	}

	internal bool HasPendingInstantUpdates => pendingJobs.Count > 0;

	internal DaliDeviceProperty(TH parent, string baseId, PropertyState state, UX.EX setterSequenceType, UX.EX getterSequenceType, object initialValue, PropertyPriority priority, uint cacheTimeoutInMicros, bool flag, byte instanceIndex, Dictionary<string, object> metadata)
	{
		pendingJobs = new List<NI>();
		Flag = flag;
		// Filled entry by entry from the argument, so later changes to the caller's dictionary do
		// not reach this one.
		Metadata = new Dictionary<string, object>();
		if (metadata != null)
		{
			foreach (KeyValuePair<string, object> item in metadata)
			{
				Metadata.Add(item.Key, item.Value);
			}
		}
		Parent = parent;
		PropertyObserver = null;
		// An index of 255 uses the base id alone; any other index goes into the id as given,
		// before the clamping InstanceIndex setter runs.
		id = ((instanceIndex == byte.MaxValue) ? baseId : DaliDevicePropertyIds.CreatePropIdInpInstanceId(instanceIndex, baseId));
		this.baseId = baseId;
		InstanceIndex = instanceIndex;
		CacheLock = new ReaderWriterLockSlim();
		// PropertyObserver is still null, so these setters raise no events; afterwards the state
		// field is Verified, and the State assignment below changes it only when the argument
		// differs.
		Value = DeepCopy(initialValue);
		VerifiedValue = DeepCopy(initialValue);
		pendingValue = null;
		NeedsConfirmationAfterSendSetterCmdSeq = true;
		State = state;
		SetterDaliCommandSequenceType = setterSequenceType;
		GetterDaliCommandSequenceType = getterSequenceType;
		IsMarked = false;
		Priority = priority;
		CacheTimeoutInMicros = cacheTimeoutInMicros;
		// Registers with the parent only after every field has been set.
		Parent?.M(this);
	}

	public void Dispose()
	{
		Dispose(disposing: true);
	}

	/// <summary>
	/// The disposed flag turns repeat calls into no-ops. Clearing VerifiedValue goes through its
	/// setter while Parent is still set, so it can raise a Verified event with a null value; Parent
	/// is cleared last.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposed)
		{
			disposed = true;
			if (disposing)
			{
				Parent?.abl(Id);
				Metadata.Clear();
			}
			VerifiedValue = null;
			Parent = null;
		}
	}

	public abstract bool AcceptValue(object value);

	public abstract void ParseResponse(List<byte> data);

	public abstract void CopyFrom(DaliDeviceProperty other);

	public void ApplyValue(object value)
	{
		if (value == null)
		{
			return;
		}
		// Each branch applies the value only when its boxed runtime type and this object's type
		// both match the pair tested; for example, a boxed int is applied only when this is DI.
		// Every other combination falls through to the debug log and is ignored.
		if (value is byte && this is DX)
		{
			(this as DX)?.set_L((byte)value);
		}
		else if (value is uint && this is ZW)
		{
			(this as ZW)?.set_L((uint)value);
		}
		else if (value is int && this is DI)
		{
			(this as DI)?.set_L((int)value);
		}
		else if (value is ulong && this is RW)
		{
			(this as RW)?.set_L((ulong)value);
		}
		else if (value is double && this is KI)
		{
			(this as KI)?.set_L((double)value);
		}
		else if (value is string && this is DW)
		{
			(this as DW)?.set_L((string)value);
		}
		else if (value is Guid && this is YI)
		{
			(this as YI)?.set_L((Guid)value);
		}
		else
		{
			Log.Debug(QBY.K(7010) + Id + QBY.K(7085) + GetShortAddress().ToString() + QBY.K(7114) + InstanceIndex.ToString() + QBY.K(7139));
		}
	}

	public static bool AreEqual(object first, object second)
	{
		// Either argument being null gives false, and so does both being null.
		if (first == null || second == null)
		{
			return false;
		}
		return first.Equals(second);
	}

	public bool IsExpired()
	{
		if (ExpireTimeAfterInMicros == 0L)
		{
			return false;
		}
		return ExpireTimeAfterInMicros < HighResolutionCounter.Microseconds;
	}

	public Guid GetDeviceId()
	{
		if (Parent?.Parent == null)
		{
			return Guid.Empty;
		}
		return Parent.Parent.get_DeviceId();
	}

	public void RaiseEvent(DaliDevicePropertyEventArgs e)
	{
		// The observer is read once. Events go out only when an observer, Parent and the device
		// under it all exist, and the device receives each event before the observer.
		EW observer = PropertyObserver;
		if (observer == null || Parent == null)
		{
			return;
		}
		CW device = Parent.Parent;
		if (device != null)
		{
			device.K(e);
			observer.K(e);
		}
	}

	public void RequestUpdate()
	{
		Parent?.Parent?.S(this);
	}

	public void RequestRefresh()
	{
		Parent?.Parent?.O(this);
	}

	public virtual int CompareTo(object value)
	{
		// Compares the raw current value of this property with the locked Value of the other one.
		// A null current value here fails the IComparable test and throws the same way a
		// non-comparable value does.
		if (!(value is DaliDeviceProperty other))
		{
			throw new ArgumentException(QBY.K(7234));
		}
		if (other.Value == null)
		{
			throw new ArgumentException(QBY.K(7313));
		}
		if (!(currentValue is IComparable comparable) || !(other.Value is IComparable otherComparable))
		{
			throw new ArgumentException(QBY.K(7447));
		}
		return comparable.CompareTo(otherComparable);
	}

	public void HandleQueryResult(BX e)
	{
		if (e.HasErrors)
		{
			return;
		}
		// When the result kind is UX.KH.K, the bytes are parsed in the order received. Otherwise a
		// reversed copy is parsed, so [0x12, 0x34] arrives as [0x34, 0x12] and the original list
		// is left unchanged.
		if (e.hw == UX.KH.K)
		{
			ParseResponse(e.QueryResults);
			return;
		}
		List<byte> list = new List<byte>(e.QueryResults.ToArray().Reverse());
		ParseResponse(list);
	}

	public void UpdateExpireTime()
	{
		// A zero timeout stores zero, which IsExpired reads as never expiring.
		ExpireTimeAfterInMicros = ((CacheTimeoutInMicros == 0) ? 0 : TimeUtils.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, CacheTimeoutInMicros));
	}

	public static void PadToLength(List<byte> data, byte length, byte padding = 0)
	{
		if (data == null)
		{
			return;
		}
		while (data.Count < length)
		{
			data.Add(padding);
		}
	}

	/// <summary>
	/// Copies by a DataContractSerializer round trip of the runtime type, so the value must be
	/// serializable that way; null is returned unchanged.
	/// </summary>
	public static T DeepCopy<T>(T value)
	{
		object source = value;
		if (source == null)
		{
			return value;
		}
		DataContractSerializer serializer = new DataContractSerializer(source.GetType());
		using MemoryStream memoryStream = new MemoryStream();
		serializer.WriteObject(memoryStream, source);
		memoryStream.Position = 0L;
		return (T)serializer.ReadObject(memoryStream);
	}

	public void ReadFromMemoryBanks(ZI banks, byte bankIndex, byte offset, byte length, ByteOrder byteOrder)
	{
		// An out-of-range bank, offset or end index, or any cell without a value, abandons the
		// read without calling ParseResponse. A length of zero passes every check and parses an
		// empty list.
		if (banks == null || bankIndex >= banks.Count)
		{
			return;
		}
		SI bank = banks[bankIndex];
		if (bank == null || offset >= bank.Count)
		{
			return;
		}
		// Computed as int so that offset plus length cannot wrap; offset 250 with length 10 gives
		// 259, which is rejected unless the bank has at least 260 cells.
		int lastIndex = offset + length - 1;
		if (lastIndex >= bank.Count)
		{
			return;
		}
		List<byte> list = new List<byte>();
		for (int i = offset; i <= lastIndex; i++)
		{
			MemoryCell cell = bank[i];
			if (cell == null || !cell.Value.HasValue)
			{
				return;
			}
			// LSB order inserts each byte at the front, so cells 3 and 4 holding 0x01 and 0x02
			// give [0x02, 0x01]; any other order keeps memory order.
			if (byteOrder == ByteOrder.LSB)
			{
				list.Insert(0, cell.Value.Value);
			}
			else
			{
				list.Add(cell.Value.Value);
			}
		}
		ParseResponse(list);
	}

	public bool NeedsInitialQuery()
	{
		// Reading CurrentInstantUpdateType may promote a queued job first. Only a Level1 property
		// with no instant update and a non-zero getter sequence type needs the initial query.
		if (CurrentInstantUpdateType == InstantUpdateType.None && Priority == PropertyPriority.Level1)
		{
			return GetterDaliCommandSequenceType != 0;
		}
		return false;
	}

	public static T Clamp<T>(T value, T minimum, T maximum, List<T> allowedValues) where T : IComparable
	{
		// Allowed values are checked before the range: with minimum 0, maximum 254 and allowed
		// [255], the value 255 is returned as is while 300 becomes 254. Strings are never clamped.
		if (allowedValues != null)
		{
			foreach (T allowedValue in allowedValues)
			{
				if (value.Equals(allowedValue))
				{
					return value;
				}
			}
		}
		if (value is string)
		{
			return value;
		}
		if (value.CompareTo(minimum) < 0)
		{
			return minimum;
		}
		if (value.CompareTo(maximum) > 0)
		{
			return maximum;
		}
		return value;
	}

	public void RaiseEvent(DaliDevicePropertyEventArgs.PropertyEventType eventType)
	{
		RaiseEvent(new DaliDevicePropertyEventArgs(eventType, Guid.Empty, byte.MaxValue, GetDeviceId(), GetProtocolType(), GetShortAddress(), InstanceIndex, Id, BaseId, currentValue, Flag));
	}

	protected void UpdateValue(object value, PropertyState newState, bool forceEvent = false, Guid deviceId = default(Guid))
	{
		// All three comparisons are taken before the lock is entered; sameVerifiedValue decides
		// both whether the verified copy is replaced and whether a Verified event fires.
		bool sameValue = AreEqual(currentValue, value);
		bool sameState = state == newState;
		bool sameVerifiedValue = AreEqual(value, verifiedValue);
		if (!sameValue || !sameState)
		{
			CacheLock.EnterWriteLock();
			try
			{
				if (!sameState)
				{
					state = newState;
					IsTimedOut = false;
				}
				if (!sameValue)
				{
					currentValue = value;
				}
				if (newState == PropertyState.Verified && !sameVerifiedValue)
				{
					// Kept as a deep copy, so later changes to the current value object do not
					// reach the verified one.
					verifiedValue = DeepCopy(value);
				}
			}
			finally
			{
				CacheLock.ExitWriteLock();
			}
		}
		else if (!forceEvent)
		{
			return;
		}
		// An empty deviceId argument is replaced by the owning device's id, or by Guid.Empty when
		// there is no device.
		if (deviceId == Guid.Empty)
		{
			deviceId = GetDeviceId();
		}
		// Pending and Failed raise no event. A Verified event fires only when the value differs
		// from the previous verified value, unless the event is forced.
		switch (newState)
		{
		case PropertyState.Initial:
			if (!sameValue | forceEvent)
			{
				RaiseEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.Fetched, Guid.Empty, byte.MaxValue, deviceId, GetProtocolType(), GetShortAddress(), InstanceIndex, Id, BaseId, value, Flag));
			}
			break;
		case PropertyState.Changed:
			if (!sameValue | forceEvent)
			{
				RaiseEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.Changed, Guid.Empty, byte.MaxValue, deviceId, GetProtocolType(), GetShortAddress(), InstanceIndex, Id, BaseId, value, Flag));
			}
			break;
		case PropertyState.Verified:
			if (!sameVerifiedValue | forceEvent)
			{
				RaiseEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.Verified, Guid.Empty, byte.MaxValue, deviceId, GetProtocolType(), GetShortAddress(), InstanceIndex, Id, BaseId, value, Flag));
			}
			break;
		case PropertyState.TimedOut:
			if (!sameValue | forceEvent)
			{
				RaiseEvent(new DaliDevicePropertyEventArgs(DaliDevicePropertyEventArgs.PropertyEventType.Timeout, Guid.Empty, byte.MaxValue, deviceId, GetProtocolType(), GetShortAddress(), InstanceIndex, Id, BaseId, value, Flag));
			}
			break;
		}
	}

	protected DaliProtocolType GetProtocolType()
	{
		if (Parent?.Parent != null)
		{
			return Parent.Parent.get_ProtocolType();
		}
		return default(DaliProtocolType);
	}

	protected byte GetShortAddress()
	{
		byte? shortAddress = Parent?.Parent?.get_ShortAddress();
		if (shortAddress.HasValue)
		{
			return shortAddress.Value;
		}
		return byte.MaxValue;
	}

	internal void AddInstantUpdateJob(InstantUpdateType type, object value)
	{
		if (type == InstantUpdateType.None)
		{
			return;
		}
		NI job = new NI(type, value);
		// Walks backwards so that removals do not shift entries not yet visited, and null entries
		// are dropped as well. Supersedes relies on the enum order None, Read, Write, Rewrite:
		// queuing a Write drops queued Reads and Writes but keeps a queued Rewrite ahead of it.
		for (int num = pendingJobs.Count - 1; num >= 0; num--)
		{
			NI existingJob = pendingJobs[num];
			if (existingJob == null)
			{
				RemoveJobAt(num);
			}
			else if (Supersedes(job.pk, existingJob.pk))
			{
				RemoveJobAt(num);
			}
		}
		AddJob(job);
	}

	internal void ApplyPendingValue()
	{
		InstantUpdateType type = CurrentInstantUpdateType;
		if (type == InstantUpdateType.Write || type == InstantUpdateType.Rewrite)
		{
			// Writes the field directly, with no lock, no state change and no event; only Write
			// and Rewrite jobs carry a pending value.
			currentValue = pendingValue;
			pendingValue = null;
		}
	}

	internal void StartNextInstantUpdateJob()
	{
		if (pendingJobs.Count > 0)
		{
			// Jobs run in queue order; an empty queue leaves no current job.
			CurrentInstantUpdateJob = pendingJobs[0];
			RemoveJobAt(0);
		}
		else
		{
			CurrentInstantUpdateJob = null;
		}
		if (CurrentInstantUpdateJob != null)
		{
			PrepareCurrentJob();
		}
	}

	internal void EscalateCurrentInstantUpdateJob()
	{
		if (CurrentInstantUpdateJob != null)
		{
			// Re-preparing copies the job value into pendingValue again and puts the property back
			// into Pending.
			CurrentInstantUpdateJob.pk = InstantUpdateType.Rewrite;
			PrepareCurrentJob();
		}
	}

	internal bool NeedsSetterCommand()
	{
		if (SetterDaliCommandSequenceType != 0)
		{
			return State == PropertyState.Changed;
		}
		return false;
	}

	internal bool NeedsGetterCommand()
	{
		// An expired cache requests a getter even when the getter sequence type is zero.
		if (GetterDaliCommandSequenceType != 0 && (State == PropertyState.Pending || State == PropertyState.Initial))
		{
			return true;
		}
		return IsExpired();
	}

	private void RemoveJobAt(int index)
	{
		pendingJobs.RemoveAt(index);
		// Parent is notified through D after every removal, and AddJob does the same after every
		// addition.
		Parent?.D(this);
	}

	private void AddJob(NI job)
	{
		pendingJobs.Add(job);
		Parent?.D(this);
	}

	private InstantUpdateType GetInstantUpdateType()
	{
		if (CurrentInstantUpdateJob == null && pendingJobs.Count > 0)
		{
			CurrentInstantUpdateJob = pendingJobs[0];
			RemoveJobAt(0);
			PrepareCurrentJob();
		}
		if (CurrentInstantUpdateJob != null)
		{
			return CurrentInstantUpdateJob.pk;
		}
		return InstantUpdateType.None;
	}

	private static bool Supersedes(InstantUpdateType newType, InstantUpdateType existingType)
	{
		// Ties count: an existing job of equal or lower type is replaced.
		return existingType <= newType;
	}

	private void PrepareCurrentJob()
	{
		if (CurrentInstantUpdateJob == null)
		{
			pendingValue = null;
			IsTimedOut = false;
			return;
		}
		switch (CurrentInstantUpdateJob.pk)
		{
		case InstantUpdateType.Read:
		case InstantUpdateType.None:
			pendingValue = null;
			break;
		case InstantUpdateType.Write:
		case InstantUpdateType.Rewrite:
			pendingValue = ((CurrentInstantUpdateJob.K != null) ? DeepCopy(CurrentInstantUpdateJob.K) : null);
			// Sets the state field directly rather than through the State setter, so no verified
			// snapshot or expiry refresh happens.
			state = PropertyState.Pending;
			IsTimedOut = false;
			break;
		}
	}
}
