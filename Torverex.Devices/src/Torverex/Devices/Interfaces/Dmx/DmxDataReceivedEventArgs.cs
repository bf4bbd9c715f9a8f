/*
 * Read-only event data that carries a port index, a received byte buffer and a count of valid
 * bytes.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

namespace Torverex.Devices.Interfaces.Dmx
{
   public sealed class DmxDataReceivedEventArgs : EventArgs
   {
      private readonly Int32  _portIndex;
      private readonly Byte[] _data;
      private readonly Int32  _validLength;

      public DmxDataReceivedEventArgs(Int32 portIndex, Byte[] data, Int32 validLength)
      {
         _portIndex   = portIndex;
         _data        = data;
         _validLength = validLength;
      }

      public Int32 PortIndex
      {
         get { return _portIndex; }
      }

      public Byte[] Data
      {
         get { return _data; }
      }

      /// <summary>
      /// Data hands back the very array given to the constructor. ValidLength is stored apart from
      /// Data.Length, so the buffer may be longer than the part that holds received data.
      /// </summary>
      public Int32 ValidLength
      {
         get { return _validLength; }
      }
   }
}
