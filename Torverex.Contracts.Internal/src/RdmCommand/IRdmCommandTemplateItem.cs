/*
 * Base template item that carries only a display name and description text.
 */
namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateItem
    {
        string DisplayName { get; set; }
        string Description { get; set; }
    }
}
