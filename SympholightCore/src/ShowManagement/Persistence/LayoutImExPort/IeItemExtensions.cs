namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// Copies of layout exchange items that are not yet placed under a parent.
    /// </summary>
    public static class IeItemExtensions
    {
        /// <summary>
        /// Copies only this item, without a parent; the caller adds the copy to a list, which sets
        /// the parent.
        /// </summary>
        public static IIeItem ShallowCopy(this IIeItem item)
        {
            return item.ShallowCopy(null);
        }
    }
}
