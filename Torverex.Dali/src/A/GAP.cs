using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;
using System.Collections.Generic;

namespace A
{
   internal sealed class GAP : QCP, IDisposable
   {
      private bool disposed;
      private readonly List<HAP> configs;
      private readonly VWP lineEngine;

      internal GAP(VWP lineEngine)
      {
         this.lineEngine = lineEngine;
         this.configs = new List<HAP>();
      }

      public void Dispose()
      {
         // A second call returns here. The list is emptied directly, so no Removed events are
         // raised.
         if (this.disposed)
         {
            return;
         }

         this.disposed = true;
         this.Configs.Clear();
      }

      public List<HAP> Configs => this.configs;

      public VWP LineEngine => this.lineEngine;

      public void S(HAP config)
      {
         if (config == null)
         {
            return;
         }

         // Accepted short addresses run from 0 to 63. A config with address 64 or more is ignored
         // and raises no event.
         if (config.ShortAddress >= 64)
         {
            return;
         }

         // Any config already at this protocol type and address is removed first, with its own
         // Removed event, so adding again replaces it instead of duplicating it.
         if (this.yu(config.ProtocolType, config.ShortAddress) != null)
         {
            this.V(config.ProtocolType, config.ShortAddress);
         }

         DWP device;

         // An existing device in the engine's collection is reused; a new one is built below only
         // when none is found.
         device = this.LineEngine.Devices.aab(config.ProtocolType, config.ShortAddress);

         if (device == null)
         {
            DWP newDevice = null;

            // Only DaliStandard and DaliInput get a new device. For any other protocol type
            // newDevice stays null, yet the config is still added and the Added event reports
            // false as its last argument.
            switch (config.ProtocolType)
            {
               case DaliProtocolType.DaliStandard:
                  {
                     newDevice = new GWP
                     (
                        config.ShortAddress,
                        0,
                        this.LineEngine.Id,
                        DaliDeviceState.Offline,
                        false,
                        false,
                        config.DeviceType
                     );
                     break;
                  }
               case DaliProtocolType.DaliInput:
                  {
                     newDevice = new KCP
                     (
                        config.ShortAddress,
                        0,
                        this.LineEngine.Id,
                        DaliDeviceState.Offline,
                        false,
                        false,
                        config.DeviceType
                     );
                     break;
                  }
            }

            if (newDevice != null)
            {
               device = newDevice;
               this.LineEngine.Devices.S(device);
            }
         }

         // Setting W also hands this owner to the config's Properties through HAP's setter.
         config.W = this;
         this.Configs.Add(config);

         device?.I(config);

         // The last argument is device.AP, or false when there is no device.
         this.LineEngine?.U
         (
            new DaliDevicesEventArgs
            (
               DaliDevicesEventArgs.DevicesEventType.Added,
               this.LineEngine.Id,
               config.DeviceId,
               this.LineEngine.LineNo,
               config.ProtocolType,
               config.ShortAddress,
               config.DeviceType,
               device != null && device.AP
            )
         );
      }

      public void V(HAP config)
      {
         if (config == null)
         {
            return;
         }

         // Matches by reference, so a config that was never added here is ignored; only the first
         // match is handled.
         for (int index = 0; index < this.Configs.Count; index++)
         {
            HAP current = this.Configs[index];

            if (current == config)
            {
               current.W = null;

               // Unlike V(protocolType, shortAddress), this event always reports false as its last
               // argument. The config is disposed only after the event and the device reset.
               this.LineEngine?.U
               (
                  new DaliDevicesEventArgs
                  (
                     DaliDevicesEventArgs.DevicesEventType.Removed,
                     this.LineEngine.Id,
                     config.DeviceId,
                     this.LineEngine.LineNo,
                     config.ProtocolType,
                     config.ShortAddress,
                     config.DeviceType,
                     false
                  )
               );

               this.S(config.ProtocolType, config.ShortAddress);

               current.Dispose();

               this.Configs.RemoveAt(index);

               return;
            }
         }
      }

      public void S()
      {
         // Iterates forward without removing anything, then empties the list once at the end. Null
         // entries raise no event but are still cleared.
         for (int index = 0; index < this.Configs.Count; index++)
         {
            HAP device = this.Configs[index];

            if (device != null)
            {
               device.W = null;

               this.LineEngine?.U
               (
                  new DaliDevicesEventArgs
                  (
                     DaliDevicesEventArgs.DevicesEventType.Removed,
                     this.LineEngine.Id,
                     device.DeviceId,
                     this.LineEngine.LineNo,
                     device.ProtocolType,
                     device.ShortAddress,
                     device.DeviceType,
                     false
                  )
               );

               this.S(device.ProtocolType, device.ShortAddress);

               device.Dispose();
            }
         }

         this.Configs.Clear();
      }

