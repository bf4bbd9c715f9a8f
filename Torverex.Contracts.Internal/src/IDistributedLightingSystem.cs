using System.Collections.Generic;

namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// Interface for the highest level of technical manipulation in the SYMPHOLIGHT Distributed Lighting System.
	/// For example, a complete SYMPHOLIGHT Distributed Lighting System may consist of several SYMPHOLIGHT Distributed Lighting System -
	/// so-called engine instances (= physical lighting control unit), which all communicate with the ONE DataHub instance.
	/// Host-related manipulation may be done here. The SYMPHOLIGHT Distributed Lighting System implementing this interface can be manipulated
	/// via IValueChannel implementation for simple management commands, for example.
	/// </summary>
	/// <remarks>
	/// However, the implementation of the interface eventually comes from the SYMPHOLIGHT BACKEND service
	/// and is transparently bridged through the SYMPHOLIGHT DESIGNER process.
	/// </remarks>
	public interface IDistributedLightingSystem
	{
		/// <summary>
		/// Adds a render engine to the SYMPHOLIGHT Distributed Lighting System using the given ENet interface object.
		/// </summary>
		/// <param name="liveRenderEngine">The render engine to add.</param>
		void AddLiveRenderEngine(ILiveEngineENetInterface liveRenderEngine);

		/// <summary>
		/// Removes a render engine from the SYMPHOLIGHT Distributed Lighting System via the given ENet interface object. 
		/// </summary>
		/// <param name="liveRenderEngine">The render engine to remove.</param>
		void RemoveLiveRenderEngine(ILiveEngineENetInterface liveRenderEngine);

		/// <summary>
		/// Starts the DataHub instance.
		/// </summary>
		/// <returns>
		/// True if the DataHub instance has been started successfully, false otherwise.
		/// </returns>
		bool StartDatabase();

		/// <summary>
		/// Stops the DataHub instance.
		/// </summary>
		/// <returns>
		/// True if the DataHub instance has been stopped successfully, false otherwise.
		/// </returns>
		bool StopDatabase();

		/// <summary>
		/// Starts the RenderingEngine process.
		/// </summary>
		/// <returns>
		/// True if the RenderEngine process has been started successfully, false otherwise.
		/// </returns>
		bool StartRenderEngine();

		/// <summary>
		/// Stops the RenderingEngine process.
		/// </summary>
		/// <returns>
		/// True if the RenderEngine process has been stopped successfully, false otherwise.
		/// </returns>
		bool StopRenderEngine();

		/// <summary>
		/// Resets the error state for all engine instances that are part of the SYMPHOLIGHT Distributed Lighting System.
		/// </summary>
		void ResetErrorState();

		/// <summary>
		/// Resets the error state for the specified engine instance.
		/// </summary>
		/// <param name="engineInstanceId">Identifier of the engine whose error state should be reset.</param>
		void ResetErrorState( IEngineInstanceId engineInstanceId );

		/// <summary>
		/// The EngineInstanceIds of all engines that are part of the SYMPHOLIGHT Distributed Lighting System.
		/// </summary>
		IList<IEngineInstanceId> EngineInstances { get; }

		/// <summary>
		/// Ask for the engine configuration for a specific engine.
		/// </summary>
		/// <param name="engineInstanceId">of engine to get engine config for.</param>
		/// <returns>The EngineConfiguration of the specified engine.</returns>
		KeyValueStore.IEngineConfiguration GetEngineConfiguration( IEngineInstanceId engineInstanceId );
	}
}
