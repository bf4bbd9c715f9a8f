/*
 * Maps an RdmAccessibilityClass to read and write checks. GetSet counts as both readable and
 * writeable but as neither read-only nor write-only, and any value other than Get, Set or GetSet
 * returns false from all four.
 */
namespace Torverex.Devices.Rdm.Enum
{
    public static class AccessibilityClassExtensions
    {
        public static bool IsReadable(this RdmAccessibilityClass accessibilityClass)
        {
            return accessibilityClass == RdmAccessibilityClass.Get ||
                   accessibilityClass == RdmAccessibilityClass.GetSet;
        }

        public static bool IsWriteable(this RdmAccessibilityClass accessibilityClass)
        {
            return accessibilityClass == RdmAccessibilityClass.Set ||
                   accessibilityClass == RdmAccessibilityClass.GetSet;
        }

        /// <summary>
        /// Stricter than IsWriteable: GetSet returns true there but false here.
        /// </summary>
        public static bool IsWriteOnly(this RdmAccessibilityClass accessibilityClass)
        {
            return accessibilityClass == RdmAccessibilityClass.Set;
        }

        public static bool IsReadOnly(this RdmAccessibilityClass accessibilityClass)
        {
            return accessibilityClass == RdmAccessibilityClass.Get;
        }
    }
}
