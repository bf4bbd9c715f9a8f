using Torverex.Scripting.Compatibility;
using Torverex.Base.Data.Collections;



namespace Torverex.Base.Data.Arrangement
{
  /// <summary>
  /// Represents a rotated rectangle, for normalizing points.
  /// </summary>
  public struct RotatedRect
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="RotatedRect"/> struct.
    /// </summary>
    /// <param name="center">The center.</param>
    /// <param name="size">The size.</param>
    /// <param name="angle">The angle.</param>
    public RotatedRect(Vector2D center, Vector2D size, double angle)
    {
      Center = center;
      Size = size;
      Angle = angle;
      // u and v are the rotated unit axes; the Rotated unit for angle is whatever Vector2D uses.
      u = new Vector2D(1, 0).Rotated(angle);
      v = new Vector2D(0, 1).Rotated(angle);
      // Position is the rectangle origin corner, half the rotated size back from the center.
      Vector2D position = center - (size / 2).Rotated(angle);
      // uw and vh are the origin projected onto each axis, so later projections can subtract them
      // to get offsets from that corner.
      uw = position * u;
      vh = position * v;
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>The rotation angle in degrees.</summary>
    public double Angle;

    /// <summary>The rectangle center.</summary>
    public Vector2D Center;

    /// <summary>The rectangle size.</summary>
    public Vector2D Size;

    private readonly Vector2D u;
    private readonly Vector2D v;
    private readonly double vh;
    private readonly double uw;
    #endregion 


    #region // Methods
    /// <summary>
    /// Computes the relative position of the specified point, normalized in relation to the rotated rectangle.
    /// </summary>
    /// <param name="position">The position to compute.</param>
    /// <returns>The relative position.</returns>
    public Vector2D ComputeRelativePosition(Vector2D position)
    {
      // Offsets are in world units along the rotated axes, not scaled by Size.
      return new Vector2D(position * this.u - uw, position * this.v - vh);
    }

    /// <summary>
    /// Normalizes the position.
    /// </summary>
    /// <param name="position">The position to normalize.</param>
    /// <returns>The normalized position.</returns>
    public Vector2D ComputeNormalizedPosition(Vector2D position)
    {
      // Divides by Size, so 0 maps the origin corner and 1 the far edge; a zero size gives
      // infinity or NaN.
      return new Vector2D((position * this.u - uw) / Size.X, (position * this.v - vh) / Size.Y);
    }

    /// <summary>
    /// Normalizes positions to a specified list.
    /// </summary>
    /// <param name="positions">The positions to normalize.</param>
    /// <param name="output">The normalized positions.</param>
    internal void NormalizePositions(Vector2D[] positions, FastList<Vector2D> output)
    {
      // The list is cleared first so it holds exactly one entry per input, in the same order.
      output.Clear();
      for (int i = 0, count = positions.Length; i < count; ++i)
      {
        output.Add(this.NormalizePosition(positions[i]));
      }
    }

    /// <summary>
    /// Normalizes the position.
    /// </summary>
    /// <param name="position">The position to normalize.</param>
    /// <returns>The normalized position.</returns>
    public Vector2D NormalizePosition(Vector2D position)
    {
      // Same result as ComputeNormalizedPosition; the same zero-size rule applies.
      return new Vector2D((position * u - uw) / this.Size.X, (position * v - vh) / this.Size.Y);
    }
    #endregion
  }
}
