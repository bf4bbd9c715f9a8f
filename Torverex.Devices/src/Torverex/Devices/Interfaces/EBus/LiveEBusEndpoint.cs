/*
 * Represents one bus endpoint, identified by its Uid and addressed on the shared EBusInterface by
 * its timeslot. The constructor subscribes to the interface's data event. HandleEBusDataReceived
 * keeps only variables for this timeslot and turns key presses, key releases, jog data and IR
 * codes into the matching events, dropping IR repeats. LED output is held as two 32-bit bitmasks,
 * steady-state and signal: SetLedState updates and writes them, and IsDeviceNotificationEnabled
 * writes all ones while enabled or writes the saved masks back when disabled. Debug logging is
 * gated on the configuration flag.
 */
using System;
using log4net;

using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Base.Utils;
using Torverex.Base.Devices;

using Torverex.Devices.Configuration;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.EBus.Topology;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;
using A;

namespace Torverex.Devices.Interfaces.EBus
{
   internal sealed class LiveEBusEndpoint
      : LiveDevice<ulong>, IEBusEndpoint
   {
      private const Int64 MicrosecondDeltaThreshold = 500000;      // We ignore IR's received within a half a second of the previous IR.

      private readonly ILog            _log                    = LogManager.GetLogger(typeof(LiveEBusEndpoint));
      private readonly EBusInterface   _interface;
      private readonly ISympholightConfigurationInternal _configuration;
      private readonly SystemDeviceType _deviceType;
      private readonly EBusDeviceInfo  _deviceInfo;

      private SystemDevice  _systemDevice;
      private Boolean       _isEnabled;
      private UInt32        _ledStateOn;      // Current 'steady-state' led-state bitmask.
      private UInt32        _ledStateSignal;  // Current 'signal' led-state bitmask.
      /// <summary>
      /// These hold the last accepted IR code (after masking) and its HighResolutionCounter time in
      /// microseconds. Both update only when a code is accepted, so the repeat window is measured
      /// from the last code that got through.
      /// </summary>
      private UInt32        _lastIr;
      private Int64         _timestampLastIr;

      #region --  Construction and Destruction  --

      /// <summary>
      /// Uses the device Uid as Identifier and names the default configuration after the device
      /// type. It subscribes to the interface's data event and exposes a single endpoint bus
      /// interface.
      /// </summary>
      public LiveEBusEndpoint(DevicesManager owner, EBusDeviceInfo deviceInfo, EBusInterface iface, SystemDeviceType deviceType, ISympholightConfigurationInternal configuration)
         : base(owner, LiveDeviceType.EBusEndpoint)
      {
         _deviceInfo     = deviceInfo;
         _interface      = iface;
         _configuration  = configuration;
         _deviceType     = deviceType;

         Identifier = deviceInfo.Uid;

         DeviceConfiguration = new DefaultDeviceConfiguration(this, Base.Devices.DeviceConfiguration.GetDefaultNameProperty());
         DeviceConfiguration.SetPropertyValue(DeviceConfiguration.NameProperty, SystemDeviceType.Name);

         iface.EBusDataReceived += HandleEBusDataReceived;

         SetInterfaces(new[] { new LiveBusInterface(this, EBusEndpointBusInterface.Type) });
      }

      #endregion

      #region --  External Properties  --

      public override Boolean IsOnline
      {
         get
         {
            return true;
         }
      }

      /// <summary>
      /// Returns true if there are no higher-priority requests asking for this device to be
      /// unavailable.
      /// </summary>
      public override Boolean IsAvailable
      {
         get { return true; }
      }

      /// <summary>
      /// Tells whether the device is currently enabled and sending device notifications.
      /// </summary>
      public override Boolean IsDeviceNotificationEnabled
      {
         get
         {
            return _isEnabled;
         }

         set
         {
            // Writes happen only on a real change, so setting the same value again sends nothing
            // to the bus.
            if (value != _isEnabled)
            {
               _isEnabled = value;

               if (value)
               {
                  // While enabled, both LED variables are written as UInt32.MaxValue, which the
                  // log calls a master clear. The saved bitmasks are left untouched so disabling
                  // can restore them.
                  _interface.WriteEBusData(true, new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.LedState, UInt32.MaxValue),
                                                        new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.LedSpecial, UInt32.MaxValue) );

                  if (_configuration.IsEbusDebuggingEnabled)
                  {
                     _log.Info(String.Format("{0} - {1}:  Setting Master-Clear on LED signal and steady-state. Steady-state={2:X}  Signal={3:X}", this.Name, this.Identifier, UInt32.MaxValue, UInt32.MaxValue));
                  }
               }
               else
               {
                  // On disable, the steady-state and signal masks last set by SetLedState are
                  // written back.
                  _interface.WriteEBusData(true, new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.LedState, _ledStateOn),
                                                        new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.LedSpecial, _ledStateSignal) );

                  if (_configuration.IsEbusDebuggingEnabled)
                  {
                     _log.Info( String.Format( "{0} - {1}:  Setting Led state on LED signal and steady-state. Steady-state={2:X}  Signal={3:X}", this.Name, this.Identifier, _ledStateOn, _ledStateSignal ) );
                  }
               }
            }
         }
      }

      public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

      public SystemDeviceType SystemDeviceType
      {
         get { return _deviceType; }
      }

      public EBusDeviceInfo DeviceInfo
      {
         get { return _deviceInfo; }
      }

      IEBusDeviceInfo IEBusEndpoint.DeviceInfo => _deviceInfo;

      #endregion

      #region --  External Events  --

      /// <summary>
      /// Button(s) have been pressed.
      /// </summary>
      public event EventHandler<EBusEndpointEventArgs> KeyPressed;

      /// <summary>
      /// Button(s) have been released.
      /// </summary>
      public event EventHandler<EBusEndpointEventArgs> KeyReleased;

      /// <summary>
      /// Jog wheel has been modified.
      /// </summary>
      public event EventHandler<EBusEndpointEventArgs> JogModified;

      /// <summary>
      /// IR data has been received.
      /// </summary>
      public event EventHandler<EBusEndpointEventArgs> InfraredReceived;

      #endregion

      #region --  External Methods  --

      public void SetLedState(EBusLedState[] states)
      {
         // Entry i drives bit i of both masks. Only the first 32 entries fit a UInt32, so extra
         // entries are ignored, and bits past a shorter array keep their old values. Example: [On,
         // On|Signal, none] gives low bits 011 steady-state and 010 signal.
         for (int i = 0, count = Math.Min(states.Length, 32); i < count; ++i )
         {
            // Steady-state bitmask.
            if ((states[i] & EBusLedState.On) != 0)
            {
               _ledStateOn |= (UInt32)(0x01 << i);
            }
            else
            {
               _ledStateOn &= ~(UInt32)(0x01 << i);
            }
            
            // Signal bitmask.
            if ((states[i] & EBusLedState.Signal) != 0)
            {
               _ledStateSignal |= (UInt32)(0x01 << i);
            }
            else
            {
               _ledStateSignal &= ~(UInt32)(0x01 << i);
            }
         }

         // Both masks are written on every call, whatever the current IsDeviceNotificationEnabled
         // value.
         _interface.WriteEBusData( false, new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.LedState, _ledStateOn),
                                          new EBusPnvData(DeviceInfo.Timeslot, EBusPnv.LedSpecial, _ledStateSignal) );
         if (_configuration.IsEbusDebuggingEnabled)
         {
            _log.Info( String.Format( "{0} - {1}:  Setting Led state on LED signal and steady-state.  Steady-state={2:X}  Signal={3:X}", this.Name, this.Identifier, _ledStateOn, _ledStateSignal ) );
         }
      }

      #endregion

      /// <summary>
      /// Creates and assigns an endpoint for a system device.
      /// </summary>
      /// <param name="systemDevice">The system device that this endpoint will represent.</param>
      public override void AssignSystemDevice(ISystemDevice systemDevice)
      {
         // If FindSoleInterface returns null, the null-conditional skips stamping the Uid. The
         // cast below throws if the object is not a SystemDevice.
         IBusInterface iface = systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type);

         iface?.SetAttributeValue(EBusEndpointBusInterface.AttributeUid, DeviceInfo.Uid);

         _systemDevice = (SystemDevice)systemDevice;

         // Raised with a null old value, so listeners take the system device's name as the new
         // device name.
         OnDeviceNameChanged(new ValueChangedEventArgs<String>(null, _systemDevice.Name));
      }

      /// <summary>
      /// Clears the association between the device and the associated SystemDevice object.
      /// </summary>
      public override void RemoveSystemDevice()
      {
         // Only the reference is dropped; no name-change event is raised.
         _systemDevice = null;
      }

      /// <summary>
      /// Runs for every message on the shared interface. Messages for other timeslots, and
      /// variables not listed below, fall through with no event and no notification.
      /// </summary>
      void HandleEBusDataReceived(Object sender, EBusDataReceivedEventArgs e)
      {
         EventHandler<EBusEndpointEventArgs> eventToFire     = null;
         Boolean                             sendToScripter  = false;
         IEBusPnvData                        outData         = e.Data;

         if (e.Data.Timeslot == DeviceInfo.Timeslot)
         {
            switch (e.Data.NetworkVariable)
            {
               case EBusPnv.KeyPressed:
               {
                  // Only key presses and IR codes set sendToScripter, which calls
                  // OnDeviceNotificationOccured. Releases and jog data raise only their own
                  // events.
                  sendToScripter = true;
                  eventToFire    = KeyPressed;

                  if (_configuration.IsEbusDebuggingEnabled)
                  {
                     _log.Info(String.Format("{0} - {1}:  Key-pressed {2:X}", this.Name, this.Identifier, outData.Data));
                  }
               }
               break;

               case EBusPnv.KeyReleased:
               {
                  eventToFire = KeyReleased;

                  if (_configuration.IsEbusDebuggingEnabled)
                  {
                     _log.Info(String.Format("{0} - {1}:  Key-released {2:X}", this.Name, this.Identifier, outData.Data));
                  }
               }
               break;

               case EBusPnv.Jogs:
               {
                  eventToFire = JogModified;

                  if (_configuration.IsEbusDebuggingEnabled)
                  {
                     _log.Info( String.Format( "{0} - {1}:  Jog data received {2:X}", this.Name, this.Identifier, outData.Data ) );
                  }
               }
               break;

               case EBusPnv.Ir:
               {
                  sendToScripter = true;
                  eventToFire    = InfraredReceived;
                  // A copy with Data2 masked by 0x37 is used both for the repeat check and in the
                  // event. Codes that differ only in the cleared bits therefore count as the same
                  // code.
                  outData        = new EBusPnvData(e.Data.Timeslot, e.Data.NetworkVariable, e.Data.Data1, (Byte)(e.Data.Data2 & 0x37), e.Data.Data3, e.Data.Data4);

                  // Ignore the same IR code when it repeats within the threshold.
                  if (outData.Data == _lastIr && _timestampLastIr > (HighResolutionCounter.MicrosValue - MicrosecondDeltaThreshold))
                  {
                     // A dropped repeat returns early, so neither the notification nor the event
                     // is raised.
                     return;
                  }

                  _lastIr = outData.Data;
                  _timestampLastIr = HighResolutionCounter.MicrosValue;

                  if (_configuration.IsEbusDebuggingEnabled)
                  {
                     _log.Info( String.Format( "{0} - {1}:  IR data received {2:X}", this.Name, this.Identifier, outData.Data ) );
                  }
               }
               break;
            }
         }

         if (sendToScripter)
         {
            OnDeviceNotificationOccured();
         }

         if (eventToFire != null)
         {
            // Raised synchronously inside the interface's data callback, carrying outData.Data,
            // which is the masked value for IR.
            eventToFire(this, new EBusEndpointEventArgs(outData.Data));
         }
      }
   }
}
