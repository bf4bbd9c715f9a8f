/*
 * Describes a block port: its identifier, display name, direction, class, category and attributes
 * looked up by integer id. It can build the matching design-time port for an owning block.
 */
namespace SympholightCore.Workflow.Model.Descriptors
{
    public interface IPortDescriptor
    {
        string Identifier { get; }
        string DisplayName { get; }
        PortDirection Direction { get; }
        PortClass PortClass { get; }
        string Category { get; }
        IPortAttribute[] Attributes { get; }

        IDesignTimePort CreateDesignTimePort(IDesignTimeBlock owner);

        bool HasAttribute(int id);
        IPortAttribute GetAttribute(int id);

        IPortDescriptor AddAttributes(params IPortAttribute[] attributes);
    }
}
