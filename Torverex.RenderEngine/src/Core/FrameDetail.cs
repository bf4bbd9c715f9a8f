namespace Torverex.RenderEngine.Core
{
	/// <summary>
	/// Module-specific data that one frame carries from rendering to output (one instance a module and frame).
	/// </summary>
	public abstract class FrameDetail
	{
		/// <summary>
		/// Brings the detail up to date before the modules render the frame.
		/// </summary>
		public virtual void Update()
		{
		}
	}
}
