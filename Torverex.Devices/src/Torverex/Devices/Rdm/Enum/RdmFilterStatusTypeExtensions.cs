namespace Torverex.Devices.Rdm.Enum
{
    /// <summary>
    /// Merging of filter states.
    /// </summary>
    public static class RdmFilterStatusTypeExtensions
    {
        /// <summary>
        /// Returns the more severe of both states (ShowOk &lt; ShowWarning &lt; ShowError).
        /// </summary>
        public static RdmFilterStatusType Max(this RdmFilterStatusType lhs, RdmFilterStatusType rhs)
        {
            return lhs >= rhs ? lhs : rhs;
        }
    }
}
