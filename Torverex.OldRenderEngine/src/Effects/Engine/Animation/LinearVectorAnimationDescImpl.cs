/*
 * Animates one component of a 2D or 3D vector from double key frames. The interpolated or
 * single-frame value is written into a copy of the previous vector, and the other components are
 * kept. The component and dimension count are read from properties at construction and kept
 * current by OnPropertyChanged. Interpolate and ApplyValue both consult them on each call.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class LinearVectorAnimationDescImpl : AbstractKeyFrameAnimationDescImpl<double>
  {
    /// <summary>
    /// Which axis receives the animated value; a cached copy of the component property.
    /// </summary>
    private VectorAnimationComponent component;

    /// <summary>
    /// A value of 2 or 3 selects the vector type; any other count makes the animation return null.
    /// </summary>
    private int dimensions;

    public LinearVectorAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, AnimationType, id, designTimeObjectIdentificator)
    {
      this.component = base.GetPropertyValue<VectorAnimationComponent, VectorAnimationComponent>(VectorAnimation.PropertyComponent);
      this.dimensions = base.GetPropertyValue<int, int>(VectorAnimation.PropertyDimensions);
    }

    protected override object Interpolate(object previousValue, double from, double to, long elapsed, long duration)
    {
      double progress = elapsed / (double)duration;
      double value = from * (1.0 - progress) + to * progress;
      int dimensionCount = this.dimensions;
      if (dimensionCount == 2)
      {
        // A null or non-2D previous value starts from Vector2D.Empty. Any component other than X
        // writes Y.
        Vector2D vector2D = (previousValue as Vector2D? ?? Vector2D.Empty);
        if (this.component != VectorAnimationComponent.X)
        {
          return new Vector2D(vector2D.X, value);
        }
        return new Vector2D(value, vector2D.Y);
      }
      else
      {
        if (dimensionCount != 3)
        {
          // Dimension counts other than 2 and 3 yield null, which Apply in
          // PropertyKeyFramingDescImpl passes on to the target property.
          return null;
        }
        Vector3D vector3D = (previousValue as Vector3D? ?? Vector3D.Empty);
        switch (this.component)
        {
          case VectorAnimationComponent.X:
            return new Vector3D(value, vector3D.Y, vector3D.Z);
          case VectorAnimationComponent.Y:
            return new Vector3D(vector3D.X, value, vector3D.Z);
          // Z, and any component not matched above, writes the third coordinate.
          default:
            return new Vector3D(vector3D.X, vector3D.Y, value);
        }
      }
    }

    /// <summary>
    /// Same placement as Interpolate, used for exact hits and for times before the first frame or
    /// after the last.
    /// </summary>
    protected override object ApplyValue(object previousValue, double value)
    {
      int dimensionCount = this.dimensions;
      if (dimensionCount == 2)
      {
        Vector2D vector2D = (previousValue as Vector2D? ?? Vector2D.Empty);
        if (this.component != VectorAnimationComponent.X)
        {
          return new Vector2D(vector2D.X, value);
        }
        return new Vector2D(value, vector2D.Y);
      }
      else
      {
        if (dimensionCount != 3)
        {
          return null;
        }
        Vector3D vector3D = (previousValue as Vector3D? ?? Vector3D.Empty);
        switch (this.component)
        {
          case VectorAnimationComponent.X:
            return new Vector3D(value, vector3D.Y, vector3D.Z);
          case VectorAnimationComponent.Y:
            return new Vector3D(vector3D.X, value, vector3D.Z);
          default:
            return new Vector3D(vector3D.X, vector3D.Y, value);
        }
      }
    }

    /// <summary>
    /// Refreshes the cached component and dimensions so the next Animate call uses the new
    /// settings.
    /// </summary>
    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);
      if (property.Description == VectorAnimation.PropertyComponent)
      {
        this.component = ((RuntimeProperty<VectorAnimationComponent>)property).Value;
      }
      if (property.Description == VectorAnimation.PropertyDimensions)
      {
        this.dimensions = ((RuntimeProperty<int>)property).Value;
      }
    }

    public static readonly ContentObjectType AnimationType = Torverex.Content.Model.Animation.KeyFrameAnimationTypes.VectorLinearAnimation;
  }
}
