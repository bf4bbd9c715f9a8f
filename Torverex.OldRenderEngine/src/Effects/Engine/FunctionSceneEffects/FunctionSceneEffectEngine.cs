/*
 * Maps each position of an effect onto an index into a content scene's value array and copies the
 * matching scene values into output buffers. Three events only mark the map invalid: new
 * positions, a swapped scene property, or a Changed event from the scene. Prepare rebuilds the map
 * under _syncRoot, using TryCreateMap if it succeeds and an index-for-index default map if not.
 * ApplyEffect copies the map and value references under the same lock and fills the buffer outside
 * it, so Prepare must run after any change before ApplyEffect returns true again.
 */
using System;

using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.Scenes;

namespace Torverex.OldRenderEngine.Effects.Engine.FunctionSceneEffects
{
	/// <summary>
	/// Base class for effects that map the values of a content scene onto positions.
	/// </summary>
	/// <typeparam name="TPositionType">The type of position.</typeparam>
	/// <typeparam name="TValueType">The type of value.</typeparam>
	internal abstract class FunctionSceneEffectEngine<TPositionType, TValueType> : MappingEffect<TPositionType, TValueType>
	{
		/// <summary>
		/// Guards _map, _mapValid, _scene and _positions, which the render path, property changes
		/// and scene events all touch.
		/// </summary>
		private readonly object _syncRoot;
		private readonly TValueType _defaultValue;
		/// <summary>
		/// Entry i holds the scene value index for position i; negative or too-large entries make
		/// ApplyEffect write _defaultValue.
		/// </summary>
		private int[] _map;
		/// <summary>
		/// Cleared by every input change and set only by Prepare; while false, ApplyEffect writes
		/// nothing and returns false.
		/// </summary>
		private bool _mapValid;
		protected ContentScene<TValueType> _scene;
		private TPositionType[] _positions;

		protected abstract bool TryCreateMap(TPositionType[] positions, out int[] map);

		protected FunctionSceneEffectEngine(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator) : base(owner, type, id, bufferManager, designTimeObjectIdentificator)
		{
			this._syncRoot = new object();
		}

		/// <summary>
		/// If TryCreateMap fails and positions are null, _map keeps its earlier contents but is
		/// still marked valid; ApplyEffect then refuses to run because _positions is null.
		/// </summary>
		public override void Prepare(long time, long length)
		{
			base.Prepare(time, length);
			lock (this._syncRoot)
			{
				if (!this._mapValid)
				{
					int[] map;
					if (this.TryCreateMap(this._positions, out map))
					{
						this._map = map;
					}
					else if (this._positions != null)
					{
						this.CreateDefaultMap(this._positions, out map);
						this._map = map;
					}
					this._mapValid = true;
				}
			}
		}

		protected override void OnInitializing(DesignTimeContentObject specification)
		{
			base.OnInitializing(specification);
			if (this._scene != null)
			{
				// Unhooks the old scene first so that a replaced scene can no longer invalidate
				// this map.
				this._scene.Changed -= this.OnSceneChanged;
			}
			this._scene = this.FindPropertyByIdentifier(SceneEffect.PropertyNameScene).Value as ContentScene<TValueType>;
			this._mapValid = false;
			if (this._scene != null)
			{
				this._scene.Changed += this.OnSceneChanged;
			}
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			if (property.Description.Identifier == SceneEffect.PropertyNameScene)
			{
				if (this._scene != null)
				{
					this._scene.Changed -= this.OnSceneChanged;
				}
				lock (this._syncRoot)
				{
					this._scene = property.Value as ContentScene<TValueType>;
					this._mapValid = false;
				}
				if (this._scene != null)
				{
					this._scene.Changed += this.OnSceneChanged;
				}
			}
		}

		protected override void SetPositions(TPositionType[] positions)
		{
			base.SetPositions(positions);
			lock (this._syncRoot)
			{
				this._positions = positions;
				this._mapValid = false;
			}
		}

		/// <summary>
		/// With a map of length 10, start 6 and a buffer of length 8, n = min(4, 8) = 4, so
		/// data[0..3] come from map[6..9] and data[4..7] stay untouched; a map entry of 5 against 3
		/// scene values writes _defaultValue.
		/// </summary>
		protected override bool ApplyEffect(long seed, long time, int start, IValueBuffer<TValueType> buffer)
		{
			int[] map;
			TValueType[] values;
			lock (this._syncRoot)
			{
				if (!this._mapValid || this._scene == null || this._positions == null || this._scene.Values == null)
				{
					return false;
				}
				map = this._map;
				values = this._scene.Values;
			}

			int valueCount = values.Length;
			TValueType[] data = buffer.Data;
			for (int i = 0, n = Math.Min(map.Length - start, buffer.Length); i < n; i++)
			{
				int index = map[i + start];
				if (index >= 0 && index < valueCount)
				{
					data[i] = values[index];
				}
				else
				{
					data[i] = this._defaultValue;
				}
			}
			return true;
		}

		private void OnSceneChanged(object sender, EventArgs e)
		{
			lock (this._syncRoot)
			{
				this._mapValid = false;
			}
		}

		/// <summary>
		/// Builds an identity map up to the shorter length and -1 for positions beyond the scene's
		/// values. With 3 values and 5 positions it gives [0, 1, 2, -1, -1]; with 5 values and 3
		/// positions it gives [0, 1, 2]; with no scene every entry is -1.
		/// </summary>
		private void CreateDefaultMap(TPositionType[] positions, out int[] map)
		{
			int valueCount = (this._scene != null && this._scene.Values != null) ? this._scene.Values.Length : 0;
			map = new int[positions.Length];
			for (int i = Math.Min(valueCount, positions.Length) - 1; i >= 0; i--)
			{
				map[i] = i;
			}
			for (int i = valueCount; i < positions.Length; i++)
			{
				map[i] = -1;
			}
		}
	}
}
