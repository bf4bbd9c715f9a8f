namespace Torverex.RenderEngine.Core
{
	/// <summary>
	/// Render engine module interface (all modules derive from this).
	/// </summary>
	public interface IEngineModule
	{
		/// <summary>
		/// Return the module name.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Initialize the module.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Deinitialize the module.
		/// </summary>
		void Deinitialize();

		/// <summary>
		/// Create an instance of the module's FrameDetail class.
		/// </summary>
		FrameDetail CreateFrameDetail();

		/// <summary>
		/// Initialize module-specific frame state information.
		/// </summary>
		/// <param name="state">The state object.</param>
		void InitializeFrameState(FrameState state);

		/// <summary>
		/// Render a module-specific frame.
		/// </summary>
		/// <param name="state">The state object.</param>
		void RenderFrame(FrameState state);

		/// <summary>
		/// Render a module's output data.
		/// </summary>
		/// <param name="state">The state object.</param>
		void RenderOutput(FrameState state);

		/// <summary>
		/// Dispatch the prepared and rendered frame.
		/// </summary>
		/// <param name="absoluteOutputTime">Current expected render engine absolute time.</param>
		/// <param name="state">The state object.</param>
		void DispatchOutput(long absoluteOutputTime, FrameState state);
	}
}
