/*
 * LiveDaliDevice stands for one device found on a DALI line and sends instant commands to it
 * through the line engine, always aimed at the short address and protocol type of
 * RealDeviceAddress. A DaliDeviceConfiguration built in the constructor holds its settings: the
 * Set* methods write values into that configuration, and the SendDali* methods push values to the
 * hardware. Online state, collision and system-device assignment feed two methods.
 * UpdateDeviceStatus builds the status text, and CheckLivePropertyEditability allows live editing
 * only when the device is online, the line is ready and no system device is assigned. Line
 * readiness comes from the line engine's LineEngineChanged event. An assigned system device of
 * matching type supplies the name until it is removed.
 */
using System;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Devices;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Dali.Model;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Properties;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;
using A;

namespace Torverex.Devices.Interfaces.Dali
{
  /// <summary>
  /// A live DALI device (ballast, DALI module or unknown device).
  /// </summary>
  public sealed class LiveDaliDevice : LiveDevice<DaliDeviceAddress>
  {
    private bool m_IsDeviceNotificationEnabled;

    private bool m_hasSystemDevice;
    private Configuration.SystemDevice m_systemDevice;
    private string m_deviceStatus;
    private bool m_IsLivePropertyEditable;
    private bool m_isOnline;
    private bool m_isLineReady;
    /// <summary>
    /// Guards only reads and writes of m_deviceStatus; no other field is accessed under this lock.
    /// </summary>
    private readonly object semLock = new object();
    /// <summary>
    /// Never assigned after initialization, so IsAvailable always returns true.
    /// </summary>
    private readonly bool isAvailable = true;
    /// <summary>
    /// Target of every command this class sends; it also becomes the base Identifier.
    /// </summary>
    public readonly DaliDeviceAddress RealDeviceAddress;

    private readonly IDaliLineEngine m_lineEngine;
    private readonly SystemDeviceType m_deviceType;
    private bool m_isCollision;
    #region Overrides of LiveDevice

    /// <summary>
    /// The device starts offline, not editable, with an undefined dimming curve and no DT6 support.
    /// m_deviceType must be set before the configuration is built, because CreateDefaultDeviceName
    /// reads Type for devices that are neither ballasts nor groups.
    /// </summary>
    public LiveDaliDevice( DevicesManager owner, DaliDeviceAddress realDeviceAddress,
      IDaliLineEngine lineEngine, SystemDeviceType deviceType, StringPropertyDescriptor nameProperty,
      bool isCollision )
      : base( owner, LiveDeviceType.DaliDevice )
    {
      RealDeviceAddress = realDeviceAddress;
      m_lineEngine = lineEngine;
      m_isOnline = false;
      m_IsLivePropertyEditable = false;
      DimmingCurve = DaliBallastDimmingCurveType.Undefined;
      m_IsDt6DimmingCurveSupport = false;
      IsCollision = isCollision;

      DoUpdateSystemDeviceNameOnLiveDeviceNameChanged = false;
      m_deviceType = deviceType;
      DeviceConfiguration = new DaliDeviceConfiguration( this, RealDeviceAddress.ProtocolType,
          CreateDefaultDeviceName(), nameProperty );

      //This also assigns to the identifier.
      Identifier = RealDeviceAddress;

      // The handler recomputes IsLineReady on every engine event, which in turn drives
      // editability.
      m_lineEngine.LineEngineChanged += Onm_lineEngineLineEngineChanged;
      AssignBusInterfaces( new LiveBusInterface( this, DaliLineInputBusInterface.Type ) );
    }

    /// <summary>
    /// A glimpse into the real kind of device.
    /// </summary>
    public Configuration.SystemDeviceType Type => m_deviceType;

    /// <summary>
    /// The private setter raises no event; SetIsCollision wraps it to refresh the status and notify
    /// listeners.
    /// </summary>
    public bool IsCollision
    {
      get => m_isCollision;
      private set => m_isCollision = value;
    }

    //Occurs when it goes offline or online in real-life.
    public override bool IsOnline => m_isOnline;

