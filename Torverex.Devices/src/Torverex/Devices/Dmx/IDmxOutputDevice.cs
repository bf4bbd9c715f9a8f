/*
 * Describes a DMX output device with numbered ports, where the lists hold one entry per port.
 * DmxFunctionRepository calls ProcessNextTick on every timer tick, while ScheduleNextFrame takes
 * one data buffer split among the ports by portDataOffsets.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Torverex.Devices.Dmx;

public interface IDmxOutputDevice
{
    int PortCount { get; }
    bool SupportsEpix { get; }
    bool SupportsDmxInput { get; }
    IReadOnlyList<bool> IsEpixEnabled { get; }
    IReadOnlyList<bool> IsConfiguredAsDmxInput { get; }
    IReadOnlyList<int> DmxUniverses { get; }
    IReadOnlyList<int> DmxSendLength { get; }
    void SendCustomDmxFrame(int port, byte startByte, byte[] data);
    unsafe bool ScheduleNextFrame(byte* data, int[] portDataOffsets, byte[] startBytes, long timestamp, uint frameId);
    void ProcessNextTick(long timestamp);
}