      public void S(DaliProtocolType protocolType, byte shortAddress)
      {
         // Does nothing when the engine has no device at this protocol type and address.
         DWP device = this.LineEngine.Devices.aab(protocolType, shortAddress);

         if (device != null)
         {
            device.I = false;
         }
      }

      public void V(DaliProtocolType protocolType, byte shortAddress)
      {
         // Walks backward so that RemoveAt does not shift an unvisited entry into the current
         // slot. Every matching config is removed, not just the first.
         for (int index = this.Configs.Count - 1; index >= 0; index--)
         {
            HAP config = this.Configs[index];

            if (config != null)
            {
               if (config.ProtocolType == protocolType && config.ShortAddress == shortAddress)
               {
                  DWP device = this.LineEngine.Devices.aab(config.ProtocolType, config.ShortAddress);

                  this.LineEngine?.U
                  (
                     new DaliDevicesEventArgs
                     (
                        DaliDevicesEventArgs.DevicesEventType.Removed,
                        this.LineEngine.Id,
                        config.DeviceId,
                        this.LineEngine.LineNo,
                        config.ProtocolType,
                        config.ShortAddress,
                        config.DeviceType,
                        device != null && device.AP
                     )
                  );

                  config.Dispose();

                  this.Configs.RemoveAt(index);

                  if (device != null)
                  {
                     device.I = false;
                     // After the config is gone, the device no longer carries its id.
                     device.DeviceId = Guid.Empty;

                     // The device is passed back to Devices.S with false only when VWP.my is set
                     // and BP is false.
                     if (VWP.my && !device.BP)
                     {
                        this.LineEngine.Devices.S(device, false);
                     }
                  }
               }
            }
         }
      }

      public HAP yu(DaliProtocolType protocolType, byte shortAddress)
      {
         // Searches from the end, so among duplicates the most recently added config wins. Returns
         // null when none match.
         for (int index = this.Configs.Count - 1; index >= 0; index--)
         {
            HAP config = this.Configs[index];

            if (config != null)
            {
               if (config.ProtocolType == protocolType && config.ShortAddress == shortAddress)
               {
                  return config;
               }
            }
         }

         return null;
      }

      public void P(DaliDevicePropertyEventArgs e)
      {
         // Only Changed events are handled; a null argument or any other event type is ignored.
         if (e == null || e.EventType != DaliDevicePropertyEventArgs.PropertyEventType.Changed)
         {
            return;
         }

         DWP device = this.LineEngine.Devices.aab(e.ProtocolType, e.ShortAddress);

         if (device == null)
         {
            return;
         }

         // Both a device and a config must exist for this protocol type and address, otherwise
         // nothing is applied.
         HAP config = this.yu(e.ProtocolType, e.ShortAddress);

         if (config == null)
         {
            return;
         }

         DH property = device.Properties.K(e.PropertyId);
         DH configProperty = config.Properties.K(e.PropertyId);

         // Passes the device's property and the config's property with the same id to device.I,
         // with false.
         device.I(property, configProperty, false);
      }

      public void K(DaliProtocolType protocolType, byte shortAddress, DaliDeviceState state, bool isLampUnreliable, bool isLampFailure, Guid deviceId, DaliDeviceType deviceType)
      {
         return;
      }

      public void W
      (
         DaliProtocolType protocolType,
         byte shortAddress,
         Guid deviceId,
         DaliDeviceType deviceType,
         bool searchResult
      )
      {
         return;
      }

      public HAP S(Guid deviceId, DaliProtocolType protocolType)
      {
         for (int index = 0; index < this.Configs.Count; index++)
         {
            HAP config = this.Configs[index];

            if (config != null)
            {
               // Takes the first config whose DeviceId matches. DaliProtocolType.None accepts any
               // protocol, while any other value that differs returns null at once without
               // checking later entries. For example, asking for DaliInput when the first config
               // with that id is DaliStandard gives null.
               if (config.DeviceId == deviceId)
               {
                  if (protocolType != DaliProtocolType.None && protocolType != config.ProtocolType)
                  {
                     return null;
                  }

                  return config;
               }
            }
         }

         return null;
      }
   }
}
