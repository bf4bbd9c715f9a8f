/*
 * Persisted signal flag: a Guid id, a name, and a color stored as text.
 */
namespace SympholightCore.Workflow.Persistence
{
    using System;
    using System.Xml.Serialization;

    public interface IPersistentWorkflowSignalFlag
    {
        Guid Id { get; set; }

        string Name { get; set; }

        string Color { get; set; }
    }
}
