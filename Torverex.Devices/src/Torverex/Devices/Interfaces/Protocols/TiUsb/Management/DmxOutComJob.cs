/*
 * Defines two com jobs: one carries a target handle and two DMX channel buffers for output, the
 * other tracks timing for one RDM request. The RDM job fixes a deadline 160 ms after construction
 * from the microsecond counter, and keeps NextRdmInTimeInMicros at 0 until SetNextRdmInReadTime
 * schedules the RDM IN read 30 ms ahead. DoReadRdmIn and IsExpired compare these deadlines with
 * the current counter, so DoReadRdmIn stays false until SetNextRdmInReadTime has been called.
 */
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Implements a DMX OUT com job.
    /// </summary>
    public class DmxOutComJob : TiUsbComJob
    {
        /// <summary>
        /// Target handle to the device.
        /// </summary>
        public readonly ulong TargetHandle;

        /// <summary>
        /// Storing the channels.
        /// </summary>
        public readonly byte[] Dmx1;

        /// <summary>
        /// Storing the second set of DMX channels.
        /// </summary>
        public readonly byte[] Dmx2;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DmxOutComJob(ulong targetHandle, byte[] dmx1, byte[] dmx2) 
            : base(ComJobType.DmxOut)
        {
            TargetHandle = targetHandle;
            Dmx2 = dmx2;
            Dmx1 = dmx1;
        }
    }

    public class RdmOutInComJob : TiUsbComJob
    {
        internal RdmRequest _thisObject;
        
        public static long LifetimeInMs = 0;
        public static long ReadRdmOffsetTimeInMs = 0;
        
        public readonly long ExpiresAfterTimeInMicros;
        public long NextRdmInTimeInMicros;

        public TiUsbRdmScheduler RdmScheduler;

        internal RdmOutInComJob(TiUsbRdmScheduler rdmScheduler, RdmRequest rdmOutIn) 
            : base(ComJobType.RdmOut)
        {
            // Zero marks that RDM OUT has not yet been sent; IsRdmOutSent and DoReadRdmIn rely on
            // it.
            NextRdmInTimeInMicros = 0;
            // Expiry counts from job creation, not from when the request is sent.
            ExpiresAfterTimeInMicros = Torverex.Base.Utils.TimeUtils.AddMilliSecondsToMicros(Torverex.Base.Utils.HighResolutionCounter.Microseconds, 160);
            _thisObject = rdmOutIn;
            RdmScheduler = rdmScheduler;
        }

        public bool IsRdmOutSent()
        {
            return NextRdmInTimeInMicros != 0;
        }

        public void SetNextRdmInReadTime()
        {
            NextRdmInTimeInMicros = Torverex.Base.Utils.TimeUtils.AddMilliSecondsToMicros(Torverex.Base.Utils.HighResolutionCounter.Microseconds, 30);
        }

        public bool DoReadRdmIn()
        {
            // The read is due only once the counter has strictly passed the scheduled time.
            return NextRdmInTimeInMicros != 0 && NextRdmInTimeInMicros < Torverex.Base.Utils.HighResolutionCounter.Microseconds;
        }

        public bool IsExpired()
        {
            return ExpiresAfterTimeInMicros < Torverex.Base.Utils.HighResolutionCounter.Microseconds;
        }
    }
}
