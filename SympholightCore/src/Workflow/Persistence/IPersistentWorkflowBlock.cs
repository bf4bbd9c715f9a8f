/*
 * Holds a workflow block in persisted form: identity, type name, display name, position and tab,
 * target, template id and version, and scheduling settings. It also holds lists of properties,
 * ports and interchangeable inputs. IDesignTimeBlock.LoadPersistentBlock reads this shape.
 */
namespace SympholightCore.Workflow.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using SympholightCore.Workflow.Model;

    public interface IPersistentWorkflowBlock
    {
        Guid Id { get; set; }

        string Type { get; set; }

        string DisplayName { get; set; }

        double PosX { get; set; }

        double PosY { get; set; }

        Guid TabView { get; set; }

        string TargetId { get; set; }

        Guid TemplateId { get; set; }

        string TemplateVersion { get; set; }

        WorkflowScheduleModes ScheduleMode { get; set; }

        Guid ScheduleInstance { get; set; }

        List<IPersistentWorkflowProperty> Properties { get; set; }

        List<IPersistentWorkflowPort> Ports { get; set; }

        List<IPersistentWorkflowInterchangeableInput> InterchangeableInputs { get; set; }
    }
}
