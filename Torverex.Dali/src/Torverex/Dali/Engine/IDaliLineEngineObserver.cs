using System;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Observer of a DALI line engine.
	/// </summary>
	public interface IDaliLineEngineObserver
	{
		/// <summary>
		/// Sends a DALI frame of the given line to the controller.
		/// </summary>
		/// <param name="lineId"></param>
		/// <param name="commandFrame"></param>
		void OnSendDaliFrameToController(Guid lineId, IDaliCommandFrame commandFrame);
	}
}
