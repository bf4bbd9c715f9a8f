namespace Torverex.Base.Utils
{
    /// <summary>
    /// Acts as a generic calculator to be used by various calculations, regardless of attribute-specific optimizations and fluctuations.
    /// </summary>
    /// <typeparam name="T">The attribute type this calculator works with</typeparam>
    public interface ICalculator<T>
    {
        /// <summary>
        /// Sums a pair of two values of specified type.
        /// </summary>
        T Sum(T a, T b);

        /// <summary>
        /// Calculates the difference of two values of specified type.
        /// </summary>
        T Difference(T a, T b);

        /// <summary>
        /// Compares two specified values range-independent for order and magnitude.
        /// </summary>
        /// <returns>negative value if a &lt; b, zero if a == b or positive value if a &gt; b</returns>
        int Compare(T a, T b);

        /// <summary>
        /// Returns the product of two specified values of specified type.
        /// </summary>
        T Multiply(T a, T b);

        /// <summary>
        /// Divides the two values in a specified type.
        /// </summary>
        T Divide(T a, T b);

        T Divide(T a, int b);

        /// <summary>
        /// Determines the equity of both operands in a tolerance-agnostic way.
        /// </summary>
        bool IsEqual(T a, T b);
    }
}
