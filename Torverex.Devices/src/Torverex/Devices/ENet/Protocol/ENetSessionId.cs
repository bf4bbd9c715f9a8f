/*
 * Packed eight-byte session id: a public uint followed by a private uint.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.ENet.Protocol
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct ENetSessionId
  {
    public uint PublicPart;

    public uint PrivatePart;
  }
}
