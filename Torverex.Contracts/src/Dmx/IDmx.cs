using System;

namespace Torverex.Contracts.Dmx
{
    /// <summary>
    /// Offers two ways to output DMX: scheduler jobs from CreateDmxOutJob, and the direct
    /// StartDmxOutAtUniverse calls marked Obsolete. By their attribute messages, direct output
    /// still works, but any scheduler DMX output job overrides it. Do not expect direct data to win
    /// on a universe that a scheduler job also drives.
    /// </summary>
    public interface IDmx
    {
        /// <summary>
        /// GetUniverseIdByUniverseName turns a universe name into the Guid that the Guid overloads
        /// and the scheduler need.
        /// </summary>
        IDmxUniverse[] Universes { get; }

        /// <summary>
        /// The returned job is IDisposable through IDmxOutActionSchedulerJob; dispose it when done.
        /// </summary>
        IDmxOutActionSchedulerJob CreateDmxOutJob(string name);

        /// <param name="dmxChannels">The array must at least contain 512 elements.</param>
        [Obsolete("Although this function is not deprecated, you should use IDmxScheduler instead. This interface provides more flexibility and error handling. This function will still work but will be overidden by any scheduler DMX output job.")]
        void StartDmxOutAtUniverse(Guid universeId, byte[] dmxChannels, byte startByte);
        /// <param name="dmxChannels">The array must at least contain 512 elements.</param>
        [Obsolete("Although this function is not deprecated, you should use IDmxScheduler instead. This interface provides more flexibility and error handling. This function will still work but will be overidden by any scheduler DMX output job.")]
        void StartDmxOutAtUniverse(string universeName, byte[] dmxChannels, byte startByte);

        /// <param name="dmxChannels">The array must at least contain 512 elements.</param>
        [Obsolete("Although this function is not deprecated, you should use IDmxScheduler instead. This interface provides more flexibility and error handling. This function will still work but will be overidden by any scheduler DMX output job.")]
        void StartDmxOutAtUniverse(Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte);
        /// <param name="dmxChannels">The array must at least contain 512 elements.</param>
        [Obsolete("Although this function is not deprecated, you should use IDmxScheduler instead. This interface provides more flexibility and error handling. This function will still work but will be overidden by any scheduler DMX output job.")]
        void StartDmxOutAtUniverse(string universeName, DmxMergeableChannel[] dmxChannels, byte startByte);

        /// <summary>
        /// Per the attribute message, stopping output for a universe not created via configuration
        /// is handled only by the scheduler.
        /// </summary>
        [Obsolete("Although this function is not deprecated, you should use IDmxScheduler instead. This interface provides more flexibility and error handling (i.e. stopping DMX output for a universe not created via Symphonyte.config).")]
        void StopDmxOutAtUniverse(Guid universeId);
        [Obsolete("Although this function is not deprecated, you should use IDmxScheduler instead. This interface provides more flexibility and error handling (i.e. stopping DMX output for a universe not created via Symphonyte.config).")]
        void StopDmxOutAtUniverse(string universeName);

        /// <summary>Returns the GUID associated with the requested DMX universe.</summary>
        /// <remarks>The method can also be used when DMXView.exe is not running so that you'll get a valid GUID to use with the scheduler.</remarks>
        Guid GetUniverseIdByUniverseName(string universeName);
    }
}
