using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Torverex.Contracts.Dmx;
using Torverex.Contracts.Internal;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api
{
    /// <summary>
    ///     This abstract class offers an easy way to implement a DMX scheduler job.
    /// </summary>
    [WRM(LicenseOptions.DmxOut)]
    public abstract class DmxOutSchedulerJob : SchedulerJob
    {
        /// <summary>
        ///     Gets time (in microseconds) of last DMX output.
        /// </summary>
        private long _lastDmxOutTimeInMicroseconds;

        /// <summary>
        ///     Gets triggered whenever the background job thread has completed
        ///     sending out DMX data and needs to decide whether (and when) it should send DMX data again.
        /// </summary>
        /// <param name="lastOutputTimeInMicroseconds">
        ///     Elapsed time between last DMX output and now (in microseconds), as measured by the Sympholight timer.
        /// </param>
        protected abstract void OnSchedulingDmx(long lastOutputTimeInMicroseconds);

        /// <summary>
        ///     Initializes an instance of the <see cref="DmxOutSchedulerJob" /> class.
        /// </summary>
        /// <param name="identifier">
        ///     A unique identifier for this instance.
        /// </param>
        protected DmxOutSchedulerJob(string identifier) : base(identifier)
        {
        }

        // Interjecting OnScheduling to call OnSchedulingDmx instead.
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override void OnScheduling(out int waitTimeInMilliseconds)
        {
            // Only trigger on demand.
            waitTimeInMilliseconds = -1;

            // The value passed is whatever OnDmxOut last stored: the event time of the most recent
            // output. Before the first DMX output it is 0. It is not a difference computed here.
            // Overrides should call Trigger, or start output, or this job is not scheduled again.
            OnSchedulingDmx(_lastDmxOutTimeInMicroseconds);
        }

        /// <summary>
        ///     Registers event handler to DMX engine.
        /// </summary>
        protected override void OnStarting()
        {
            // The base starts first, so the job is fully started before the first DMX output event
            // can call Trigger. Subscribing earlier could trigger a job that is not yet running.
            base.OnStarting();

            ((Providers.Dmx)torverex.Dmx).DmxOutputMerged += OnDmxOut;
        }

        /// <summary>
        ///     Unregisters event handler from DMX engine.
        /// </summary>
        protected override void OnStopping()
        {
            ((Providers.Dmx)torverex.Dmx).DmxOutputMerged -= OnDmxOut;

            // The handler is removed before the base stops, so no DMX output event can call
            // Trigger on a job that is already stopping. Reversing this order reopens that window.
            base.OnStopping();
        }

        /// <summary>
        ///     Stops sending out DMX data at the given universe.
        /// </summary>
        /// <param name="universeId">
        ///     The id of the DMX universe to use.
        /// </param>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseTemplateNotFoundException">
        ///     Thrown whenever no DMX universeTemplate exists with the given ID.
        /// </exception>
        /// <exception cref="T:Torverex.Sympholight.Exceptions.EngineIsNotRunningException">
        ///     Thrown whenever the timer is not running.
        /// </exception>
        protected void StopDmxOutAtUniverse(Guid universeId)
        {
            // This forwards directly to the DMX engine; the exceptions documented above come from
            // there unchanged. The same holds for every Start and Stop overload below.
            torverex.Dmx.StopDmxOutAtUniverse(universeId);
        }

        /// <summary>
        ///     Stops sending out DMX data at the given universe.
        /// </summary>
        /// <param name="universeName">
        ///     The name of the DMX universe to use. 
        /// </param>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseTemplateNotFoundException">
        ///     Thrown whenever no DMX universeTemplate exists with the given name.
        /// </exception>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseInstanceNotFoundException">
        ///     Thrown whenever no universe instance exists for the given DMX universeTemplate name.
        /// </exception>
        /// <exception cref="T:Torverex.Sympholight.Exceptions.EngineIsNotRunningException">
        ///     Thrown whenever the timer is not running.
        /// </exception>
        protected void StopDmxOutAtUniverse(string universeName)
        {
            // This looks up the universe by name, so it can also fail when a template exists but
            // has no universe instance for it.
            torverex.Dmx.StopDmxOutAtUniverse(universeName);
        }

        /// <summary>
        ///     Starts sending out DMX data at a given universe.
        /// </summary>
        /// <param name="universeId">
        ///     The id of the DMX universe to use.
        /// </param>
        /// <param name="dmxChannels">
        ///     The DMX data to send out.
        /// </param>
        /// <param name="startByte">
        ///     The start byte to begin with.
        /// </param>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseTemplateNotFoundException">
        ///     Thrown whenever no DMX universeTemplate exists with the given ID.
        /// </exception>
        /// <exception cref="T:Torverex.Sympholight.Exceptions.EngineIsNotRunningException">
        ///     Thrown whenever the timer is not running.
        /// </exception>
        protected void StartDmxOutAtUniverse(Guid universeId, byte[] dmxChannels, byte startByte)
        {
            // The byte array and start byte go through as given; no length or range check is done
            // here.
            torverex.Dmx.StartDmxOutAtUniverse(universeId, dmxChannels, startByte);
        }

        /// <summary>
        ///     Starts sending out DMX data at a given universe.
        /// </summary>
        /// <param name="universeName">
        ///     The name of the DMX universe to use. 
        /// </param>
        /// <param name="dmxChannels">
        ///     The DMX data to send out.
        /// </param>
        /// <param name="startByte">
        ///     The start byte to begin with.
        /// </param>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseTemplateNotFoundException">
        ///     Thrown whenever no DMX universeTemplate exists with the given name.
        /// </exception>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseInstanceNotFoundException">
        ///     Thrown whenever no universe instance exists for the given DMX universeTemplate name.
        /// </exception>
        /// <exception cref="T:Torverex.Sympholight.Exceptions.EngineIsNotRunningException">
        ///     Thrown whenever the timer is not running.
        /// </exception>
        protected void StartDmxOutAtUniverse(string universeName, byte[] dmxChannels, byte startByte)
        {
            // This is the by-name variant of the raw byte overload. It has the same name-lookup
            // failure cases as StopDmxOutAtUniverse(string).
            torverex.Dmx.StartDmxOutAtUniverse(universeName, dmxChannels, startByte);
        }

        /// <summary>
        ///     Starts sending out DMX data at a given universe.
        /// </summary>
        /// <param name="universeId">
        ///     The id of the DMX universe to use.
        /// </param>
        /// <param name="dmxChannels">
        ///     The DMX data to send out.
        /// </param>
        /// <param name="startByte">
        ///     The start byte to begin with.
        /// </param>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseTemplateNotFoundException">
        ///     Thrown whenever no DMX universeTemplate exists with the given ID.
        /// </exception>
        /// <exception cref="T:Torverex.Sympholight.Exceptions.EngineIsNotRunningException">
        ///     Thrown whenever the timer is not running.
        /// </exception>
        protected void StartDmxOutAtUniverse(Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte)
        {
            // Mergeable channels let the engine combine this output with other sources. How they
            // are combined is decided by the engine, not here.
            torverex.Dmx.StartDmxOutAtUniverse(universeId, dmxChannels, startByte);
        }

        /// <summary>
        ///     Starts sending out DMX data at a given universe.
        /// </summary>
        /// <param name="universeName">
        ///     The name of the DMX universe to use. 
        /// </param>
        /// <param name="dmxChannels">
        ///     The DMX data to send out.
        /// </param>
        /// <param name="startByte">
        ///     The start byte to begin with.
        /// </param>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseTemplateNotFoundException">
        ///     Thrown whenever no DMX universeTemplate exists with the given name.
        /// </exception>
        /// <exception cref="T:Torverex.Contracts.Exceptions.UniverseInstanceNotFoundException">
        ///     Thrown whenever no universe instance exists for the given DMX universeTemplate name.
        /// </exception>
        /// <exception cref="T:Torverex.Sympholight.Exceptions.EngineIsNotRunningException">
        ///     Thrown whenever the timer is not running.
        /// </exception>
        protected void StartDmxOutAtUniverse(string universeName, DmxMergeableChannel[] dmxChannels, byte startByte)
        {
            // This is the by-name variant of the mergeable overload. It can fail on a missing
            // template or a missing universe instance.
            torverex.Dmx.StartDmxOutAtUniverse(universeName, dmxChannels, startByte);
        }

        /// <summary>
        ///     DMX Out event callback.
        /// </summary>
        /// <param name="sender"> Event sender object. </param>
        /// <param name="e">
        ///     Time (in microseconds) of DMX output, as measured by the Sympholight timer.
        /// </param>
        private void OnDmxOut(object sender, long e)
        {
            // Update LastDmxOutTimeInMicroseconds.
            _lastDmxOutTimeInMicroseconds = e;

            // Trigger next invocation of OnScheduling.
            Trigger();
        }
    }
}
