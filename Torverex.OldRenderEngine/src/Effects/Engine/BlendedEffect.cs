/*
 * Blends the output of a nested render effect onto an incoming value buffer in place, using a
 * blend method and an opacity percentage that both come from content properties. Transform renders
 * the nested prepared effect for the same channel count as the incoming buffer. At full opacity it
 * blends straight into the incoming buffer; at partial opacity it blends onto a copy and lets the
 * subclass Merge that copy back with the fractional opacity. Property changes keep the blend
 * method and opacity fields current between calls.
 */
using System;
using System.Diagnostics;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	internal abstract class BlendedEffect<TPositonType, TValueType> : NestedPositionDependentEffectImpl<TPositonType>, ITransformEffect<TPositonType, TValueType>, IPositionDependentEffect<TPositonType>, IEffect, IRuntimeContentObject
	{
		private readonly ILog _logbook = LogManager.GetLogger("Notify", "Engine");

		private readonly IValueBufferManager<TValueType> _bufferManager;

		private IBlendMethod<TValueType> _blendMethod;

		private float _opacity;

		/// <summary>
		/// Combines top into bottom in place, weighted by the opacity fraction; Transform calls it
		/// only with a fraction above zero that is not 1.
		/// </summary>
		protected abstract void Merge(IValueBuffer<TValueType> bottom, IValueBuffer<TValueType> top, float opacity);

		protected BlendedEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator) : base(owner, type, id, Torverex.Content.Model.BlendedEffect.PropertyNameEffect, designTimeObjectIdentificator)
		{
			_bufferManager = bufferManager;
			_opacity = GetPropertyValue<float, float>(Torverex.Content.Model.BlendedEffect.PropertyOpacity);
		}

		public IValueBuffer<TValueType> Transform(long position, long length, int startChannel, IValueBuffer<TValueType> valuesBuffer)
		{
			// Opacity is stored as a percentage, so 50 becomes 0.5. At zero or below, or with no
			// prepared effect or no blend method, the incoming buffer passes through untouched.
			float num = _opacity / 100f;
			IRenderEffect<TPositonType, TValueType> preparedEffect = (IRenderEffect<TPositonType, TValueType>)PreparedEffect;
			// Reading the field once keeps a single blend method for the whole call, even if a
			// property change replaces the field meanwhile.
			IBlendMethod<TValueType> blendMethod = _blendMethod;
			if (num > 0f && preparedEffect != null && blendMethod != null)
			{
				int length2 = valuesBuffer.Length;
				IValueBuffer<TValueType> valueBuffer = preparedEffect.Render(position, length, startChannel, length2);
				if (valueBuffer != null)
				{
					if (valueBuffer.ReferenceCount != 1)
					{
						_logbook.Debug("Invalid number of references");
					}
					if (valueBuffer.Length != length2)
					{
						_logbook.Debug("Invalid value for renderResult.Length");
					}
					// A rendered buffer of the wrong length is logged above and not blended, but
					// it is still released below.
					if (valueBuffer.Length == length2)
					{
						// float.Epsilon is the smallest positive float, so this branch is taken
						// only when opacity is exactly 100. The blend then writes straight into
						// the incoming buffer.
						if (Math.Abs(num - 1f) < float.Epsilon)
						{
							blendMethod.Blend(valueBuffer, valuesBuffer);
						}
						else
						{
							// For partial opacity the blend goes onto a copy. For example, at 40
							// percent Merge receives 0.4 and mixes the blended copy back into the
							// original.
							IValueBuffer<TValueType> valueBuffer2 = _bufferManager.AllocateBuffer(length2);
							Array.Copy(valuesBuffer.Data, valueBuffer2.Data, length2);
							blendMethod.Blend(valueBuffer, valueBuffer2);
							Merge(valuesBuffer, valueBuffer2, num);
							valueBuffer2.Release();
						}
					}
					valueBuffer.Release();
				}
			}
			// EffectLayerImpl.Render releases its background after Transform, so this extra
			// reference keeps the returned buffer alive, whether or not anything was blended.
			valuesBuffer.AddReference();
			return valuesBuffer;
		}

		Torverex.Content.Model.ContentObjectType IEffect.Type
		{
			get
			{
				return Type;
			}
		}

		protected override void OnHandlePropertyChanged(RuntimeProperty property)
		{
			base.OnHandlePropertyChanged(property);
			if (property.Description.Identifier == Torverex.Content.Model.BlendedEffect.PropertyNameBlendmode)
			{
				_blendMethod = (IBlendMethod<TValueType>)((RuntimeProperty<RuntimeContentObject>)property).Value;
				// The property holds the blend method and lets the previous one go; reading it adds a
				// reference only when ManageReferenceCounterOnValueAccess is set, and only that one is
				// released here.
				if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
				{
					RuntimeContentObject.SafeRelease(_blendMethod);
				}
				return;
			}
			if (property.Description == Torverex.Content.Model.BlendedEffect.PropertyOpacity)
			{
				_opacity = (float)property.Value;
			}
		}
	}
}
