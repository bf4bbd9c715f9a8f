/*
 * One layer of a layered effect, holding a transform effect, a start and length on the timeline,
 * an enabled flag and property animations. Property changes, size and position updates and Prepare
 * all run under one lock. Size and positions are cached so that a newly assigned effect receives
 * them at once. For each frame, Prepare makes the global position relative to the layer start,
 * decides whether the layer is active, animates properties and prepares the effect. Render then
 * passes the background buffer through the prepared effect, or returns it unchanged.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine
{
	internal sealed class EffectLayerImpl<TPositionType, TValueType> : RuntimeContentObject
	{
		/// <summary>
		/// A shared empty array keeps _animations from ever being null, so loops over it need no
		/// null check.
		/// </summary>
		private readonly PropertyAnimationImpl[] _emptyAnimations = new PropertyAnimationImpl[0];

		private PropertyAnimationImpl[] _animations;

		private ITransformEffect<TPositionType, TValueType> _effect;

		private readonly object _access = new object();

		private bool _isEnabled;

		private long _length;

		private TPositionType[] _positions;

		/// <summary>
		/// _sizeValid and _positionsValid record whether a size or position set has been received
		/// at all, so UpdateEffect forwards only values that were actually set.
		/// </summary>
		private bool _positionsValid;

		private ITransformEffect<TPositionType, TValueType> _preparedEffect;

		private long _preparedLength;

		private long _preparedPosition;

		private TPositionType _size;

		private bool _sizeValid;

		private long _start;

		public EffectLayerImpl(RuntimeContent runtimeContent, Guid id, ContentObjectType type, object designTimeObjectIdentificator) : base(runtimeContent, type, id, designTimeObjectIdentificator)
		{
			_animations = _emptyAnimations;
			_start = base.GetPropertyValue<long, long>(EffectLayer.PropertyStart);
			_length = base.GetPropertyValue<long, long>(EffectLayer.PropertyLength);
			_isEnabled = base.GetPropertyValue<bool, bool>(EffectLayer.PropertyIsEnabled);
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			lock (_access)
			{
				if (property.Description == EffectLayer.PropertyStart)
				{
					_start = ((RuntimeProperty<long>)property).Value;
					return;
				}
				if (property.Description == EffectLayer.PropertyLength)
				{
					_length = ((RuntimeProperty<long>)property).Value;
					return;
				}
				if (property.Description == EffectLayer.PropertyIsEnabled)
				{
					_isEnabled = ((RuntimeProperty<bool>)property).Value;
					return;
				}
				if (property.Description == Torverex.Content.Model.Animation.PropertyAnimator.PropertyAnimations)
				{
					_animations = ExtractAnimations(((RuntimeProperty<IList<RuntimeContentObject>>)property).Value);
					return;
				}
				// The effect property is matched by its identifier string; a value that is not a
				// matching transform effect becomes null through the as cast.
				if (property.Description.Identifier == "Effect")
				{
					UpdateEffect(property.Value as ITransformEffect<TPositionType, TValueType>);
				}
			}
		}

		internal void UpdateSize(TPositionType size)
		{
			lock (_access)
			{
				_size = size;
				_sizeValid = true;
				IPositionDependentEffect<TPositionType> preparedEffect = _effect;
				if (preparedEffect != null)
				{
					preparedEffect.UpdateSize(size);
				}
			}
		}

		internal void UpdateTargetPositions(TPositionType[] positions)
		{
			lock (_access)
			{
				_positions = positions;
				_positionsValid = true;
				IPositionDependentEffect<TPositionType> preparedEffect = _effect;
				if (preparedEffect != null)
				{
					preparedEffect.UpdateTargetPositions(positions);
				}
			}
		}

		internal void Prepare(long position, long length)
		{
			lock (_access)
			{
				_preparedEffect = null;
				if (_effect != null)
				{
					// The position is made relative to the layer start. For example, with start
					// 1000 and length 500, position 1200 gives 200, which is in range; positions
					// 900 and 1500 give -100 and 500, which leave the layer unprepared for this
					// frame.
					_preparedPosition = position - _start;
					_preparedLength = _length;
					if (0L <= _preparedPosition && _preparedPosition < _preparedLength)
					{
						_preparedEffect = _effect;
						// Animations run before the effect's Prepare, so the effect sees the
						// property values for this position.
						AnimateProperties();
						_preparedEffect.Prepare(_preparedPosition, _preparedLength);
					}
				}
			}
		}

		internal IValueBuffer<TValueType> Render(IValueBuffer<TValueType> background, long position, long length, int startChannel, int channelCount)
		{
			// A skipped layer returns the caller's background with its reference untouched, so
			// ownership passes straight on to the next layer.
			if (!_isEnabled || _preparedEffect == null)
			{
				return background;
			}
			IValueBuffer<TValueType> result;
			try
			{
				result = _preparedEffect.Transform(_preparedPosition, _preparedLength, startChannel, background);
			}
			finally
			{
				background.Release();
			}
			return result;
		}

		private void UpdateEffect(ITransformEffect<TPositionType, TValueType> effect)
		{
			lock (_access)
			{
				_effect = effect;
				if (_effect != null)
				{
					// The reference that came with the property value is released here, so the
					// layer keeps the effect without adding a count of its own.
					_effect.Release();
					if (_sizeValid)
					{
						_effect.UpdateSize(_size);
					}
					if (_positionsValid)
					{
						_effect.UpdateTargetPositions(_positions);
					}
				}
			}
		}

		private PropertyAnimationImpl[] ExtractAnimations(IList<RuntimeContentObject> items)
		{
			if (items != null)
			{
				int count = items.Count;
				if (count > 0)
				{
					List<PropertyAnimationImpl> list = new List<PropertyAnimationImpl>(count);
					for (int i = 0; i < count; i++)
					{
						// Items that are not property animations are skipped, so the array can be
						// shorter than the list.
						PropertyAnimationImpl propertyAnimationImpl = items[i] as PropertyAnimationImpl;
						if (propertyAnimationImpl != null)
						{
							list.Add(propertyAnimationImpl);
						}
					}
					return list.ToArray();
				}
			}
			return _emptyAnimations;
		}

		private void AnimateProperties()
		{
			// Monitor locks are re-entrant, so taking _access again when called from Prepare does
			// not block.
			lock (_access)
			{
				if (_preparedEffect != null)
				{
					for (int i = 0; i < _animations.Length; i++)
					{
						_animations[i].Update(_preparedPosition);
					}
				}
			}
		}
	}
}
