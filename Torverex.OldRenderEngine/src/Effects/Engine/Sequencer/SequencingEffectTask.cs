using System;
using System.Linq;

using Torverex.Base;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Usages.Engine.Detail.Positions2D;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
	/// <summary>
	/// Task that applies an effect to a part of a device buffer and blends the result into it.
	/// </summary>
	/// <typeparam name="TPositionType">The type of position of the applied effect.</typeparam>
	/// <typeparam name="Tvalue">The type of value.</typeparam>
	internal sealed class SequencingEffectTask<TPositionType, Tvalue> : ITask
	{
		private readonly SequencingEffect<Tvalue> _effect;
		private readonly IPositionEffect<TPositionType, Tvalue> _innerEffect;
		private readonly long _seed;
		private readonly long _time;
		private readonly int _length;
		private readonly int _start;
		private readonly Tvalue[] _deviceBuffer;
		private readonly int[] _map;
		private readonly float _blend;

		public SequencingEffectTask(SequencingEffect<Tvalue> effect, IPositionEffect<TPositionType, Tvalue> innerEffect, long seed, long time, int start, int length, Tvalue[] deviceBuffer, int[] map, float blend)
		{
			this._effect = effect;
			this._innerEffect = innerEffect;
			this._seed = seed;
			this._time = time;
			this._length = length;
			this._start = start;
			this._deviceBuffer = deviceBuffer;
			this._map = map;
			this._blend = blend;
		}

		public void Run()
		{
			if (this._innerEffect != null)
			{
				int workLength = this._length;
				int workStart = this._start;

				// extract buffer.
				IValueBuffer<Tvalue> byteBuffer = this._effect.BufferManager.AllocateBuffer(workLength);
				int[] map = this._map;
				Tvalue[] sbuffer = this._deviceBuffer;
				Tvalue[] tbuffer = byteBuffer.Data;

				// get the relevant piece from the channel.
				for (int i = 0; i < workLength; i++)
				{
					// map translates slice positions to device buffer indices, so map must hold at
					// least start + length entries.
					tbuffer[i] = sbuffer[map[i + workStart]];
				}

				IValueBuffer<Tvalue> origBuffer = null;
				// A copy of the untouched values is kept only when blend is not 1, because a full
				// blend just overwrites with the effect output.
				if (Math.Abs(_blend - 1) > double.Epsilon)
				{
					origBuffer = this._effect.BufferManager.AllocateBuffer(workLength);
					Array.Copy(byteBuffer.Data, origBuffer.Data, workLength);
				}

				// execute our transformation;
				IValueBuffer<Tvalue> result = this._innerEffect.Apply(this._seed, this._time, workStart, byteBuffer);

				// release our buffer
				byteBuffer.Release();

				if ((result != null) && (Math.Abs(_blend - 1) > double.Epsilon))
				{
					// Blend writes the mix into its second argument, so origBuffer becomes the
					// result and the effect's own buffer is released.
					_effect.Blend(result, origBuffer, _blend);
					result.Release();
					result = origBuffer;
				}

				// write result to result buffer.
				if (result != null)
				{
					Tvalue[] edata = result.Data;
					for (int i = 0; i < workLength; i++)
					{
						// Writes back through the same map, so only the mapped device slots
						// change.
						sbuffer[map[i + workStart]] = edata[i];
					}
					result.Release();
				}
			}
		}
	}
}
