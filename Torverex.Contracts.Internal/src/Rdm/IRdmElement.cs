/*
 * An element with an element id and attribute lookup by string identifier.
 */
namespace Torverex.Contracts.Internal.Rdm
{
    public interface IRdmElement
    {
        IRdmElementId ElementId { get; }

        IRdmAttribute GetAttribute(string attributeIdentifier);
    }
}
