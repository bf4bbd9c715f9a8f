using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	/// <summary>
	/// Task that prepares an effect for a time span.
	/// </summary>
	internal sealed class PrepareEffectTask : ITask
	{
		private readonly IEffect _effect;
		private readonly long _length;
		private readonly long _time;

		public PrepareEffectTask(IEffect effect, long time, long length)
		{
			this._effect = effect;
			this._time = time;
			this._length = length;
		}

		/// <summary>
		/// Captures time and length at construction, so queued tasks prepare for the span they were
		/// created with.
		/// </summary>
		public void Run()
		{
			this._effect.Prepare(this._time, this._length);
		}
	}
}
