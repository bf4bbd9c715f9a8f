using Torverex.Contracts.Internal.Devices;

namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// ENet interface used by the render engine to be able to connect to the SYMPHOLIGHT Distributed Lighting System.
	/// </summary>
    public interface ILiveEngineENetInterface 
    {
        /// <summary>
        /// Identifies the engine joining or leaving the system.
        /// </summary>
        IEngineInstanceId EngineId { get; }

        /// <summary>
        /// Device configuration of this engine.
        /// </summary>
        IDeviceConfiguration Configuration { get; }
    }
}
