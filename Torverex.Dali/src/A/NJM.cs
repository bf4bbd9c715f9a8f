/*
 * Represents one DALI device on a bus as an abstract base class: subclasses supply frame handling,
 * job execution and property setup, while this class holds the addressing state, the device's
 * property objects and the DALI addressing sequence. The constructor creates the Properties
 * container first and then one property object per address, data transfer register and identity
 * value, and the typed accessors read and write through those objects rather than plain fields.
 * The protected randomise, compare, withdraw, program and query helpers follow the DALI addressing
 * flow and only act while the time-limited InitialisationState allows it. Changes to device state
 * and commissioning are reported to an optional StateListener, and values from another device
 * record can be merged in through UpdateAddressPropertiesFromDeviceInfo and CopyProperty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A
{
  internal abstract class NJM : CUM, IDisposable
  {
    /// <summary>
    /// Addressing mode of the device: Enabled opens a 15-minute window for the addressing commands,
    /// and Withdrawn is reachable only from Enabled.
    /// </summary>
    public enum InitialiseState
    {
      Disabled,
      Enabled,
      Withdrawn
    }

    public enum Stage : byte
    {
      Initial,
      First,
      Second,
      Third
    }


    /// <summary>
    /// Shared by every instance, so all devices draw their random addresses from one sequence.
    /// </summary>
    public static readonly Random RandomGenerator = new Random();

    public static int InstanceCounter = 1;

    /// <summary>
    /// Starts at uint.MaxValue, which is above any 24-bit random address, so it can never match a
    /// real value. OnPropertyEvent overwrites it when a random address is read from the bus.
    /// </summary>
    public uint LastReadRandomAddress;

    /// <summary>
    /// Absolute time in microseconds on HighResolutionCounter; SetBusyTimeout sets it and the
    /// constructor clears it to 0.
    /// </summary>
    public long BusyUntilMicros;

    public int Index;

    private readonly bool isSimulatorDevice;


    /// <summary>
    /// Exposed as is through UpdateJobQueue; callers add and remove items on this same instance.
    /// </summary>
    private readonly Queue<XJM> updateJobQueue = new Queue<XJM>();


    private readonly YC properties;

    private readonly DaliProtocolType protocolType;

    private DaliBallastDimmingCurveType currentDimmingCurve;


    private bool isScanConfirmed;

    private bool isCommissioned;

    /// <summary>
    /// Microsecond deadline for the Enabled or Withdrawn state. It is 0 until the state is first
    /// set to Enabled, so any read of InitialisationState before then yields Disabled.
    /// </summary>
    private long initialisationEndTime;

    private InitialiseState initialisationState;

    private OJM memoryBankInfo;

    private VUM stateListener;

    private DaliDeviceState deviceState;

    private bool queryRetryAfterNoResponse;

    private bool isDisposed;

    private bool isProtocolOnline;

    private bool areMemoryBanksInitialized;

    private bool initPropsByReadingFromDevice;

    private Guid deviceId;

    private readonly DaliDeviceAddress daliDeviceAddress;

    private DaliDeviceType deviceType;

    private GS propObjShortAddress;

    private FUM propObjRandomAddress;

    private FUM propObjSearchAddress;

    private GS propObjDtr0;

    private GS propObjDtr1;

    private GS propObjDtr2;

    private GS propObjVersionNo;

    private FUM propObjArgbVisualization;

    private GS propObjValuesInitialized;

    private GS propObjStatus;

    private ZUM propObjGtin;

    private US propObjFirmwareMajor;

    private US propObjFirmwareMinor;

    private ZUM propObjId;

    private MUM parent;

    /// <summary>
    /// Gets the frame plus the bus it came from; respondedTwice is passed by reference so the
    /// handler can change it, as MarkAsReflected does.
    /// </summary>
    public abstract bool HandleFrame(MS frame, MUM bus, ref bool respondedTwice);

    public abstract void ExecuteJobs(MUM bus);

    public abstract void OnQueryRetryAfterNoResponseChanged(bool value);

    internal abstract void InitializeProperties();

    internal abstract void ResetProperties();

    internal abstract void Update(long timestamp, bool force);

    public void Dispose()
    {
      this.Dispose(true);
    }

    /// <summary>
    /// The isDisposed flag makes repeat calls do nothing. Properties is disposed only when
    /// disposing is true, but Parent is cleared on both paths.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!this.isDisposed)
      {
        this.isDisposed = true;
        if (disposing)
        {
          this.Properties.Dispose();
        }

        this.Parent = null;
      }
    }

    public bool AreMemoryBanksInitialized
    {
      [CompilerGenerated]
      get
      {
        return this.areMemoryBanksInitialized;
      }
      [CompilerGenerated]
      internal set
      {
        // Only a real change calls the OnAreMemoryBanksInitializedChanged hook, so setting the
        // same value twice raises it once.
        if (this.areMemoryBanksInitialized == value)
        {
          return;
        }

        this.areMemoryBanksInitialized = value;
        this.OnAreMemoryBanksInitializedChanged(this.areMemoryBanksInitialized);
      }
    }

    public bool InitPropsByReadingFromDevice
    {
      [CompilerGenerated]
      get
      {
        return this.initPropsByReadingFromDevice;
      }
      [CompilerGenerated]
      set
      {
        this.initPropsByReadingFromDevice = value;
      }
    }

    public Guid DeviceId
    {
      [CompilerGenerated]
      get
      {
        return this.deviceId;
      }
      [CompilerGenerated]
      set
      {
        this.deviceId = value;
      }
    }


    public virtual void OnAreMemoryBanksInitializedChanged(bool value)
    {
    }

    public DaliDeviceAddress DaliDeviceAddress
    {
      [CompilerGenerated]
      get
      {
        return this.daliDeviceAddress;
      }
    }



    public VUM StateListener
    {
      [CompilerGenerated]
      get
      {
        return this.stateListener;
      }
      [CompilerGenerated]
      set
      {
        // Reference comparison: passing in the same listener again does not push it to Properties
        // a second time.
        if ((object)this.stateListener == (object)value)
        {
          return;
        }

        this.stateListener = value;
        this.Properties.set_M(this.stateListener);
      }
    }

    public bool DeviceIdsSetNotInitialised
    {
      [CompilerGenerated]
      get
      {
        // True exactly when deviceState is Online; the protocol and commissioning flags play no
        // part.
        return this.deviceState == DaliDeviceState.Online;
      }
    }

    public DaliDeviceState DeviceState
    {
      [CompilerGenerated]
      get
      {
        return this.deviceState;
      }
      [CompilerGenerated]
      internal set
      {
        // An unchanged state returns early, so neither IsProtocolOnline nor the listener is
        // touched.
        if (this.deviceState == value)
        {
          return;
        }

        this.deviceState = value;
        // IsProtocolOnline is true only for the DaliStandard protocol while Online; any other
        // protocol type always ends up false here.
        this.IsProtocolOnline = this.ProtocolType == DaliProtocolType.DaliStandard && this.deviceState == DaliDeviceState.Online;
        this.stateListener?.M(this.ProtocolType, this.DeviceIdsSetNotInitialised, this.deviceState, this.isCommissioned, this.DeviceState, this.DeviceId, this.DeviceType);
      }
    }

    public bool QueryRetryAfterNoResponse
    {
      [CompilerGenerated]
      get
      {
        return this.queryRetryAfterNoResponse;
      }
      [CompilerGenerated]
      set
      {
        // The OnQueryRetryAfterNoResponseChanged hook runs only when the value actually changes.
        if (this.queryRetryAfterNoResponse != value)
        {
          this.queryRetryAfterNoResponse = value;
          this.OnQueryRetryAfterNoResponseChanged(this.queryRetryAfterNoResponse);
        }
      }
    }

    public DaliDeviceType DeviceType
    {
      [CompilerGenerated]
      get
      {
        return this.deviceType;
      }
      [CompilerGenerated]
      set
      {
        this.deviceType = value;
      }
    }

    public GS PropObjShortAddress
    {
      [CompilerGenerated]
      get
      {
        return this.propObjShortAddress;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjShortAddress = value;
      }
    }

    public FUM PropObjRandomAddress
    {
      [CompilerGenerated]
      get
      {
        return this.propObjRandomAddress;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjRandomAddress = value;
      }
    }

    public FUM PropObjSearchAddress
    {
      [CompilerGenerated]
      get
      {
        return this.propObjSearchAddress;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjSearchAddress = value;
      }
    }

    public GS PropObjDtr0
    {
      [CompilerGenerated]
      get
      {
        return this.propObjDtr0;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjDtr0 = value;
      }
    }

    public GS PropObjDtr1
    {
      [CompilerGenerated]
      get
      {
        return this.propObjDtr1;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjDtr1 = value;
      }
    }

    public GS PropObjDtr2
    {
      [CompilerGenerated]
      get
      {
        return this.propObjDtr2;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjDtr2 = value;
      }
    }

    public ZUM PropObjGtin
    {
      [CompilerGenerated]
      get
      {
        return this.propObjGtin;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjGtin = value;
      }
    }

    public US PropObjFirmwareMajor
    {
      [CompilerGenerated]
      get
      {
        return this.propObjFirmwareMajor;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjFirmwareMajor = value;
      }
    }

    public US PropObjFirmwareMinor
    {
      [CompilerGenerated]
      get
      {
        return this.propObjFirmwareMinor;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjFirmwareMinor = value;
      }
    }

    public ZUM PropObjId
    {
      [CompilerGenerated]
      get
      {
        return this.propObjId;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjId = value;
      }
    }

    public GS PropObjVersionNo
    {
      [CompilerGenerated]
      get
      {
        return this.propObjVersionNo;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjVersionNo = value;
      }
    }

    public FUM PropObjArgbVisualization
    {
      [CompilerGenerated]
      get
      {
        return this.propObjArgbVisualization;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjArgbVisualization = value;
      }
    }

    public GS PropObjValuesInitialized
    {
      [CompilerGenerated]
      get
      {
        return this.propObjValuesInitialized;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjValuesInitialized = value;
      }
    }

    public GS PropObjStatus
    {
      [CompilerGenerated]
      get
      {
        return this.propObjStatus;
      }
      [CompilerGenerated]
      protected set
      {
        this.propObjStatus = value;
      }
    }

    public bool IsSimulatorDevice
    {
      get
      {
        return this.isSimulatorDevice;
      }
    }

    public Queue<XJM> UpdateJobQueue
    {
      get
      {
        return this.updateJobQueue;
      }
    }

    public bool AreMemoryBanksRead
    {
      get
      {
        // With no MemoryBankInfo there is nothing to read, so this counts as already read.
        if (this.MemoryBankInfo == null)
        {
          return true;
        }

        return this.MemoryBankInfo.AreMemoryBanksInitializedRead;
      }
    }

    public OJM MemoryBankInfo
    {
      get
      {
        return this.memoryBankInfo;
      }
      internal set
      {
        this.memoryBankInfo = value;
        // The setter links the new info back to this device. Passing null throws a
        // NullReferenceException on this line.
        this.memoryBankInfo.RelatedDevice = this;
      }
    }

    public InitialiseState InitialisationState
    {
      get
      {
        // Expiry is checked lazily on each read: once the counter reaches initialisationEndTime,
        // the state falls back to Disabled and stays there until Enabled is set again.
        if (HighResolutionCounter.Microseconds >= this.initialisationEndTime)
        {
          this.initialisationState = InitialiseState.Disabled;
        }

        return this.initialisationState;
      }
      internal set
      {
        if (value == InitialiseState.Disabled)
        {
          this.initialisationState = value;
          return;
        }

        if (value == InitialiseState.Enabled)
        {
          this.initialisationState = value;
          // Each Enabled assignment restarts the full 15-minute window from the current time, even
          // if the state was already Enabled.
          this.initialisationEndTime = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 15L);
          return;
        }

        // Withdrawn is accepted only from Enabled and keeps the existing end time, so a withdrawn
        // device also returns to Disabled when the same window ends. In any other state the
        // request is ignored.
        if (value == InitialiseState.Withdrawn && this.initialisationState == InitialiseState.Enabled)
        {
          this.initialisationState = value;
        }
      }
    }

    public YC Properties
    {
      get
      {
        return this.properties;
      }
    }

    public DaliProtocolType ProtocolType
    {
      get
      {
        return this.protocolType;
      }
    }

    public byte ShortAddress
    {
      get
      {
        // With no short address object, 255 is returned, which IsUnitializedUnaddressedDevice
        // would treat as unaddressed.
        if (this.PropObjShortAddress == null)
        {
          return byte.MaxValue;
        }

        return this.PropObjShortAddress.get_H();
      }
      set
      {
        // Without a short address object the write is dropped silently.
        if (this.PropObjShortAddress == null)
        {
          return;
        }

        this.PropObjShortAddress.set_H(value);
      }
    }

    public DaliBallastDimmingCurveType CurrentDimmingCurve
    {
      get
      {
        return this.currentDimmingCurve;
      }
      set
      {
        this.currentDimmingCurve = value;
      }
    }

    public bool IsCommissioned
    {
      get
      {
        return this.isCommissioned;
      }
      set
      {
        // Only a change is reported to the listener; SetCommissionedSilently changes the field
        // without reporting.
        if (this.isCommissioned == value)
        {
          return;
        }

        this.isCommissioned = value;
        this.stateListener?.K(this.ProtocolType, this.DeviceIdsSetNotInitialised, this.DeviceId, this.DeviceType, this.isCommissioned);
      }
    }

    protected byte PropShortAddress
    {
      [CompilerGenerated]
      get
      {
        // Unlike ShortAddress, these protected accessors do not check for a null property object.
        return (byte)this.PropObjShortAddress.get_H();
      }
      [CompilerGenerated]
      set
      {
        this.PropObjShortAddress.H(value, BC.NC.J, false);
      }
    }

    protected uint PropRandomAddress
    {
      [CompilerGenerated]
      get
      {
        return (uint)this.PropObjRandomAddress.get_H();
      }
      [CompilerGenerated]
      set
      {
        this.PropObjRandomAddress.H(value, BC.NC.J, false);
      }
    }

    protected byte PropRandomAddressHighByte
    {
      [CompilerGenerated]
      get
      {
        // Random addresses are 24 bits; this takes bits 16 to 23. For example, 0x123456 gives
        // 0x12.
        return (byte)(((uint)this.PropObjRandomAddress.get_H() >> 16) & 255U);
      }
      [CompilerGenerated]
      set
      {
        // The mask 65535 keeps the mid and low bytes, and the new byte is shifted into bits 16 to
        // 23. For example, 0x123456 with a value of 0xAB becomes 0xAB3456.
        this.PropObjRandomAddress.H((this.PropObjRandomAddress.get_H() & 65535U) | (uint)((int)value << 16), BC.NC.J, false);
      }
    }

    protected byte PropRandomAddressMidByte
    {
      [CompilerGenerated]
      get
      {
        return (byte)(((uint)this.PropObjRandomAddress.get_H() >> 8) & 255U);
      }
      [CompilerGenerated]
      set
      {
        // The mask 16711935 keeps the high and low bytes and clears bits 8 to 15 before the new
        // byte goes in. For example, 0x123456 with a value of 0xAB becomes 0x12AB56.
        this.PropObjRandomAddress.H((this.PropObjRandomAddress.get_H() & 16711935U) | (uint)((int)value << 8), BC.NC.J, false);
      }
    }

    protected byte PropRandomAddressLowByte
    {
      [CompilerGenerated]
      get
      {
        return (byte)((uint)this.PropObjRandomAddress.get_H() & 255U);
      }
      [CompilerGenerated]
      set
      {
        // The mask 16776960 keeps the high and mid bytes and replaces only bits 0 to 7. For
        // example, 0x123456 with a value of 0xAB becomes 0x1234AB.
        this.PropObjRandomAddress.H((this.PropObjRandomAddress.get_H() & 16776960U) | (uint)value, BC.NC.J, false);
      }
    }

    protected uint PropSearchAddress
    {
      [CompilerGenerated]
      get
      {
        return (uint)this.PropObjSearchAddress.get_H();
      }
      [CompilerGenerated]
      set
      {
        this.PropObjSearchAddress.H(value, BC.NC.J, false);
      }
    }

    protected byte PropSearchAddressHighByte
    {
      [CompilerGenerated]
      get
      {
        return (byte)(((uint)this.PropObjSearchAddress.get_H() >> 16) & 255U);
      }
      [CompilerGenerated]
      set
      {
        // Same byte splicing as the random address setters, applied to the search address: the
        // mask keeps the mid and low bytes.
        this.PropObjSearchAddress.H((this.PropObjSearchAddress.get_H() & 65535U) | (uint)((int)value << 16), BC.NC.J, false);
      }
    }

    protected byte PropSearchAddressMidByte
    {
      [CompilerGenerated]
      get
      {
        return (byte)(((uint)this.PropObjSearchAddress.get_H() >> 8) & 255U);
      }
      [CompilerGenerated]
      set
      {
        // The mask keeps the high and low bytes and replaces bits 8 to 15.
        this.PropObjSearchAddress.H((this.PropObjSearchAddress.get_H() & 16711935U) | (uint)((int)value << 8), BC.NC.J, false);
      }
    }

    protected byte PropSearchAddressLowByte
    {
      [CompilerGenerated]
      get
      {
        return (byte)((uint)this.PropObjSearchAddress.get_H() & 255U);
      }
      [CompilerGenerated]
      set
      {
        // The mask keeps the high and mid bytes and replaces the low byte.
        this.PropObjSearchAddress.H((this.PropObjSearchAddress.get_H() & 16776960U) | (uint)value, BC.NC.J, false);
      }
    }


    internal byte PropDtr0
    {
      [CompilerGenerated]
      get
      {
        return this.PropObjDtr0.get_H();
      }
      [CompilerGenerated]
      set
      {
        this.PropObjDtr0.H(value, BC.NC.J, false);
      }
    }

    internal byte PropDtr1
    {
      [CompilerGenerated]
      get
      {
        return this.PropObjDtr1.get_H();
      }
      [CompilerGenerated]
      set
      {
        this.PropObjDtr1.H(value, BC.NC.J, false);
      }
    }

    internal byte PropDtr2
    {
      [CompilerGenerated]
      get
      {
        return this.PropObjDtr2.get_H();
      }
      [CompilerGenerated]
      set
      {
        this.PropObjDtr2.H(value, BC.NC.J, false);
      }
    }

    internal bool IsScanConfirmed
    {
      get
      {
        return this.isScanConfirmed;
      }
      set
      {
        this.isScanConfirmed = value;
      }
    }

    internal MUM Parent
    {
      get
      {
        return this.parent;
      }
      set
      {
        this.parent = value;
      }
    }

    public bool IsProtocolOnline
    {
      get
      {
        return this.isProtocolOnline;
      }
      set
      {
        if (this.isProtocolOnline == value)
        {
          return;
        }

        this.isProtocolOnline = value;
      }
    }

    protected NJM(DaliProtocolType protocolType, byte initialShortAddress, uint initialRandomAddress, Guid initialDeviceId, DaliDeviceState initialDeviceState, bool isCommissioned, bool isSimulatorDevice, DaliDeviceType initialDeviceType)
    {
      // protocolType is assigned first, so IsProtocolOnline is computed against the given protocol.
      // stateListener is still null, so no notification is sent.
      this.protocolType = protocolType;
      // Passing through the DeviceState setter also sets IsProtocolOnline. The assignment is
      // skipped if the initial state equals the enum's default value, and IsProtocolOnline then
      // stays false.
      this.DeviceState = initialDeviceState;
      this.isCommissioned = isCommissioned;
      this.DeviceId = Guid.Empty;
      this.daliDeviceAddress = new DaliDeviceAddress(initialDeviceId, protocolType, initialShortAddress);
      this.AreMemoryBanksInitialized = false;
      this.queryRetryAfterNoResponse = false;
      this.DeviceType = initialDeviceType;
      this.IsScanConfirmed = false;
      this.BusyUntilMicros = 0L;
      this.LastReadRandomAddress = uint.MaxValue;
      // MemoryBankInfo is created before properties, so it cannot reach Properties during its own
      // construction.
      this.MemoryBankInfo = new OJM(this);
      this.properties = new YC(this);
      this.protocolType = protocolType;
      this.isSimulatorDevice = isSimulatorDevice;
      this.initialisationState = InitialiseState.Disabled;
      
      // Every property object takes this.Properties, so this block must stay after the container
      // is created. Random and search addresses are bounded to 0..16777215, the 24-bit range.
      this.PropObjShortAddress = new GS(this.Properties, DaliDevicePropertyIds.PropIdShortAddress, BC.NC.E, TEM.HEM.E, TEM.HEM.E, initialShortAddress, byte.MinValue, byte.MaxValue, BC.LC.M, uint.MinValue, false, null);
      this.PropObjRandomAddress = new FUM(this.Properties, DaliDevicePropertyIds.PropIdRandomAddress, BC.NC.E, TEM.HEM.E, TEM.HEM.E, initialRandomAddress, 0U, 16777215U, BC.LC.M, 0U, false, null);
      this.PropObjSearchAddress = new FUM(this.Properties, DaliDevicePropertyIds.PropIdSearchAddress, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0U, 0U, 16777215U, BC.LC.E, 0U, false, null);
      this.PropObjDtr0 = new GS(this.Properties, DaliDevicePropertyIds.PropIdDtr0, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, byte.MaxValue, BC.LC.E, 0U, false, null);
      this.PropObjDtr1 = new GS(this.Properties, DaliDevicePropertyIds.PropIdDtr1, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, byte.MaxValue, BC.LC.E, 0U, false, null);
      this.PropObjDtr2 = new GS(this.Properties, DaliDevicePropertyIds.PropIdDtr2, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, byte.MaxValue, BC.LC.E, 0U, false, null);
      this.PropObjVersionNo = new GS(this.Properties, DaliDevicePropertyIds.PropIdVersionNo, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 1, 0, byte.MaxValue, BC.LC.M, 0U, true, null);
      this.PropObjArgbVisualization = new FUM(this.Properties, DaliDevicePropertyIds.PropIdArgbVisualization, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 4278190080U, 0U, uint.MaxValue, BC.LC.E, 0U, true, null);
      this.PropObjValuesInitialized = new GS(this.Properties, DaliDevicePropertyIds.PropIdValuesInitialized, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, 3, BC.LC.E, 0U, true, null);
      this.PropObjGtin = new ZUM(this.Properties, DaliDevicePropertyIds.PropIdGtin, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0uL, 0uL, 0uL, BC.LC.E, 0U, 0, 3, 6, false);
      this.PropObjFirmwareMajor = new US(this.Properties, DaliDevicePropertyIds.PropIdFirmwareMajor, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, byte.MaxValue, BC.LC.E, 0U, 0, 9, false);
      this.PropObjFirmwareMinor = new US(this.Properties, DaliDevicePropertyIds.PropIdFirmwareMinor, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0, 0, byte.MaxValue, BC.LC.E, 0U, 0, 10, false);
      this.PropObjId = new ZUM(this.Properties, DaliDevicePropertyIds.PropIdId, BC.NC.E, TEM.HEM.E, TEM.HEM.E, 0uL, 0uL, ulong.MaxValue, BC.LC.E, 0U, 0, 11, 4, false);
      // An initial random address of zero is left as constructed. Any other value gets BC.NC.J,
      // the same value GetInitialPropertyState returns when properties are not read from the
      // device.
      if (initialRandomAddress != 0U)
      {
        this.PropObjRandomAddress.set_H(BC.NC.J);
      }
    }

    public virtual void OnPropertyEvent(DaliDevicePropertyEventArgs args)
    {
      // All three conditions must hold; any other event only reaches overriding subclasses.
      if (args.EventType == DaliDevicePropertyEventArgs.PropertyEventType.DeviceIdReadFromBus && args.PropertyId == DaliDevicePropertyIds.PropIdRandomAddress && args.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.DeviceId)
      {
        // This is an unboxing cast, so args.Value must hold a boxed uint, or an
        // InvalidCastException is thrown.
        uint readRandomAddress = (uint)args.Value;
        this.LastReadRandomAddress = readRandomAddress;
      }
    }

    public void ApplyProperty(BC prop)
    {
      try
      {
        // A property id not present in the container is ignored because KeyNotFoundException is
        // caught. Exceptions thrown by V itself still propagate.
        this.Properties.Properties[prop.Id].V(prop);
      }
      catch (KeyNotFoundException)
      {
      }
    }

    public virtual bool VrifyGroupAndGetResponse(byte shortAddress)
    {
      return false;
    }

    public virtual void AddorRemoveDeviceToGroup(byte groupAddress, bool add)
    {
    }

    public bool IsShortAddress(byte shortAddress)
    {
      // Only addresses 0..99 can match, so the unaddressed value 255 never counts as this device's
      // short address.
      return shortAddress <= 99 && shortAddress == this.PropObjShortAddress.get_H();
    }

    public bool IsBroadcastAddress(byte shortAddress)
    {
      return shortAddress == byte.MaxValue && shortAddress == this.PropObjShortAddress.get_H();
    }

    /// <summary>
    /// Any stored short address above 99, such as 255, counts as unaddressed.
    /// </summary>
    public bool IsUnitializedUnaddressedDevice()
    {
      return this.PropObjShortAddress.get_H() > 99;
    }

    public void UpdateAddressPropertiesFromDeviceInfo(CKM deviceInfo)
    {
      if (deviceInfo == null)
      {
        return;
      }

      // DeviceId is taken even when the property check below returns early.
      this.DeviceId = deviceInfo.DeviceId;
      YC otherDevProps = deviceInfo.Properties;
      if (deviceInfo.Properties == null || this.Properties == null)
      {
        return;
      }

      // The flag is set before copying, so OnAreMemoryBanksInitializedChanged runs before any
      // property is copied.
      this.AreMemoryBanksInitialized = true;
      // Walks this device's own properties; ids that exist only in deviceInfo are not added, and
      // ids missing there are left unchanged.
      foreach (BC prop in this.Properties.M())
      {
        BC otherDevProp;
        if (otherDevProps.Properties.TryGetValue(prop.Id, out otherDevProp))
        {
          // forceOverwrite is true, so a source state of BC.NC.J does not block the copy; only
          // BC.NC.P does.
          this.CopyProperty(prop, otherDevProp, true);
        }
      }

      this.OnDeviceInfoApplied(deviceInfo);
    }

    public bool CopyProperty(BC dest, BC src, bool forceOverwrite)
    {
      if (dest == null || src == null)
      {
        return false;
      }

      if (dest.Id != src.Id)
      {
        return false;
      }

      // The && binds tighter than ||: with forceOverwrite the copy is refused only for BC.NC.P,
      // and without it for either BC.NC.J or BC.NC.P.
      if (!forceOverwrite && src.get_H() == BC.NC.J || src.get_H() == BC.NC.P)
      {
        return false;
      }

      // The source property is changed as well as the destination, so copying has a side effect on
      // src.
      src.set_H(BC.NC.J);
      dest.L(src.get_T());
      if (forceOverwrite)
      {
        // With forceOverwrite the destination gets BC.NC.M. The group membership branch below then
        // replaces that with BC.NC.J.
        dest.set_H(BC.NC.M);
      }

      // Group membership gets a further call with BC.TC.K and the source value after the plain
      // copy.
      if (dest.Id == DaliDevicePropertyIds.PropIdMemberOfGroups)
      {
        dest.set_H(BC.NC.J);
        dest.H(BC.TC.K, src.get_T());
      }

      return true;
    }

    public static bool MarkAsReflected(DaliCommandFrame responseFrame, ref bool respondedTwice)
    {
      // A null frame returns false and leaves respondedTwice as it was; otherwise respondedTwice
      // is cleared.
      if (responseFrame != null)
      {
        responseFrame.ReflectionState = BusReflectionState.Reflected;
        respondedTwice = false;
        return true;
      }

      return false;
    }

    public virtual void OnPropertyRead(BC prop)
    {
    }

    public virtual void OnPropertyWritten(BC prop)
    {
    }

    public bool IsReachableByAddress(DaliProtocolType protocolType, byte shortAddress)
    {
      // Compares against ShortAddress, which gives 255 when no short address object exists.
      return this.ProtocolType == protocolType && shortAddress == this.ShortAddress;
    }

    public bool IsReachableByAddress(DaliProtocolType protocolType, DaliAddressType addressType, byte protocolAddress)
    {
      if (this.ProtocolType != protocolType)
      {
        return false;
      }

      // Single addressing matches the short address, Group is left to VrifyGroupAndGetResponse
      // (false unless overridden), and Broadcast matches any device of the same protocol. Every
      // other address type is false.
      switch (addressType)
      {
        case DaliAddressType.Single:
          if ((int)protocolAddress == (int)this.ShortAddress)
          {
            return true;
          }

          break;
        case DaliAddressType.Group:
          return this.VrifyGroupAndGetResponse(protocolAddress);
        case DaliAddressType.Broadcast:
          return true;
      }

      return false;
    }

    protected void SetInitialisationState(InitialiseState state)
    {
      this.InitialisationState = state;
    }

    protected void GenerateRandomAddress()
    {
      if (this.InitialisationState == InitialiseState.Enabled)
      {
        // The upper bound of Random.Next is exclusive, so values run from 0 to 16777214. Nothing
        // happens outside the Enabled state.
        this.PropRandomAddress = Convert.ToUInt32(RandomGenerator.Next(0, 16777215));
      }
    }

    protected bool CompareRandomAddress(uint searchAddress)
    {
      // Answers when the random address is less than or equal to the search address. For example,
      // random 0x000100 against search 0x0001FF is true.
      return this.InitialisationState == InitialiseState.Enabled && this.PropObjRandomAddress.get_H() <= searchAddress;
    }

    protected void Withdraw(uint searchAddress)
    {
      // Requires an exact match and Enabled; a device already withdrawn stays withdrawn.
      if (this.InitialisationState == InitialiseState.Enabled && this.PropObjRandomAddress.get_H() == searchAddress)
      {
        this.InitialisationState = InitialiseState.Withdrawn;
      }
    }

    protected void ProgramShortAddress(uint searchAddress, byte shortAddress)
    {
      // Programming is allowed in both Enabled and Withdrawn, so a device can get its short
      // address after withdrawing.
      if (this.InitialisationState == InitialiseState.Enabled || this.InitialisationState == InitialiseState.Withdrawn)
      {
        if (searchAddress == this.PropObjRandomAddress.get_H())
        {
          this.PropObjShortAddress.set_H(shortAddress);
        }
      }
    }

    protected byte VerifyShortAddress(byte shortAddress)
    {
      if (this.InitialisationState == InitialiseState.Disabled)
      {
        return 0;
      }

      // Returns 255 only when the addressing window is open and the short address matches;
      // otherwise it returns 0.
      if (shortAddress != this.PropObjShortAddress.get_H())
      {
        return 0;
      }

      return byte.MaxValue;
    }

    protected byte QueryShortAddress(uint searchAddress)
    {
      if (this.InitialisationState == InitialiseState.Disabled)
      {
        return 0;
      }

      if (this.PropObjRandomAddress.get_H() != searchAddress)
      {
        return 0;
      }

      // Reached only when the window is open and the random address equals searchAddress.
      byte shortAddress = this.PropObjShortAddress.get_H();
      if (shortAddress == byte.MaxValue)
      {
        // An unaddressed device reports 255 unchanged instead of an encoded address.
        return byte.MaxValue;
      }

      // Encodes the address in DALI address byte form, shifted left with the low bit set. For
      // example, short address 5 gives (5 << 1) | 1 = 11. The & 63 keeps only the low six bits.
      return (byte)(((shortAddress & 63) << 1) | 1);
    }

    protected void NotifyPropertyEvent(DaliDevicePropertyEventArgs.PropertyEventType eventType)
    {
    }

    protected virtual void OnDeviceInfoApplied(CKM deviceInfo)
    {
    }

    protected void SetBusyTimeout(long seconds)
    {
      // Sets an absolute deadline: the current microsecond counter plus the given seconds.
      this.BusyUntilMicros = TimeUtils.AddSecondsToMicros(HighResolutionCounter.Microseconds, seconds);
    }

    internal void SetDeviceStateSilently(DaliDeviceState state)
    {
      // Bypasses the DeviceState setter: IsProtocolOnline is not recomputed and no listener is
      // notified.
      this.deviceState = state;
    }

    internal void SetCommissionedSilently(bool commissioned)
    {
      this.isCommissioned = commissioned;
    }

    internal string GetParentDisplayName()
    {
      // Returns an empty string when Parent or Parent.tk is null.
      if (this.Parent?.tk != null)
      {
        return this.Parent.tk.DisplayName;
      }

      return "";
    }

    internal void RefreshProperties()
    {
      // Passes the current AreMemoryBanksInitialized flag to Properties.M.
      this.Properties.M(this.AreMemoryBanksInitialized);
    }

    internal BC.NC GetInitialPropertyState()
    {
      // Returns BC.NC.J when properties are not to be read from the device, and BC.NC.K when they
      // are.
      if (!this.InitPropsByReadingFromDevice)
      {
        return BC.NC.J;
      }

      return BC.NC.K;
    }

    internal virtual void InvalidateDataTransferRegisters()
    {
      // Virtual, so subclasses can include more registers; all three data transfer registers get
      // BC.NC.K.
      this.PropObjDtr0.set_H(BC.NC.K);
      this.PropObjDtr1.set_H(BC.NC.K);
      this.PropObjDtr2.set_H(BC.NC.K);
    }
  }
}