    public override bool IsAvailable => isAvailable;

    /// <summary>
    /// The comparison and the store happen under the lock, but the configuration update runs
    /// outside it and only after a real change. It rereads the value through the getter.
    /// </summary>
    public string DeviceStatus
    {
      get
      {
        lock (semLock)
        {
          return m_deviceStatus;
        }
      }
      set
      {
        lock (semLock)
        {
          // An unchanged status returns early, so the configuration is not touched.
          if (m_deviceStatus == value)
          {
            return;
          }

          m_deviceStatus = value;
        }
        ( (DaliDeviceConfiguration)DeviceConfiguration ).UpdateDeviceStatusAccess(DeviceStatus);
      }
    }

    /// <summary>
    /// The flag changes locally in every case, and a change sends UpdateDeviceSettings with
    /// argument 1 (enabled) or 0 (disabled).
    /// </summary>
    public override bool IsDeviceNotificationEnabled
    {
      get => m_IsDeviceNotificationEnabled;
      set
      {
        if (value != m_IsDeviceNotificationEnabled)
        {
          m_IsDeviceNotificationEnabled = value;
          // Short addresses of 64 and above get no command, so for them the flag is kept only in
          // memory.
          if (RealDeviceAddress.ShortAddress >= 64)
          {
            return;
          }
          m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
            RealDeviceAddress.ProtocolType,
            DaliAddressType.ShortAddress,
            RealDeviceAddress.ShortAddress,
            DaliInstantDeviceCommand.InstantCommandType.UpdateDeviceSettings,
            (byte)( value ? 1 : 0 ),
            0 ) );
        }
      }
    }

    private IDeviceConfiguration m__deviceConfiguration;

    public override IDeviceConfiguration DeviceConfiguration
    {
      get => m__deviceConfiguration;
      protected set => m__deviceConfiguration = value;
    }

    /// <summary>
    /// On a change, the status text and editability are recomputed before HasSystemDeviceChanged
    /// fires, so handlers see the updated state.
    /// </summary>
    public bool HasSystemDevice
    {
      get => m_hasSystemDevice;
      set
      {
        if (m_hasSystemDevice == value)
        {
          return;
        }

        m_hasSystemDevice = value;
        UpdateDeviceStatus();
        CheckLivePropertyEditability();
        HasSystemDeviceChanged?.Invoke( this, EventArgs.Empty );
      }
    }

    /// <summary>
    /// The setter is public, but CheckLivePropertyEditability overwrites this value on the next
    /// change to online state, line readiness or assignment.
    /// </summary>
    public bool IsLivePropertyEditable
    {
      get => m_IsLivePropertyEditable;
      set
      {
        if (m_IsLivePropertyEditable == value)
        {
          return;
        }

        m_IsLivePropertyEditable = value;
        FireIsLivePropertyEditableChanged( EventArgs.Empty );
      }
    }

    /// <summary>
    /// Set only by the line engine handler; a change recomputes editability.
    /// </summary>
    public bool IsLineReady
    {
      get => m_isLineReady;
      set
      {
        if (m_isLineReady == value)
        {
          return;
        }

        m_isLineReady = value;
        CheckLivePropertyEditability();
      }
    }

    /// <summary>
    /// Local copy updated by SetBallastDimmingCurve. The level commands instead read the curve from
    /// the configuration's BallastDimmingCurve property.
    /// </summary>
    public DaliBallastDimmingCurveType DimmingCurve { get; set; }

    private bool m_IsDt6DimmingCurveSupport;

    /// <summary>
    /// This and the two DT8 flags raise their change events only when the value actually changes.
    /// </summary>
    public bool IsDt6DimmingCurveSupport
    {
      get => m_IsDt6DimmingCurveSupport;
      set
      {
        if (m_IsDt6DimmingCurveSupport == value)
        {
          return;
        }

        m_IsDt6DimmingCurveSupport = value;
        FireIsDt6DimmingCurveSupportChanged( EventArgs.Empty );
      }
    }

    private bool m_IsDt8ColorTemperatureSupport;

    public bool IsDt8ColorTemperatureSupport
    {
      get => m_IsDt8ColorTemperatureSupport;
      set
      {
        if (m_IsDt8ColorTemperatureSupport == value)
        {
          return;
        }

        m_IsDt8ColorTemperatureSupport = value;
        FireIsDt8ColorTemperatureSupportChanged( EventArgs.Empty );
      }
    }

    private bool m_IsDt8ColorRgbSupport;

    public bool IsDt8ColorRgbSupport
    {
      get => m_IsDt8ColorRgbSupport;
      set
      {
        if (m_IsDt8ColorRgbSupport == value)
        {
          return;
        }

        m_IsDt8ColorRgbSupport = value;
        FireIsDt8ColorRgbSupportChanged( EventArgs.Empty );
      }
    }

    public event EventHandler IsLivePropertyEditableChanged;

    public event EventHandler IsDt6DimmingCurveSupportChanged;

    public event EventHandler IsDt8ColorTemperatureSupportChanged;

    public event EventHandler IsDt8ColorRgbSupportChanged;

    public event EventHandler IsCollisionChanged;

    private void FireIsCollisionChanged( EventArgs e )
    {
      IsCollisionChanged?.Invoke( this, e );
    }

    private void FireIsLivePropertyEditableChanged( EventArgs e )
    {
      IsLivePropertyEditableChanged?.Invoke( this, e );
    }

    private void FireIsDt6DimmingCurveSupportChanged( EventArgs e )
    {
      IsDt6DimmingCurveSupportChanged?.Invoke( this, e );
    }

    private void FireIsDt8ColorTemperatureSupportChanged( EventArgs e )
    {
      IsDt8ColorTemperatureSupportChanged?.Invoke( this, e );
    }

    private void FireIsDt8ColorRgbSupportChanged( EventArgs e )
    {
      IsDt8ColorRgbSupportChanged?.Invoke( this, e );
    }

    public event EventHandler HasSystemDeviceChanged;

    /// <summary>
    /// <see cref="LiveDevice.AssignSystemDevice"/>
    /// </summary>
    public override void AssignSystemDevice( ISystemDevice systemDevice )
    {
      // A null device, or one whose Type differs from this device's Type, is ignored, and any
      // existing assignment stays in place.
      if( systemDevice?.Type == Type )
      {
        SetSystemDevice( (Configuration.SystemDevice)systemDevice );
        // With an empty name the device is still assigned, but the configuration name stays as it
        // was and no AttributeChanged handler is attached.
        if( !string.IsNullOrEmpty( m_systemDevice?.Name ) )
        {
          SetConfigurationName( m_systemDevice.Name );
          m_systemDevice.Model.AttributeChanged += OnSystemDeviceModelAttributeChanged;
        }
      }
    }

    /// <summary>
    /// <see cref="LiveDevice.RemoveSystemDevice"/>
    /// </summary>
    public override void RemoveSystemDevice()
    {
      // The old device is captured before clearing so its handler can be detached.
      // SetSystemDevice(null) runs first, so status and editability are already updated when the
      // default name is restored. If nothing was assigned, the name is left unchanged.
      Configuration.SystemDevice systemDevice = m_systemDevice;
      SetSystemDevice( null );
      if( systemDevice != null )
      {
        systemDevice.Model.AttributeChanged -= OnSystemDeviceModelAttributeChanged;
        SetConfigurationName( CreateDefaultDeviceName() );
      }
    }

    public ISystemDevice GetSystemDevice() => m_systemDevice;
    #region Sign my destiny

    /// <summary>
    /// There is no equality check, so every call refreshes the status and editability and raises
    /// IsOnlineChanged, even when the value is unchanged.
    /// </summary>
    public void SetIsOnline( bool value )
    {
      m_isOnline = value;

      UpdateDeviceStatus();
      CheckLivePropertyEditability();
      FireIsOnlineChanged( EventArgs.Empty );
    }

    /// <summary>
    /// IsCollision is set before UpdateDeviceStatus so the status text gains or loses the collision
    /// suffix; like SetIsOnline, it always fires its event.
    /// </summary>
    public void SetIsCollision( bool value )
    {
      IsCollision = value;
      UpdateDeviceStatus();
      FireIsCollisionChanged( EventArgs.Empty );
    }

    /// <summary>
    /// The configuration is written first and the local property second, so
    /// IsDt6DimmingCurveSupportChanged handlers that read the configuration see the new value; the
    /// two DT8 setters below follow the same order.
    /// </summary>
    public void SetDt6DimmingCurveSupport( bool value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetDt6DimmingCurveSupportValue( value );
      IsDt6DimmingCurveSupport = value;
    }

    public void SetDt8ColorTemperatureSupport( bool value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetDt8ColorTemperatureSupport( value );
      IsDt8ColorTemperatureSupport = value;
    }

    public void SetDt8ColorRgbSupport( bool value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetDt8ColorRgbSupport( value );
      IsDt8ColorRgbSupport = value;
    }

    /// <summary>
    /// This and the following Set* methods only record values in the configuration and send
    /// nothing; the matching SendDali* methods talk to the device.
    /// </summary>
    public void SetIsMemberOfGroups( DaliBallastMemberOfGroups value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetIsMemberOfGroups( value );
    }
    
    public void SetBallastFadeTime( DaliBallastFadeTime value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastFadeTime( value );
    }

    public void SetBallastFadeRate( DaliBallastFadeRate value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastFadeRate( value );
    }

    public void SetBallastTargetLevel( double value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastTargetLevel( value );
    }

    public void SetBallastMinLevel( double value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastMinLevel( value );
    }

    public void SetBallastMaxLevel( double value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastMaxLevel( value );
    }

    public void SetBallastPowerOnLevel( double value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastPowerOnLevel( value );
    }

    public void SetBallastSystemFailureLevel( double value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastSystemFailureLevel( value );
    }

    /// <summary>
    /// This is the only Set* method that also updates local state, namely the DimmingCurve
    /// property.
    /// </summary>
    public void SetBallastDimmingCurve( DaliBallastDimmingCurveType value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastDimmingCurve( value );
      DimmingCurve = value;
    }

    public void SetBallastTargetColorTemperatureKelvin( int value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastTargetColorTemperatureKelvin( value );
    }
    
    public void SetBallastMinColorTemperatureKelvin( int value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastMinColorTemperatureKelvin( value );
    }

    public void SetBallastMaxColorTemperatureKelvin( int value )
    {
      ( (DaliDeviceConfiguration)DeviceConfiguration ).SetBallastMaxColorTemperatureKelvin( value );
    }

    /// <summary>
    /// The whole group enum value is passed as a uint, whereas the fade time and fade rate below
    /// are narrowed to a byte.
    /// </summary>
    public void SendDaliSetBallastIsMemberOfGroupCommand( DaliBallastMemberOfGroups memberOfGroups )
    {
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastIsMemberOfGroup,
        (uint)memberOfGroups,
        0 ) );
    }

    public void SendDaliSetBallastFadeTimeCommand( DaliBallastFadeTime fadeTime )
    {
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastFadeTime,
        (byte) fadeTime,
        0 ) );
    }

    public void SendDaliSetBallastFadeRateCommand( DaliBallastFadeRate fadeRate )
    {
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastFadeRate,
        (byte)fadeRate,
        0 ) );
    }

    /// <summary>
    /// The percentage is converted to a byte with the curve currently stored in the configuration,
    /// so a new curve must be saved there first for the conversion to use it. This uses the same
    /// SetLevel command type as SetLevel(byte).
    /// </summary>
    public void SendDaliSetBallastTargetLevelCommand( double levelInPercent )
    {
      DaliBallastDimmingCurveType ballastDimmingCurveType = DeviceConfiguration.GetPropertyValue( DaliDeviceConfiguration.BallastDimmingCurve );

      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetLevel,
        (uint) DaliGeneric.ConvertArcPercentToByte( ballastDimmingCurveType, levelInPercent, false ),
        0 ) );
    }

    /// <summary>
    /// Converts with false as the third argument, as the target and max level commands do.
    /// </summary>
    public void SendDaliSetBallastMinLevelCommand( double levelInPercent )
    {
      DaliBallastDimmingCurveType ballastDimmingCurveType = DeviceConfiguration.GetPropertyValue( DaliDeviceConfiguration.BallastDimmingCurve );

      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastMinLevel,
        (uint) DaliGeneric.ConvertArcPercentToByte( ballastDimmingCurveType, levelInPercent, false ),
        0 ) );
    }

    public void SendDaliSetBallastMaxLevelCommand( double levelInPercent )
    {
      DaliBallastDimmingCurveType ballastDimmingCurveType = DeviceConfiguration.GetPropertyValue( DaliDeviceConfiguration.BallastDimmingCurve );

      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastMaxLevel,
        (uint) DaliGeneric.ConvertArcPercentToByte( ballastDimmingCurveType, levelInPercent, false ),
        0 ) );
    }

    /// <summary>
    /// Unlike the target, min and max level commands, the conversion here passes true as the third
    /// argument, as does the system-failure command below.
    /// </summary>
    public void SendDaliSetBallastPowerOnLevelCommand( double levelInPercent )
    {
      DaliBallastDimmingCurveType ballastDimmingCurveType = DeviceConfiguration.GetPropertyValue( DaliDeviceConfiguration.BallastDimmingCurve );

      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastPowerOnLevel,
        (uint) DaliGeneric.ConvertArcPercentToByte( ballastDimmingCurveType, levelInPercent, true ),
        0 ) );
    }

    public void SendDaliSetBallastSystemFailureLevelCommand( double levelInPercent )
    {
      DaliBallastDimmingCurveType ballastDimmingCurveType = DeviceConfiguration.GetPropertyValue( DaliDeviceConfiguration.BallastDimmingCurve );

      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastSystemFailureLevel,
        (uint) DaliGeneric.ConvertArcPercentToByte( ballastDimmingCurveType, levelInPercent, true ),
        0 ) );
    }

    /// <summary>
    /// Sends the curve enum value directly; it neither writes the configuration nor updates
    /// DimmingCurve.
    /// </summary>
    public void SendDaliSetBallastDimmingCurveCommand( DaliBallastDimmingCurveType dimmingCurveType )
    {
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastDimmingCurve,
        (uint) dimmingCurveType,
        0 ) );
    }

    /// <summary>
    /// The kelvin value is truncated to uint before KelvinToMirek, so 2700.9 K is sent as the mirek
    /// value for 2700 K; the min and max variants below do the same.
    /// </summary>
    public void SendDaliSetBallastTargetColorTemperature( double valueInKelvin )
    {
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastTargetColorTemperature,
        DaliGeneric.KelvinToMirek( (uint) valueInKelvin ),
        0 ) );
    }

    public void SendDaliSetBallastMinColorTemperature( double valueInKelvin )
    {
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastMinColorTemperature,
        DaliGeneric.KelvinToMirek( (uint) valueInKelvin ),
        0 ) );
    }

    public void SendDaliSetBallastMaxColorTemperature( double valueInKelvin )
    {
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetBallastMaxColorTemperature,
        DaliGeneric.KelvinToMirek( (uint) valueInKelvin ),
        0 ) );
    }

    /// <summary>
    /// Set Level (DAPC) of ballast
    /// </summary>
    /// <param name="level">byte (0=Off, 1= min, 255=max)</param>
    public void SetLevel( byte level )
    {
      // Sends the raw byte with no dimming-curve conversion, unlike
      // SendDaliSetBallastTargetLevelCommand.
      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.SetLevel,
        level,
        0 ) );
    }

    public void ToggleBallastOnOff()
    {
      // Only ballasts can be toggled; every other protocol type returns without sending anything.
      if( RealDeviceAddress.ProtocolType != DaliProtocolType.Ballast )
      {
        return;
      }

      m_lineEngine.ExecuteDeviceInstantCommand( new DaliInstantDeviceCommand(
        RealDeviceAddress.ProtocolType,
        DaliAddressType.ShortAddress,
        RealDeviceAddress.ShortAddress,
        DaliInstantDeviceCommand.InstantCommandType.Toggle,
        0,
        0 ) );
    }
    #endregion

    #region private don't touch

    private void OnSystemDeviceModelAttributeChanged( object sender, AttributeEventArgs e )
    {
      // Ignores events whose owner is not the currently assigned device, and any attribute other
      // than that owner's name attribute.
      if( e.Attribute.Owner != m_systemDevice ||
        e.Attribute.Descriptor != e.Attribute.Owner.NameAttributeDescriptor )
      {
        return;
      }

      // Copies the renamed system device's name into the configuration and raises
      // DeviceNameChanged.
      SetConfigurationName( m_systemDevice.Name );
    }

    void Onm_lineEngineLineEngineChanged( object sender, DaliLineEngineEventArgs e )
    {
      // Any event type other than LineReady sets IsLineReady to false, which also makes the device
      // not editable.
      IsLineReady = e.EventType == DaliLineEngineEventArgs.DaliLineEngineEventType.LineReady;
    }

    /// <summary>
    /// Ballasts and groups are named by prefix, short address and postfix; for example, ballast 5
    /// gives the ballast prefix, then 5, then the postfix. Any other protocol uses Type.Name in
    /// place of the address.
    /// </summary>
    private string CreateDefaultDeviceName() =>
      RealDeviceAddress.ProtocolType == DaliProtocolType.Ballast
        ? Resources.LiveDaliDevice_BallastTitlePrefix + RealDeviceAddress.ShortAddress + Resources.LiveDaliDevice_TitlePostfix
        : RealDeviceAddress.ProtocolType == DaliProtocolType.Group
        ? Resources.LiveDaliDevice_GroupTitlePrefix + RealDeviceAddress.ShortAddress + Resources.LiveDaliDevice_TitlePostfix
        : Resources.LiveDaliDevice_TitlePrefix + Type.Name + Resources.LiveDaliDevice_TitlePostfix;

    private void SetConfigurationName( string newName )
    {
      // The configuration name is written before the event is built, so Name is read after this
      // update.
      DeviceConfiguration.SetPropertyValue( DeviceConfiguration.NameProperty, newName );
      FireDeviceNameChanged( new ValueChangedEventArgs<string>( Name, newName ) );
    }

    private void SetSystemDevice( Configuration.SystemDevice newDevice )
    {
      // The field is set before HasSystemDevice so the status and editability checks see the new
      // device. The configuration's Device is set last, after any HasSystemDeviceChanged handlers
      // have run. Replacing one device with another leaves HasSystemDevice true, so no status
      // refresh or event occurs.
      m_systemDevice = newDevice;
      HasSystemDevice = m_systemDevice != null;
      ( (DaliDeviceConfiguration)DeviceConfiguration ).Device = newDevice;
    }

    /// <summary>
    /// Updates the device status property
    /// </summary>
    private void UpdateDeviceStatus()
    {

      // Online gives the assigned text or the default text, plus the collision suffix if a
      // collision is flagged. Offline always gives the not-connected text, so a collision is not
      // shown.
      if( m_isOnline )
      {
        DeviceStatus = ( HasSystemDevice ? Resources.LiveDevice_Assigned : DaliDeviceConfiguration.DefaultDeviceStatusText ) + ( IsCollision ? Resources.LiveDaliDevice_CollisionOccuredOnAddress : "" );
      }
      else
      {
        DeviceStatus = Resources.LiveDevice_NotConnected;
      }
    }

    private void CheckLivePropertyEditability()
    {
      // For example, an online device on a ready line that has a system device assigned is not
      // editable.
      IsLivePropertyEditable = !HasSystemDevice && m_isOnline && m_isLineReady;
    }
    #endregion

    #endregion
  }
}
