/*
 * Runs one effect within a time window of a layered effect, with start, length and enabled flag
 * taken from properties. Prepare turns the absolute time into a window position, makes the effect
 * active only inside the window, updates animations and prepares it; Render then passes the
 * incoming buffer through the active effect. Size and target positions are cached for effects
 * assigned later, all under one lock.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;

namespace Torverex.OldRenderEngine.Effects.Runtime
{
	internal sealed class EffectLayerRuntime<TPositionType, TValueType> : RuntimeContentObject
	{
		/// <summary>
		/// Shared empty array so m_animations is never null and the animation loop needs no check.
		/// </summary>
		private readonly PropertyAnimationRuntime[] m_noAnimations = new PropertyAnimationRuntime[0];
		private readonly object m_lock;

		private PropertyAnimationRuntime[] m_animations;
		private ILayerEffect<TPositionType, TValueType> m_effect;

		private bool m_enabled;

		/// <summary>
		/// Holds the layer's length: both the constructor and OnPropertyChanged fill it from the
		/// length property.
		/// </summary>
		private long m_timePosition;

		private TPositionType[] m_targetPositions;
		private bool m_hasTargetPositions;

		private ILayerEffect<TPositionType, TValueType> m_activeEffect;
		private long m_activePosition;
		private long m_activeLength;

		private TPositionType m_size;
		private bool m_hasSize; private long m_start;

		public EffectLayerRuntime(RuntimeContent owner, Guid id, ContentObjectType type, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
		{
			m_animations = m_noAnimations;
			m_lock = new object();
			m_start = GetPropertyValue(EffectLayer.PropertyStart);
			m_timePosition = GetPropertyValue(EffectLayer.PropertyLength);
			m_enabled = GetPropertyValue(EffectLayer.PropertyIsEnabled);
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);

			lock (m_lock)
			{
				if (property.Description == EffectLayer.PropertyStart)
				{
					m_start = ((RuntimeProperty<long>)property).Value;
				}
				else if (property.Description == EffectLayer.PropertyLength)
				{
					m_timePosition = ((RuntimeProperty<long>) property).Value;
				}
				else if (property.Description == EffectLayer.PropertyIsEnabled)
				{
					m_enabled = ((RuntimeProperty<bool>)property).Value;
				}
				else if (property.Description == PropertyAnimator.PropertyAnimations)
				{
					// Non-animation entries are dropped; a null or empty list resets to the shared
					// empty array.
					m_animations = ExtractPropertyAnimations(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
				}
				else if (property.Description.Identifier == EffectLayer.PropertyNameEffect)
				{
					// A value that is not a layer effect of these types arrives as null and clears
					// the effect.
					ExtractEffect(property.Value as ILayerEffect<TPositionType, TValueType>);
				}
			}
		}

		internal void SetSize(TPositionType size)
		{
			lock (m_lock)
			{
				m_size = size;
				m_hasSize = true;

				IPositionDependentEffect<TPositionType> positionDependentEffect = m_effect;
				if (positionDependentEffect != null)
				{
					positionDependentEffect.UpdateSize(size);
				}
			}
		}

		internal void SetTargetPositions(TPositionType[] targetPositions)
		{
			lock (m_lock)
			{
				m_targetPositions = targetPositions;
				m_hasTargetPositions = true;

				IPositionDependentEffect<TPositionType> positionDependentEffect = m_effect;
				if (positionDependentEffect != null)
				{
					positionDependentEffect.UpdateTargetPositions(targetPositions);
				}
			}
		}

		internal void Prepare(long time, long length)
		{
			lock (m_lock)
			{
				m_activeEffect = null;

				if (m_effect != null)
				{
					// Example: start 1000, length 500; time 1200 gives position 200 and the layer
					// is active, while time 1500 gives 500 and time 900 gives -100, both inactive.
					m_activePosition = time - m_start;
					m_activeLength = m_timePosition;

					if (m_activePosition >= 0 && m_activePosition < m_activeLength)
					{
						m_activeEffect = m_effect;
						// Animations move to the window position before the effect's own Prepare
						// runs; UpdateAnimations takes the same lock again, which the same thread
						// may do.
						UpdateAnimations();

						((IEffect)m_activeEffect).Prepare(m_activePosition, m_activeLength);
					}
				}
			}
		}

		internal IValueBuffer<TValueType> Render(IValueBuffer<TValueType> effectResult, long position, long length, int startChannel, int channelCount)
		{
			// A disabled or inactive layer hands the caller's buffer back as is, with its
			// reference count unchanged.
			if (!m_enabled || m_activeEffect == null)
			{
				return effectResult;
			}

			try
			{
				return m_activeEffect.Render(m_activePosition, m_activeLength, startChannel, effectResult);
			}
			finally
			{
				// The caller's reference is released here; the blended effect adds one to the
				// buffer it returns, which balances it.
				effectResult.Release();
			}
		}

		private void ExtractEffect(ILayerEffect<TPositionType, TValueType> effect)
		{
			lock (m_lock)
			{
				m_effect = effect;

				if (m_effect != null)
				{
					m_effect.Release();
					// Cached size and target positions are replayed so an effect assigned after
					// the setters ran starts with the same values.
					if (m_hasSize)
					{
						m_effect.UpdateSize(m_size);
					}

					if (m_hasTargetPositions)
					{
						m_effect.UpdateTargetPositions(m_targetPositions);
					}
				}
			}
		}

		private void UpdateAnimations()
		{
			lock (m_lock)
			{
				if (m_activeEffect != null)
				{
					for (int index = 0; index < m_animations.Length; ++index)
					{
						m_animations[index].UpdateTarget(m_activePosition);
					}
				}
			}
		}

		private PropertyAnimationRuntime[] ExtractPropertyAnimations(IList<RuntimeContentObject> animationsList)
		{
			if (animationsList != null)
			{
				int animationCount = animationsList.Count;

				if (animationCount > 0)
				{
					List<PropertyAnimationRuntime> animations = new List<PropertyAnimationRuntime>(animationCount);

					for (int index = 0; index < animationCount; ++index)
					{
						PropertyAnimationRuntime animation = animationsList[index] as PropertyAnimationRuntime;
						if (animation != null)
						{
							animations.Add(animation);
						}
					}

					return animations.ToArray();
				}
			}

			return m_noAnimations;
		}
	}
}
