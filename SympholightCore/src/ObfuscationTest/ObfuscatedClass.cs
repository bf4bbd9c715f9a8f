/*
 * Declares an empty internal class with no fields, methods or behavior.
 */
namespace SympholightCore.ObfuscationTest
    {
    internal class ObfuscatedClass
        {
        }
    }
