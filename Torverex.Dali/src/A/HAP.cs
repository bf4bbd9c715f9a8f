using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using System;
using System.Collections.Generic;

namespace A
{
   internal class HAP : HCP, IDisposable
   {
      public readonly static string jz = CRP.P(7362);

      private QCP owner;
      private bool disposed;

      public DaliBallastDimmingCurveType kc;
      private readonly EH properties;

      private readonly DaliProtocolType protocolType;

      private Guid deviceId;
      private DaliDeviceType deviceType;
      private readonly byte shortAddress;

      internal HAP(DaliProtocolType protocolType, byte shortAddress, Guid deviceId, DaliDeviceType deviceType)
      {
         this.protocolType = protocolType;
         this.DeviceId = deviceId;
         this.DeviceType = deviceType;
         this.properties = new EH(this);
         this.shortAddress = shortAddress;
      }

      public virtual void Dispose()
      {
         // A second call returns here without touching Properties again.
         if (this.disposed)
         {
            return;
         }

         this.disposed = true;
         this.Properties.Dispose();
      }

      public EH Properties => this.properties;

      public DaliProtocolType ProtocolType => this.protocolType;

      public Guid DeviceId
      {
         get { return this.deviceId; }
         set { this.deviceId = value; }
      }

      public DaliDeviceType DeviceType
      {
         get { return this.deviceType; }
         protected set { this.deviceType = value; }
      }

      public byte ShortAddress => this.shortAddress;

      public QCP W
      {
         get
         {
            return this.owner;
         }

         set
         {
            // Returning on an unchanged owner avoids reassigning Properties.K. Assigning null
            // clears it there too.
            if (this.owner == value)
            {
                return;
            }

            this.owner = value;
            this.Properties.K = this.owner;
         }
      }

      public virtual void P(DaliDevicePropertyEventArgs e)
      {
         return;
      }

      public void S(DH e)
      {
         return;
      }

      public void V(DH e)
      {
         return;
      }

      /// <summary>
      /// Applies a pair only when its key names an existing property and its value is boxed as
      /// byte, int, uint, long, ulong or double. Unknown keys and other types, such as string,
      /// short or bool, are skipped without error.
      /// </summary>
      protected virtual void K(DaliBallastDimmingCurveType model, EH device, DaliKeyValuePair keyValue)
      {
         DH property;
         string id = keyValue.Key;

         if (device.Properties.TryGetValue(id, out property))
         {
            if (keyValue.Value is byte || 
               keyValue.Value is int || keyValue.Value is uint || 
               keyValue.Value is long || keyValue.Value is ulong || 
               keyValue.Value is double)
            {
               if (keyValue.Value is double)
               {
                  // A double goes to the L member when the property is an FWP, and through
                  // D(double) otherwise.
                  if (property is FWP real)
                  {
                     real.L = (double)keyValue.Value;
                  }
                  else
                  {
                     property.D((double)keyValue.Value);
                  }
               }
               else
               {
                  // Integer types are passed boxed to D as they are, with no conversion here.
                  property.D(keyValue.Value);
               }

               // After a group membership value is stored, L is called with DH.LH.W and the
               // property's T.
               if (keyValue.Key == DaliDevicePropertyIds.PropIdMemberOfGroups)
               {
                  property.L(DH.LH.W, property.T);
               }
            }
         }
      }

      internal void I(DaliBallastDimmingCurveType model, List<DaliKeyValuePair> keyValues)
      {
         // A null list is ignored. Pairs are applied in order, so a key that appears twice ends
         // with its later value.
         if (keyValues == null)
         {
            return;
         }

         foreach (DaliKeyValuePair keyValue in keyValues)
         {
            this.K(model, this.Properties, keyValue);
         }
      }
   }
}
