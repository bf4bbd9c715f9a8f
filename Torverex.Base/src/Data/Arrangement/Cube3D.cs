using System;



namespace Torverex.Base.Data.Arrangement
{
  /// <summary>
  /// Represents a cube.
  /// </summary>
  public struct Cube3D : IEquatable<Cube3D>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="Cube3D" /> struct.
    /// </summary>
    /// <param name="left">The left of the cube.</param>
    /// <param name="top">The top of the cube.</param>
    /// <param name="front">The front of the cube.</param>
    /// <param name="sizeX">The size of the cube along the X-Axis.</param>
    /// <param name="sizeY">The size of the cube along the Y-Axis.</param>
    /// <param name="sizeZ">The size of the cube along the Z-Axis.</param>
    public Cube3D(double left, double top, double front, double sizeX, double sizeY, double sizeZ)
    {
      // Fields are stored as given; negative sizes are not rejected, so derived edges can cross.
      Left = left;
      Top = top;
      Front = front;
      SizeX = sizeX;
      SizeY = sizeY;
      SizeZ = sizeZ;
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Represents an empty cube.
    /// </summary>
    public static readonly Cube3D Empty;

    /// <summary>
    /// The cube X-coordinate of its center.
    /// </summary>
    public double CenterX
    {
      get
      {
        // For example Left 2, SizeX 4 gives CenterX 4.
        return this.Left + (this.SizeX / 2.0);
      }
    }

    /// <summary>
    /// The cube Y-coordinate of its center.
    /// </summary>
    public double CenterY
    {
      get
      {
        // Y grows upward: Top 10, SizeY 4 gives Bottom 6 and CenterY 8.
        return this.Bottom + (this.SizeY / 2.0);
      }
    }

    /// <summary>
    /// The cube Z-coordinate of its center.
    /// </summary>
    public double CenterZ
    {
      get
      {
        // Z shrinks from the front: Front 5, SizeZ 2 gives Back 3 and CenterZ 4.
        return this.Front - (this.SizeZ / 2.0);
      }
    }

    /// <summary>
    /// The cube left coordinate.
    /// </summary>
    public readonly double Left;
    
    /// <summary>
    /// The cube top coordinate.
    /// </summary>
    public readonly double Top;
    
    /// <summary>
    /// The cube front coordinate.
    /// </summary>
    public readonly double Front;

    /// <summary>
    /// The cube right coordinate.
    /// </summary>
    public double Right
    {
      get
      {
        return this.Left + this.SizeX;
      }
    }

    /// <summary>
    /// The cube bottom coordinate.
    /// </summary>
    public double Bottom
    {
      get
      {
        // Bottom lies below Top because the Y axis points up in this layout.
        return this.Top - this.SizeY;
      }
    }

    /// <summary>
    /// The cube back coordinate.
    /// </summary>
    public double Back
    {
      get
      {
        // Back lies behind Front at a lower Z for a positive size.
        return this.Front - this.SizeZ;
      }
    }

    /// <summary>
    /// The cube size on the X-Axis.
    /// </summary>
    public readonly double SizeX;
    
    /// <summary>
    /// The cube size on the Y-Axis.
    /// </summary>
    public readonly double SizeY;
    
    /// <summary>
    /// The cube size on the Z-Axis.
    /// </summary>
    public readonly double SizeZ;
    #endregion 


    #region // Methods
    /// <summary>
    /// Determines whether the specified <see cref="T:System.Object" /> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="T:System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
      // A boxed null can never equal a struct.
      if (obj == null)
      {
        return false;
      }

      // Only another Cube3D is equal; no conversion from other shapes is tried.
      return (obj is Cube3D) && Equals((Cube3D)obj);
    }

    /// <summary>
    /// Determines whether the specified <see cref="T:Cube" /> is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="T:Cube" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="T:Cube" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(Cube3D other)
    {
#pragma warning disable 1718
      // ReSharper disable EqualExpressionComparison
      return this.Left.Equals(other.Left) && this.Top.Equals(other.Top) && this.Front.Equals(other.Front) && this.SizeX.Equals(other.SizeX) && this.SizeY.Equals(other.SizeY) && this.SizeZ.Equals(other.SizeZ);
      // ReSharper restore EqualExpressionComparison
#pragma warning restore 1718
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object" />.
    /// </returns>
    public override int GetHashCode()
    {
      unchecked
      {
        // All six fields feed the hash so equal cubes, compared field by field, hash alike;
        // unchecked lets the multiply by 397 wrap.
        int hash = this.Left.GetHashCode();
        hash = (hash * 397) ^ this.Top.GetHashCode();
        hash = (hash * 397) ^ this.Front.GetHashCode();
        hash = (hash * 397) ^ this.SizeX.GetHashCode();
        hash = (hash * 397) ^ this.SizeY.GetHashCode();
        hash = (hash * 397) ^ this.SizeZ.GetHashCode();
        return hash;
      }
    }

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator ==(Cube3D left, Cube3D right)
    {
      // Double.Equals treats NaN as equal to NaN, so a cube with NaN fields still equals itself.
      return left.Equals(right);
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator !=(Cube3D left, Cube3D right)
    {
      return !left.Equals(right);
    }
    #endregion
  }
}
