/*
 * Scheduler job for DMX output with callbacks for scheduling, which receive a delay in ENet ticks,
 * and for starting and stopping. The job is disposable.
 */
using System;
using Torverex.Contracts.Scheduler;

namespace Torverex.Contracts.Dmx
{
    public interface IDmxOutActionSchedulerJob : ISchedulerJob, IDisposable
    {
        void OnSchedulingDmx(Action<IDmxOutActionSchedulerJob, long> onSchedulingDmxAction);              // long parameter = scheduling delay in ENet ticks
        void OnStarting(Action<IDmxOutActionSchedulerJob> onStartingAction);
        void OnStopping(Action<IDmxOutActionSchedulerJob> onStoppingAction);
    }
}
