using System;
using Torverex.Contracts.Dmx;

namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Describes a component that merges channel data into DMX universes.
    /// </summary>
    public interface IDmxUniverseMerger
    {
        /// <summary>
        /// Gets the available DMX universes.
        /// </summary>
        IDmxUniverse[] Universes { get; }

        /// <summary>
        /// The long argument carries a value supplied by the merger when output has been merged.
        /// </summary>
        event EventHandler<long> DmxOutputMerged;

        event EventHandler DmxUniverseChanged;

        /// <summary>
        /// Overloads address a universe by id or by name; channel data and start byte go together
        /// per call.
        /// </summary>
        void StartMergeUniverse( Guid universeId, byte[] dmxChannels, byte startByte );

        void StartMergeUniverse( string universeName, byte[] dmxChannels, byte startByte );

        void StartMergeUniverse( Guid universeId, DmxMergeableChannel[] dmxChannels, byte startByte );

        void StartMergeUniverse( string universeName, DmxMergeableChannel[] dmxChannels, byte startByte );

        /// <summary>
        /// Ends a merge begun by the matching StartMergeUniverse overload.
        /// </summary>
        void StopMergeUniverse( Guid universeId );

        void StopMergeUniverse( string universeName );

        /// <summary>
        /// Resolves a universe name to the id used by the Guid-based overloads.
        /// </summary>
        Guid GetUniverseIdByUniverseName( string universeName );
    }
}
