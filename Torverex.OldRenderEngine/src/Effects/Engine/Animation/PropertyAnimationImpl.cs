/*
 * Applies an animation to one property of a target content object at a given time. While the
 * object is enabled, Update rereads the target, the property identifier and the animation spec on
 * every call, so changes to them take effect at the next update. It then passes the property's
 * current value to the animation and sets the property to the result.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
	using System;

	using Torverex.Content.Model;
	using Torverex.Content.Model.Animation;

	internal class PropertyAnimationImpl : RuntimeContentObject
	{
		public static readonly PropertyAnimationImpl[] EmptyAnimations = new PropertyAnimationImpl[0];

		private RuntimeContentObject _targetObject;
		private string _targetPropertyID;
		private AnimationDescImpl _animationFunction;

		public PropertyAnimationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
			: base(owner, PropertyKeyframing.Type, id, designTimeObjectIdentificator)
		{
			_targetObject = GetPropertyValue(PropertyKeyframing.PropertyTarget);
			_targetPropertyID = GetPropertyValue(PropertyKeyframing.PropertyTargetPropertyId);
			_animationFunction = (AnimationDescImpl)GetPropertyValue(PropertyKeyframing.PropertyAnimationSpec);
		}

		public void Update(long time)
		{
			if (GetPropertyValue(PropertyKeyframing.PropertyIsEnabled))
			{
				_targetObject = GetPropertyValue(PropertyKeyframing.PropertyTarget);
				_targetPropertyID = GetPropertyValue(PropertyKeyframing.PropertyTargetPropertyId);
				_animationFunction = (AnimationDescImpl)GetPropertyValue(PropertyKeyframing.PropertyAnimationSpec);
				// Nothing is set when there is no target or the target has no property with that
				// identifier.
				var property = _targetObject?.FindPropertyByIdentifier(_targetPropertyID);
				if (property != null)
				{
					property.SetValue(_animationFunction.Animate(time, property.Value));
				}
			}
		}
	}
}
