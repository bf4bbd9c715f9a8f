/*
 * Renders a stack of effect layers over a background. Render starts from either the nested
 * background effect's output or a zero-filled buffer. It then passes that buffer through each
 * prepared layer in order; each layer takes ownership of the buffer it receives and returns the
 * next one. OnPrepared adds a frame reference to every layer, pushes changed mapped size and
 * positions to the layers and prepares them, and OnAfterUpdate releases those references.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	internal sealed class LayeredEffectImpl<TPositionType, TValueType> : NestedPositionDependentEffectImpl<TPositionType>, IRenderEffect<TPositionType, TValueType>, IPositionDependentEffect<TPositionType>, IEffect, IRuntimeContentObject
	{
		private readonly IValueBufferManager<TValueType> _bufferManager;

		private bool _isBackgroundEnabled;

		private bool _layerPositionsValid;

		private IList<EffectLayerImpl<TPositionType, TValueType>> _layers;

		private bool _layerSizeValid;

		private IList<EffectLayerImpl<TPositionType, TValueType>> _preparedLayers;

		public LayeredEffectImpl(Guid id, RuntimeContent owner, ContentObjectType type, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator) : base(owner, type, id, LayeredEffect.PropertyNameBackground, designTimeObjectIdentificator)
		{
			_bufferManager = bufferManager;
		}

		public IValueBuffer<TValueType> Render(long position, long length, int startChannel, int channelCount)
		{
			IRenderEffect<TPositionType, TValueType> renderEffect = PreparedEffect as IRenderEffect<TPositionType, TValueType>;
			IValueBuffer<TValueType> valueBuffer;
			// When there is no background effect, or the background is disabled, every channel of
			// a new buffer is set to the default value before the layers run.
			if (renderEffect == null || !_isBackgroundEnabled)
			{
				valueBuffer = _bufferManager.AllocateBuffer(channelCount);
				TValueType[] data = valueBuffer.Data;
				for (int i = 0; i < channelCount; i++)
				{
					data[i] = default(TValueType);
				}
			}
			else
			{
				valueBuffer = renderEffect.Render(position, length, startChannel, channelCount);
			}
			int j = 0;
			// The loop stops early if a layer returns null. It reads _preparedLayers, so
			// OnPrepared must have run for this frame.
			while (j < _preparedLayers.Count && valueBuffer != null)
			{
				valueBuffer = _preparedLayers[j].Render(valueBuffer, position, length, startChannel, channelCount);
				j++;
			}
			return valueBuffer;
		}

		protected override void OnInitializing(DesignTimeContentObject specification)
		{
			base.OnInitializing(specification);
			_isBackgroundEnabled = specification.GetPropertyValue<bool, bool>(LayeredEffect.PropertyIsBackgroundEnabled);
		}

		protected override void OnHandlePropertyChanged(RuntimeProperty property)
		{
			if (property.Description.Identifier == Torverex.Content.Model.LayeredEffect.PropertyNameLayers)
			{
				UpdateLayersFromPropertyValue(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
				return;
			}
			if (property.Description == LayeredEffect.PropertyIsBackgroundEnabled)
			{
				_isBackgroundEnabled = ((RuntimeProperty<bool>)property).Value;
			}
		}

		protected override void OnSizeUpdated()
		{
			// The flags are cleared before the base hook so that the next OnPrepared pushes the
			// new mapped size to every layer.
			_layerSizeValid = false;
			base.OnSizeUpdated();
		}

		protected override void OnPositionsUpdated()
		{
			_layerPositionsValid = false;
			base.OnPositionsUpdated();
		}

		protected override void OnPrepared(long time, long length)
		{
			if (_layers != null)
			{
				for (int i = 0; i < _layers.Count; i++)
				{
					EffectLayerImpl<TPositionType, TValueType> effectLayerImpl = _layers[i];
					// Each layer gets a reference for the frame, which OnAfterUpdate releases.
					effectLayerImpl.AddReference();
					if (!_layerSizeValid)
					{
						effectLayerImpl.UpdateSize(base.MappedSize);
					}
					if (!_layerPositionsValid)
					{
						effectLayerImpl.UpdateTargetPositions(base.MappedPositions);
					}
					effectLayerImpl.Prepare(time, length);
				}
			}
			// The prepared list is kept separately, so a layer list replaced mid-frame does not
			// change what Render and OnAfterUpdate walk.
			_preparedLayers = _layers;
			_layerPositionsValid = true;
			_layerSizeValid = true;
		}

		protected override void OnAfterUpdate()
		{
			if (_preparedLayers != null)
			{
				for (int i = 0; i < _preparedLayers.Count; i++)
				{
					_preparedLayers[i].Release();
				}
				_preparedLayers = null;
			}
			base.OnAfterUpdate();
		}

		private void UpdateLayersFromPropertyValue(IList<RuntimeContentObject> layers)
		{
			if (layers != null)
			{
				int count = layers.Count;
				List<EffectLayerImpl<TPositionType, TValueType>> list = new List<EffectLayerImpl<TPositionType, TValueType>>(count);
				for (int i = 0; i < count; i++)
				{
					EffectLayerImpl<TPositionType, TValueType> effectLayerImpl = layers[i] as EffectLayerImpl<TPositionType, TValueType>;
					if (effectLayerImpl != null)
					{
						list.Add(effectLayerImpl);
						// The reference that came with the property value is released; each layer
						// gains a frame reference in OnPrepared instead.
						effectLayerImpl.Release();
					}
				}
				_layers = list;
				// A new list has not received a size or positions yet, so both are pushed at the
				// next prepare. A null value is ignored and the old layers stay.
				_layerPositionsValid = false;
				_layerSizeValid = false;
			}
		}

		Torverex.Content.Model.ContentObjectType IEffect.Type
		{
			get
			{
				return Type;
			}
		}
	}
}
