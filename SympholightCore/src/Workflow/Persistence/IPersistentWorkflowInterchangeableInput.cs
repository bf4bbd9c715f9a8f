/*
 * Persisted interchangeable input: Type says whether the Property or the Port member carries the
 * content.
 */
namespace SympholightCore.Workflow.Persistence
{
    using System.Xml.Serialization;
    using SympholightCore.Workflow.Model;

    public interface IPersistentWorkflowInterchangeableInput
    {
        InterchangeableInputType Type { get; set; }

        IPersistentWorkflowProperty Property { get; set; }

        IPersistentWorkflowPort Port { get; set; }
    }
}
