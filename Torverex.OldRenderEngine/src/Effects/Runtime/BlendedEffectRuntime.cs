/*
 * Renders the prepared foreground effect and mixes it into the buffer it is given, using a blend
 * mode and an opacity from properties; derived classes supply only the partial-opacity mix. Render
 * always returns the incoming buffer with one added reference, blended or not, so a zero opacity
 * or a missing effect or blend mode passes it through unchanged.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Runtime
{
	internal abstract class BlendedEffectRuntime<TPositionType, TValueType> : PositionDependentEffectBase<TPositionType>, ILayerEffect<TPositionType, TValueType>, IPositionDependentEffect<TPositionType>, IEffect
	{
		private readonly IValueBufferManager<TValueType> m_bufferManager;
		private readonly ILog m_log;
		private BlendModeRuntime<TValueType> m_blendMode;
		/// <summary>
		/// Render divides this by 100, so 100 means full strength and 0 or less skips blending.
		/// </summary>
		private float m_opacity;
		protected abstract void Blend(IValueBuffer<TValueType> back, IValueBuffer<TValueType> fore, float opacity);
		
		public IValueBuffer<TValueType> Render(long position, long length, int startChannel, IValueBuffer<TValueType> result)
		{
			float normalizedOpacity = m_opacity / 100f;

			// Locals keep the checks and the calls below on the same objects if the fields change
			// meanwhile.
			IRenderEffect<TPositionType, TValueType> foreEffect = (IRenderEffect<TPositionType, TValueType>)PreparedEffect;
			BlendModeRuntime<TValueType> blendMode = m_blendMode;

			if (normalizedOpacity > 0 && foreEffect != null && blendMode != null)
			{
				int length2 = result.Length;

				IValueBuffer<TValueType> fore = foreEffect.Render(position, length, startChannel, length2);

				if (fore != null)
				{
					if (fore.ReferenceCount != 1)
					{
						m_log.Debug("Unreleased foreground buffer detected.");
					}

					if (fore.Length != length2)
					{
						m_log.Debug("Different buffer lengths detected.");
					}

					// On a length mismatch, which is only logged above, blending is skipped but
					// the foreground is still released.
					if (fore.Length == length2)
					{
						if (Math.Abs(normalizedOpacity - 1) < float.Epsilon)
						{
							blendMode.Blend(fore, result);
						}
						else
						{
							// Partial opacity, e.g. 75 giving 0.75: the blend mode works on a copy
							// of result, then Blend gets result as back and that copy as fore, and
							// the mixed values end in result, which is returned while the copy is
							// released.
							IValueBuffer<TValueType> back = m_bufferManager.AllocateBuffer(length2);
							Array.Copy(result.Data, back.Data, length2);

							blendMode.Blend(fore, back);
							Blend(result, back, normalizedOpacity);

							back.Release();
						}
					}

					fore.Release();
				}
			}

			result.AddReference();
			return result;
		}
		
		protected override void OnEffectPropertyChanged(RuntimeProperty property)
		{
			base.OnEffectPropertyChanged(property);

			if (property.Description.Identifier == BlendedEffect.PropertyNameBlendmode)
			{
				m_blendMode = (BlendModeRuntime<TValueType>)((RuntimeProperty<RuntimeContentObject>)property).Value;

				// The property holds the blend mode and lets the previous one go; reading it adds a
				// reference only when ManageReferenceCounterOnValueAccess is set, and only that one is
				// released here.
				if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
				{
					RuntimeContentObject.SafeRelease(m_blendMode);
				}
			}
			else if (property.Description == BlendedEffect.PropertyOpacity)
			{
				m_opacity = (float)property.Value;
			}
		}

		ContentObjectType IEffect.Type
		{
			get { return base.Type; }
		}
	}
}
