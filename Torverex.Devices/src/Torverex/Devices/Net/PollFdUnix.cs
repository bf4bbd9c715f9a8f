/*
 * Packed record of one polled descriptor with an int handle, the requested events and the events
 * that came back.
 */
using System.Runtime.InteropServices;

namespace Torverex.Devices.Net;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct PollFdUnix
{
    public int FileDescriptor;
    public short Events;
    public short ReturnedEvents;
}
