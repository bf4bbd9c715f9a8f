namespace Torverex.Contracts.Internal
{
	/// <summary>
	/// This interface describes the behavior of a component that is able to start and stop render engines.
	/// </summary>
	public interface IRenderEngineManagement
	{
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
	}
}
