/*
 * A typed template item bounded by Min and Max, with a byte Occurrence count.
 */
namespace Torverex.Contracts.Internal.RdmCommand
{
    public interface IRdmCommandTemplateItemField<T> : IRdmCommandTemplateItem<T>
    {
        T Min { get; set; }
        T Max { get; set; }
        byte Occurrence { get; set; }
    }
}
