/*
 * Persisted port: identifier, display name, direction, port class stored under the name Type, and
 * mode. It also holds the value type name, attributes as name and value pairs, and its signal flag
 * Guids.
 */
namespace SympholightCore.Workflow.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using SympholightCore.Workflow.Model;

    public interface IPersistentWorkflowPort
    {
        string Identifier { get; set; }

        string DisplayName { get; set; }

        PortDirection Direction { get; set; }

        PortClass Type { get; set; }

        PortMode Mode { get; set; }

        string ValueType { get; set; }

        List<IPersistentWorkflowModelAttribute> Attributes { get; set; }

        List<Guid> SignalFlags { get; set; }
    }
}
