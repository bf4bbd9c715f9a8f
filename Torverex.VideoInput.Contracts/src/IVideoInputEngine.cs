using System;

namespace Torverex.VideoInput.Contracts
{
    /// <summary>
    /// Engine that detects the video sources of the system and publishes them as live devices.
    /// </summary>
    public interface IVideoInputEngine : IDisposable
    {
        /// <summary>
        /// Gets whether the engine is running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Starts the engine.
        /// </summary>
        /// <returns><c>true</c> if the engine runs afterwards; otherwise <c>false</c>.</returns>
        bool Start();

        /// <summary>
        /// Stops the engine.
        /// </summary>
        void Stop();
    }
}
