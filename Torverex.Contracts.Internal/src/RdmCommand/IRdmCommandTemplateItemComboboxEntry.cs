/*
 * A selectable entry with display text. The generic form adds the typed value that the entry
 * carries.
 */
namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateItemComboboxEntry
    {
        string DisplayName { get; set; }
        string Description { get; set; }
    }

    public interface IRdmCommandTemplateItemComboboxEntry<T> : IRdmCommandTemplateItemComboboxEntry
    {
        T Value { get; set; }
    }
}
