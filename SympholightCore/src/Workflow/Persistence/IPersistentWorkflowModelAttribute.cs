/*
 * A name and value pair of strings, used for persisted port attributes.
 */
namespace SympholightCore.Workflow.Persistence
{
    using System.Xml.Serialization;

    public interface IPersistentWorkflowModelAttribute
    {
        string Name { get; set; }

        string Value { get; set; }
    }
}
