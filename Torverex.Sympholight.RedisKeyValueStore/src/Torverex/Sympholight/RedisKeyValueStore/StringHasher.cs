/*
 * Hashes a string to a 32-bit value by folding in each UTF-16 character with XOR and then a
 * multiply; a null string gives zero, the default.
 */
namespace Torverex.Sympholight.RedisKeyValueStore
{
    internal sealed class StringHasher
    {
        internal static uint ComputeHash(string data)
        {
            var hash = default(uint);

            if (data != null)
            {
                // Unchecked lets the multiply wrap modulo 2^32 instead of throwing
                // OverflowException when overflow checking is on.
                unchecked
                {
                    //https://stackoverflow.com/a/700322
                    hash = 2166136261;
                    for (var i = 0; i < data.Length; i++)
                    {
                        hash = (hash ^ data[i]) * 16777619;
                    }
                }
            }

            return hash;
        }
    }
}
