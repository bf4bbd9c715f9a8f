/*
 * Adds a typed default value to a command template item.
 */
namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateItem<T> : IRdmCommandTemplateItem
    {
        T Default { get; set; }
    }
}
