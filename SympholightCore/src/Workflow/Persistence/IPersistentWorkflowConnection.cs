/*
 * Persisted connection: inbound and outbound block ids with port identifiers, a color stored as
 * text, and a signal flag id whose presence SignalFlagIdSpecified marks.
 */
namespace SympholightCore.Workflow.Persistence
{
    using System;
    using System.Xml.Serialization;

    public interface IPersistentWorkflowConnection
    {
        Guid InBlockId { get; set; }

        string InPortIdentifier { get; set; }

        Guid OutBlockId { get; set; }

        string OutPortIdentifier { get; set; }

        Guid SignalFlagId { get; set; }

        bool SignalFlagIdSpecified { get; set; }

        string Color { get; set; }
    }
}
