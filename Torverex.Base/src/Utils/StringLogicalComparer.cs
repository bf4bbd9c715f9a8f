using System;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Compares strings the way people sort them: runs of digits are compared by their number, so
    /// "Port 2" comes before "Port 10"; the rest is compared case-insensitively.
    /// </summary>
    public static class StringLogicalComparer
    {
        /// <summary>
        /// Compares two strings logically; <c>null</c> sorts before any string.
        /// </summary>
        /// <returns>Less than zero if <paramref name="x"/> comes first, zero if equal, otherwise
        /// greater than zero.</returns>
        public static int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i, startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    var numberX = x.Substring(startX, i - startX).TrimStart('0');
                    var numberY = y.Substring(startY, j - startY).TrimStart('0');
                    // The longer number (without leading zeros) is the larger one.
                    if (numberX.Length != numberY.Length)
                    {
                        return numberX.Length.CompareTo(numberY.Length);
                    }
                    var result = string.CompareOrdinal(numberX, numberY);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    var result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0)
                    {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
