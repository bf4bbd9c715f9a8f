/*
 * One DALI frame with its line number, direction and reflection state. It carries raw data with a
 * bit count, timestamps in microseconds and in milliseconds, a send-twice flag and a priority.
 */
using System.Runtime.InteropServices.ComTypes;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public interface IDaliCommandFrame
    {
        byte LineNo { get; set; }

        SignalDirection Direction { get; set; }

        BusReflectionState ReflectionState { get; set; }

        byte[] Data { get; }

        byte BitCount { get; }

        long TimestampInMicros { get; }

        uint TimestampInMs { get; }

        bool SendTwice { get; set; }

        CommandPriority CommandPriority { get; }
    }
}
