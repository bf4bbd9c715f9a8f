/*
 * A step animation: it takes the value of the latest keyframe at or before the given time and
 * writes it into one component of a 2D or 3D vector, keeping the other components of the previous
 * value. Keyframes are sorted by time when read at initialization and re-sorted whenever the
 * keyframe property changes. The component and the dimension count are loaded in the constructor
 * and tracked in OnPropertyChanged.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Torverex.Content.Model;
	using Torverex.Content.Model.Animation;
	using Torverex.Scripting.Compatibility;

	internal class VectorStepAnimationImpl : AnimationDescImpl
	{
		private readonly CollectionPropertyDescriptor<KeyValuePair<long, double>>
			_keyFramesPropertyDescriptor;

		private VectorAnimationComponent _animatedComponent;
		private int _dimensions;
		private IList<KeyValuePair<long, double>> _keyFrames;

		public VectorStepAnimationImpl(
			RuntimeContent owner,
			ContentObjectType type,
			Guid id,
			object designTimeObjectIdentificator)
			: base(owner, type, id, designTimeObjectIdentificator)
		{
			// This descriptor is used both to read the keyframes at initialization and to
			// recognize keyframe changes by reference. The as-cast leaves it null if the
			// descriptor has a different type.
			_keyFramesPropertyDescriptor =
				type.ContentClass.GetPropertyDescriptionByIdentifier(KeyFrameAnimationDescription
					                                                     .PropertyNameKeyFrames)
					as CollectionPropertyDescriptor<KeyValuePair<long, double>>;

			_animatedComponent = GetPropertyValue(VectorAnimation.PropertyComponent);
			_dimensions = GetPropertyValue(VectorAnimation.PropertyDimensions);
		}

		public override object Animate(long time, object previousValue)
		{
			// Without keyframes the previous value is kept.
			if (_keyFrames == null || _keyFrames.Count == 0)
			{
				return previousValue;
			}
			// Times before the first keyframe take the first keyframe's value.
			var value = _keyFrames[0].Value;
			foreach (var pair in _keyFrames)
			{
				// The keyframes are sorted by time when they are read, so the scan stops at the
				// first later keyframe; for example keyframes at 0, 10 and 20 give the value at 10
				// for time 15.
				if (pair.Key > time)
				{
					break;
				}
				// OrderBy is stable, so keyframes with equal times keep their order and the last
				// of them wins; for example, (5, a) then (5, b) gives b at time 5.
				value = pair.Value;
			}

			switch (_dimensions)
			{
				case 2:
					// A previous value of another type starts from Empty. In 2D, any component
					// other than X writes Y.
					Vector2D v2 = previousValue is Vector2D ? (Vector2D)previousValue : Vector2D.Empty;
					return _animatedComponent == VectorAnimationComponent.X
						? new Vector2D(value, v2.Y)
						: new Vector2D(v2.X, value);
				case 3:
					var v3 = previousValue is Vector3D ? (Vector3D)previousValue : Vector3D.Empty;
					// Any component other than X or Y writes Z.
					switch (_animatedComponent)
					{
						case VectorAnimationComponent.X:
							return new Vector3D(value, v3.Y, v3.Z);
						case VectorAnimationComponent.Y:
							return new Vector3D(v3.X, value, v3.Z);
						default:
							return new Vector3D(v3.X, v3.Y, value);
					}
			}
			// Dimension counts other than 2 and 3 give null, but only when keyframes exist, since
			// the empty case returns earlier.
			return null;
		}

		protected override void OnInitialized(DesignTimeContentObject specification)
		{
			base.OnInitialized(specification);
			// The null-conditional leaves _keyFrames null when the specification has no keyframe
			// value, and Animate then takes its early return.
			_keyFrames = specification.GetPropertyValue(_keyFramesPropertyDescriptor)?.Elements.OrderBy(pair => pair.Key).ToList();
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
			if (ReferenceEquals(property.Description, _keyFramesPropertyDescriptor))
			{
				// A change replaces the list with a fresh sorted copy, so Animate's scan can stop
				// at the first later keyframe.
				_keyFrames = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, double>>>)property).Value.Elements.OrderBy(pair => pair.Key).ToList();
			}
			if (ReferenceEquals(property.Description, VectorAnimation.PropertyComponent))
			{
				_animatedComponent = ((RuntimeProperty<VectorAnimationComponent>)property).Value;
			}
			if (ReferenceEquals(property.Description, VectorAnimation.PropertyDimensions))
			{
				_dimensions = ((RuntimeProperty<int>)property).Value;
			}
		}
	}
}
