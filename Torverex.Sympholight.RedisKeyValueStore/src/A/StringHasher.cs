/*
 * Hashes a string to 32 bits by XORing each UTF-16 char into a seeded state and multiplying; null
 * gives 0 and an empty string gives the seed.
 */
namespace A
{
    internal sealed class StringHasher
    {
        internal static uint ComputeHash(string text)
        {
            uint hash = default(uint);
            if (text != null)
            {
                hash = 2166136261u;
                int index = 0;
                while (index < text.Length)
                {
                    hash = (text[index] ^ hash) * 16777619u;
                    index++;
                }
            }

            return hash;
        }
    }
}
