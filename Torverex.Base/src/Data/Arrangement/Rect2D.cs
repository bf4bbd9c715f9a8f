using System;



namespace Torverex.Base.Data.Arrangement
{
  /// <summary>
  /// Represents a rectangle.
  /// </summary>
  public struct Rect2D : IEquatable<Rect2D>
  {
    #region // Constructors/destructor/initializers
    /// <summary>
    /// Initializes a new instance of the <see cref="Rect2D" /> struct.
    /// </summary>
    /// <param name="left">The left of the rectangle.</param>
    /// <param name="top">The top of the rectangle.</param>
    /// <param name="width">The width of the rectangle.</param>
    /// <param name="height">The height of the rectangle.</param>
    public Rect2D(double left, double top, double width, double height)
    {
      // No validation; a negative width or height is kept and makes Right or Bottom cross the
      // opposite edge.
      Left = left;
      Top = top;
      Width = width;
      Height = height;
    }
    #endregion



    #region // Public fields, properties, indexers
    /// <summary>
    /// Represents an empty rectangle.
    /// </summary>
    public static readonly Rect2D Empty;

    /// <summary>
    /// The rect left coordinate.
    /// </summary>
    public readonly double Left;
    
    /// <summary>
    /// The rect top coordinate.
    /// </summary>
    public readonly double Top;

    /// <summary>
    /// The rect right coordinate.
    /// </summary>
    public double Right
    {
      get
      {
        // For example Left 1, Width 3 gives Right 4.
        return this.Left + this.Width;
      }
    }

    /// <summary>
    /// The rect bottom coordinate.
    /// </summary>
    public double Bottom
    {
      get
      {
        // Y grows upward: Top 10, Height 4 gives Bottom 6.
        return this.Top - this.Height;
      }
    }

    /// <summary>
    /// The rect width.
    /// </summary>
    public readonly double Width;
    
    /// <summary>
    /// The rect height.
    /// </summary>
    public readonly double Height;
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
      if (obj == null)
      {
        return false;
      }

      // Only another Rect2D is equal.
      return (obj is Rect2D) && Equals((Rect2D)obj);
    }

    /// <summary>
    /// Determines whether the specified <see cref="T:Rectangle" /> is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="T:Rectangle" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="T:Rectangle" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(Rect2D other)
    {
#pragma warning disable 1718
      // ReSharper disable EqualExpressionComparison
      return Left.Equals(other.Left) && Top.Equals(other.Top) && Width.Equals(other.Width) && Height.Equals(other.Height);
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
        // Uses the same four fields as Equals so equal rectangles share a hash; the 397 multiply
        // may wrap under unchecked.
        int hash = Left.GetHashCode();
        hash = (hash * 397) ^ Top.GetHashCode();
        hash = (hash * 397) ^ Width.GetHashCode();
        hash = (hash * 397) ^ Height.GetHashCode();
        return hash;
      }
    }

    /// <summary>
    /// Determines whether the specified position is contained inside the rectangle.
    /// </summary>
    /// <param name="x">The x-axis coordinate to check against the layout rectangle.</param>
    /// <param name="y">The y-axis coordinate to check against the layout rectangle.</param>
    /// <returns><c>true</c> if the specified position is contained insider the layout rectangle; otherwise, <c>false</c>.</returns>
    public bool Contains(double x, double y)
    {
      // Edges are inclusive and Y runs downward from Top; with Top 10, Height 4 the point y 6 is
      // inside. A negative size makes every point fail.
      return x >= this.Left &&
             y <= this.Top &&
             x <= this.Left + this.Width &&
             y >= this.Top - this.Height;
    }


    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator ==(Rect2D left, Rect2D right)
    {
      // Double.Equals makes NaN fields compare equal.
      return left.Equals(right);
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="left">The left.</param>
    /// <param name="right">The right.</param>
    /// <returns>The result of the operator.</returns>
    public static bool operator !=(Rect2D left, Rect2D right)
    {
      return !left.Equals(right);
    }
    #endregion
  }
}
