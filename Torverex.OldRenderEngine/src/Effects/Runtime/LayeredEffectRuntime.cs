/*
 * Builds an effect from an optional background effect and an ordered list of layers. OnPreparing
 * adds a reference to each layer, pushes the mapped size and target positions to them when those
 * changed, and prepares each for the time; Render then starts from the background's output, or a
 * buffer of default values, and runs it through the prepared layers. OnPreparedUnloaded releases
 * the prepared layers again.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;

namespace Torverex.OldRenderEngine.Effects.Runtime
{
	internal sealed class LayeredEffectRuntime<TPositionType, TValueType> : PositionDependentEffectBase<TPositionType>, IRenderEffect<TPositionType, TValueType>, IPositionDependentEffect<TPositionType>, IEffect
	{
		private readonly IValueBufferManager<TValueType> m_bufferManager;

		private bool m_backgroundEnabled;

		private IList<EffectLayerRuntime<TPositionType, TValueType>> m_layers;

		/// <summary>
		/// Cleared on size, target-position or layer-list changes; OnPreparing then pushes the
		/// mapped values to every layer once and sets them again.
		/// </summary>
		private bool m_hasTargetPositions;
		private bool m_hasSize;
		private IList<EffectLayerRuntime<TPositionType, TValueType>> m_preparedLayers;

		public LayeredEffectRuntime(Guid id, RuntimeContent owner, ContentObjectType type, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator) : base(owner, type, id, LayeredEffect.PropertyNameBackground, designTimeObjectIdentificator)
		{
			m_bufferManager = bufferManager;
		}

		public IValueBuffer<TValueType> Render(long position, long length, int startChannel, int channelCount)
		{
			IValueBuffer<TValueType> result;

			IRenderEffect<TPositionType, TValueType> backgroundEffect = PreparedEffect as IRenderEffect<TPositionType, TValueType>;
			// Without a background effect, or with the background disabled, the layers start from
			// a new buffer of channelCount default values.
			if (backgroundEffect == null || !m_backgroundEnabled)
			{
				result = m_bufferManager.AllocateBuffer(channelCount);
				TValueType[] data = result.Data;
				for (int index = 0; index < channelCount; ++index)
				{
					data[index] = default(TValueType);
				}
			}
			else
			{
				result = backgroundEffect.Render(position, length, startChannel, channelCount);
			}

			// Stops as soon as a layer yields null; each layer's return value becomes the result
			// passed to the next layer.
			for (int index = 0; index < m_preparedLayers.Count && result != null; ++index)
			{
				// m_preparedLayers comes from OnPreparing and is read without a null check, so
				// Render needs a prior prepare with a layer list set.
				result = m_preparedLayers[index].Render(result, position, length, startChannel, channelCount);
			}

			return result;
		}

		protected override void OnInitializing(DesignTimeContentObject specification)
		{
			base.OnInitializing(specification);

			// Reads the initial background switch from the design-time object; later changes
			// arrive through OnEffectPropertyChanged.
			m_backgroundEnabled = specification.GetPropertyValue(LayeredEffect.PropertyIsBackgroundEnabled);
		}

		protected override void OnEffectPropertyChanged(RuntimeProperty property)
		{
			if (property.Description.Identifier == LayeredEffect.PropertyNameLayers)
			{
				ExtractLayers(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
			}
			else if (property.Description == LayeredEffect.PropertyIsBackgroundEnabled)
			{
				m_backgroundEnabled = ((RuntimeProperty<bool>)property).Value;
			}
		}

		protected override void OnSizeChanged(TPositionType size)
		{
			m_hasSize = false;

			base.OnSizeChanged(size);
		}

		protected override void OnTargetPositionsChanged(TPositionType[] targetPositions)
		{
			m_hasTargetPositions = false;

			base.OnTargetPositionsChanged(targetPositions);
		}

		protected override void OnPreparing(long time, long length)
		{
			if (m_layers != null)
			{
				for (int index = 0; index < m_layers.Count; ++index)
				{
					EffectLayerRuntime<TPositionType, TValueType> layer = m_layers[index];

					// The reference taken here for each layer is released in OnPreparedUnloaded.
					layer.AddReference();

					if (!m_hasSize)
					{
						layer.SetSize(MappedSize);
					}

					if (!m_hasTargetPositions)
					{
						layer.SetTargetPositions(MappedPositions);
					}

					layer.Prepare(time, length);
				}
			}

			// The prepared list is kept apart, so a later ExtractLayers swapping m_layers does not
			// change which layers OnPreparedUnloaded releases.
			m_preparedLayers = m_layers;

			m_hasTargetPositions = true;
			m_hasSize = true;
		}

		protected override void OnPreparedUnloaded()
		{
			if (m_preparedLayers != null)
			{
				for (int index = 0; index < m_preparedLayers.Count; ++index)
				{
					m_preparedLayers[index].Release();
				}

				m_preparedLayers = null;
			}

			base.OnPreparedUnloaded();
		}

		private void ExtractLayers(IList<RuntimeContentObject> content)
		{
			if (content != null)
			{
				int count = content.Count;
				List<EffectLayerRuntime<TPositionType, TValueType>> layers = new List<EffectLayerRuntime<TPositionType, TValueType>>(count);
				for (int index = 0; index < count; ++index)
				{
					// Entries that are not layers of these types are skipped; a null list leaves
					// the current layers and flags untouched.
					EffectLayerRuntime<TPositionType, TValueType> layer = content[index] as EffectLayerRuntime<TPositionType, TValueType>;
					if (layer != null)
					{
						layers.Add(layer);

						layer.Release();
					}
				}

				m_layers = layers;
				m_hasTargetPositions = false;
				m_hasSize = false;
			}
		}

		ContentObjectType IEffect.Type
		{
			get { return base.Type; }
		}
	}
}
