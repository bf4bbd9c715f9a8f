using System;
using System.Globalization;

namespace Torverex.Scripting.Compatibility
{
    #region Vector3D struct

    /// <summary>
    /// Three-dimensional vector with double precision coordinates.
    /// </summary>
    [Serializable]
    public struct Vector3D : IEquatable<Vector3D>
    {
        #region Vector3D Fields

        /// <summary>
        /// The zero vector.
        /// </summary>
        public static readonly Vector3D Empty = new Vector3D(0, 0, 0);

        #endregion

        #region Vector3D Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <param name="z">The Z coordinate.</param>
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        #endregion

        #region Vector3D Properties

        /// <summary>
        /// Gets or sets the X coordinate.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y coordinate.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the Z coordinate.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Gets the length (magnitude) of the vector.
        /// </summary>
        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        /// <summary>
        /// Gets the squared length of the vector.
        /// </summary>
        public double LengthSquared
        {
            get { return X * X + Y * Y + Z * Z; }
        }

        #endregion

        #region Vector3D Methods

        /// <summary>
        /// Scales this vector to the length 1; the zero vector stays unchanged.
        /// </summary>
        public void Normalize()
        {
            double length = Length;
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        /// <summary>
        /// Returns the cross product of two vectors, perpendicular to both.
        /// </summary>
        public static Vector3D CrossProduct(Vector3D vector1, Vector3D vector2)
        {
            return new Vector3D(vector1.Y * vector2.Z - vector1.Z * vector2.Y,
                                vector1.Z * vector2.X - vector1.X * vector2.Z,
                                vector1.X * vector2.Y - vector1.Y * vector2.X);
        }

        /// <summary>
        /// Returns the dot product of two vectors.
        /// </summary>
        public static double DotProduct(Vector3D vector1, Vector3D vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        /// <summary>
        /// Returns the dot product of this vector with the vector (x, y, z).
        /// </summary>
        public double Dot(double x, double y, double z)
        {
            return X * x + Y * y + Z * z;
        }

        /// <inheritdoc/>
        public bool Equals(Vector3D other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Vector3D && Equals((Vector3D)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the text "X;Y;Z" formatted with the given provider.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return X.ToString(provider) + ";" + Y.ToString(provider) + ";" + Z.ToString(provider);
        }

        #endregion

        #region Vector3D Operators

        public static Vector3D operator +(Vector3D vector1, Vector3D vector2)
        {
            return new Vector3D(vector1.X + vector2.X, vector1.Y + vector2.Y, vector1.Z + vector2.Z);
        }

        public static Vector3D operator -(Vector3D vector1, Vector3D vector2)
        {
            return new Vector3D(vector1.X - vector2.X, vector1.Y - vector2.Y, vector1.Z - vector2.Z);
        }

        public static Vector3D operator -(Vector3D vector)
        {
            return new Vector3D(-vector.X, -vector.Y, -vector.Z);
        }

        public static Vector3D operator *(Vector3D vector, double scalar)
        {
            return new Vector3D(vector.X * scalar, vector.Y * scalar, vector.Z * scalar);
        }

        public static Vector3D operator *(double scalar, Vector3D vector)
        {
            return new Vector3D(vector.X * scalar, vector.Y * scalar, vector.Z * scalar);
        }

        /// <summary>
        /// Returns the dot product of two vectors.
        /// </summary>
        public static double operator *(Vector3D vector1, Vector3D vector2)
        {
            return DotProduct(vector1, vector2);
        }

        public static Vector3D operator /(Vector3D vector, double scalar)
        {
            return new Vector3D(vector.X / scalar, vector.Y / scalar, vector.Z / scalar);
        }

        public static bool operator ==(Vector3D vector1, Vector3D vector2)
        {
            return vector1.Equals(vector2);
        }

        public static bool operator !=(Vector3D vector1, Vector3D vector2)
        {
            return !vector1.Equals(vector2);
        }

        #endregion
    }

    #endregion
}
