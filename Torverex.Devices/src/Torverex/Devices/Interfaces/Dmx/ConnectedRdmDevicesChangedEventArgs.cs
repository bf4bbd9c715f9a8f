/*
 * Event data that pairs an Int32 port id with the RdmIdentifier of a connected device, both held
 * in public writable fields set by the constructor.
 */
using System;

using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace Torverex.Devices.Interfaces.Dmx
{
   public class ConnectedRdmDevicesChangedEventArgs : EventArgs
   {
      public Int32 PortId;
      public RdmIdentifier RdmIdentifier;

      public ConnectedRdmDevicesChangedEventArgs(Int32 portId, RdmIdentifier rdmIdentifier)
      {
         this.PortId = portId;
         this.RdmIdentifier = rdmIdentifier;
      }
   }
}
