using System;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Sequencer.Engine.Design
{
  /// <summary>
  /// Represents a cube rotated by pan, tilt and roll around its center, for normalizing points;
  /// the 3D counterpart of <see cref="Torverex.Base.Data.Arrangement.RotatedRect"/>.
  /// </summary>
  public struct RotatedCube
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="RotatedCube"/> struct.
    /// </summary>
    /// <param name="center">The center.</param>
    /// <param name="size">The size.</param>
    /// <param name="pan">The rotation around the Z axis, in radians (the unit of Vector2D.Rotated).</param>
    /// <param name="tilt">The rotation around the Y axis, in radians.</param>
    /// <param name="roll">The rotation around the X axis, in radians.</param>
    public RotatedCube(Vector3D center, Vector3D size, double pan, double tilt, double roll)
    {
      Center = center;
      Size = size;
      Pan = pan;
      Tilt = tilt;
      Roll = roll;
      // u, v and w are the rotated unit axes.
      u = Rotate(new Vector3D(1, 0, 0), pan, tilt, roll);
      v = Rotate(new Vector3D(0, 1, 0), pan, tilt, roll);
      w = Rotate(new Vector3D(0, 0, 1), pan, tilt, roll);
      // The origin corner lies half the rotated size back from the center.
      Vector3D origin = center - (u * (size.X / 2) + v * (size.Y / 2) + w * (size.Z / 2));
      uo = origin * u;
      vo = origin * v;
      wo = origin * w;
    }
    #endregion

    #region // Public fields, properties, indexers
    /// <summary>The cube center.</summary>
    public Vector3D Center;

    /// <summary>The cube size.</summary>
    public Vector3D Size;

    /// <summary>The rotation angles.</summary>
    public double Pan;
    public double Tilt;
    public double Roll;

    private readonly Vector3D u;
    private readonly Vector3D v;
    private readonly Vector3D w;
    private readonly double uo;
    private readonly double vo;
    private readonly double wo;
    #endregion

    #region // Methods
    /// <summary>
    /// Normalizes the position: 0 maps the origin corner and 1 the far edge on each axis; a zero
    /// size gives infinity or NaN.
    /// </summary>
    /// <param name="position">The position to normalize.</param>
    /// <returns>The normalized position.</returns>
    public Vector3D NormalizePosition(Vector3D position)
    {
      return new Vector3D((position * u - uo) / Size.X, (position * v - vo) / Size.Y, (position * w - wo) / Size.Z);
    }

    /// <summary>
    /// Rotates by roll around X, then tilt around Y, then pan around Z.
    /// </summary>
    private static Vector3D Rotate(Vector3D p, double pan, double tilt, double roll)
    {
      double cos = Math.Cos(roll), sin = Math.Sin(roll);
      p = new Vector3D(p.X, p.Y * cos - p.Z * sin, p.Y * sin + p.Z * cos);
      cos = Math.Cos(tilt); sin = Math.Sin(tilt);
      p = new Vector3D(p.X * cos + p.Z * sin, p.Y, -p.X * sin + p.Z * cos);
      cos = Math.Cos(pan); sin = Math.Sin(pan);
      return new Vector3D(p.X * cos - p.Y * sin, p.X * sin + p.Y * cos, p.Z);
    }
    #endregion
  }
}
