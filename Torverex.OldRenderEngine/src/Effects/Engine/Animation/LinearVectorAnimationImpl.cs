/*
 * Linearly interpolates one component of a 2D or 3D vector property between keyframe values and
 * keeps the other components of the previous value. Interpolate and GetPropertyValueFromKeyFrame
 * are overrides called by the base class. Both depend on the animated component and the dimension
 * count, which the constructor loads and OnPropertyChanged keeps current.
 */
using System;

using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
	using Torverex.Content.Model;
	using Torverex.Content.Model.Animation;

	internal sealed class LinearVectorAnimationImpl : GenericLinearAnimationImpl<double>
	{
		public static readonly ContentObjectType AnimationType = KeyFrameAnimationTypes.VectorLinearAnimation;

		private VectorAnimationComponent _animatedComponent;
		private int _dimensions;

		public LinearVectorAnimationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
			: base(owner, AnimationType, id, designTimeObjectIdentificator)
		{
			_animatedComponent = GetPropertyValue(VectorAnimation.PropertyComponent);
			_dimensions = GetPropertyValue(VectorAnimation.PropertyDimensions);
		}

		protected override object Interpolate(object previousValue, double low, double high, long position, long range)
		{
			// The cursor is the fraction of the range covered; for example, low 2, high 6,
			// position 25 and range 100 give a cursor of 0.25 and a result of 2*0.75 + 6*0.25 = 3.
			var cursor = (double)position / range;
			var interpolated = low * (1 - cursor) + high * cursor;
			switch (_dimensions)
			{
				case 2:
					// A previous value that is not a Vector2D starts from Vector2D.Empty.
					Vector2D v2 = previousValue is Vector2D ? (Vector2D)previousValue : Vector2D.Empty;
					// In 2D, any component other than X writes Y.
					return _animatedComponent == VectorAnimationComponent.X
						? new Vector2D(interpolated, v2.Y)
						: new Vector2D(v2.X, interpolated);
				case 3:
					var v3 = previousValue is Vector3D ? (Vector3D)previousValue : Vector3D.Empty;
					// Any component other than X or Y writes Z.
					switch (_animatedComponent)
					{
						case VectorAnimationComponent.X:
							return new Vector3D(interpolated, v3.Y, v3.Z);
						case VectorAnimationComponent.Y:
							return new Vector3D(v3.X, interpolated, v3.Z);
						default:
							return new Vector3D(v3.X, v3.Y, interpolated);
					}
				default:
					// Dimension counts other than 2 and 3 yield null.
					return null;
			}
		}

		/// <summary>
		/// Places the keyframe value itself into the vector, with the same component rules as
		/// Interpolate.
		/// </summary>
		protected override object GetPropertyValueFromKeyFrame(object previousValue, double keyFrameValue)
		{
			switch (_dimensions)
			{
				case 2:
					Vector2D v2 = previousValue is Vector2D ? (Vector2D)previousValue : Vector2D.Empty;
					return _animatedComponent == VectorAnimationComponent.X
						? new Vector2D(keyFrameValue, v2.Y)
						: new Vector2D(v2.X, keyFrameValue);
				case 3:
					var v3 = previousValue is Vector3D ? (Vector3D)previousValue : Vector3D.Empty;
					switch (_animatedComponent)
					{
						case VectorAnimationComponent.X:
							return new Vector3D(keyFrameValue, v3.Y, v3.Z);
						case VectorAnimationComponent.Y:
							return new Vector3D(v3.X, keyFrameValue, v3.Z);
						default:
							return new Vector3D(v3.X, v3.Y, keyFrameValue);
					}
				default:
					return null;
			}
		}

		protected override void OnPropertyChanged(RuntimeProperty property)
		{
			base.OnPropertyChanged(property);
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
