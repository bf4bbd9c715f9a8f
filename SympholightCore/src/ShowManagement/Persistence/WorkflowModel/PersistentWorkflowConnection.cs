/*
 * Describes one workflow connection as XML attributes: an In block and port, an Out block and
 * port, an optional signal flag and a color string. The explicit IPersistentWorkflowConnection
 * members forward to the same public fields, and the copy constructor copies every field one by
 * one.
 */
using System.Xml.Serialization;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence.WorkflowModel
{
    [System.Serializable]
    public sealed class PersistentWorkflowConnection : IPersistentWorkflowConnection
    {
        [XmlAttribute]
        public System.Guid InBlockId;

        [XmlAttribute]
        public string InPortIdentifier;

        [XmlAttribute]
        public System.Guid OutBlockId;

        [XmlAttribute]
        public string OutPortIdentifier;

        [XmlAttribute]
        public System.Guid SignalFlagId;

        /// <summary>
        /// XmlSerializer treats a bool named after a member plus Specified as that member's
        /// presence switch: when false, SignalFlagId is not written, and on reading it reflects
        /// whether the attribute was there. XmlIgnore keeps the switch itself out of the XML. The
        /// version 10 updater compares this flag between connections to decide whether they can be
        /// merged.
        /// </summary>
        [XmlIgnore]
        public bool SignalFlagIdSpecified;

        [XmlAttribute]
        public string Color;

        public PersistentWorkflowConnection()
        {
        }

        /// <summary>
        /// Field-by-field copy; every field is a value type or a string, so the copy shares no
        /// changeable state with other.
        /// </summary>
        public PersistentWorkflowConnection(PersistentWorkflowConnection other)
        {
            InBlockId = other.InBlockId;
            InPortIdentifier = other.InPortIdentifier;
            OutBlockId = other.OutBlockId;
            OutPortIdentifier = other.OutPortIdentifier;
            SignalFlagId = other.SignalFlagId;
            SignalFlagIdSpecified = other.SignalFlagIdSpecified;
            Color = other.Color;
        }

        #region IPersistentWorkflowConnection Members

        System.Guid IPersistentWorkflowConnection.InBlockId
        {
            get => InBlockId;

            set => InBlockId = value;
        }

        string IPersistentWorkflowConnection.InPortIdentifier
        {
            get => InPortIdentifier;

            set => InPortIdentifier = value;
        }

        System.Guid IPersistentWorkflowConnection.OutBlockId
        {
            get => OutBlockId;

            set => OutBlockId = value;
        }

        string IPersistentWorkflowConnection.OutPortIdentifier
        {
            get => OutPortIdentifier;

            set => OutPortIdentifier = value;
        }

        System.Guid IPersistentWorkflowConnection.SignalFlagId
        {
            get => SignalFlagId;

            set => SignalFlagId = value;
        }

        bool IPersistentWorkflowConnection.SignalFlagIdSpecified
        {
            get => SignalFlagIdSpecified;

            set => SignalFlagIdSpecified = value;
        }

        string IPersistentWorkflowConnection.Color
        {
            get => Color;

            set => Color = value;
        }

        #endregion IPersistentWorkflowConnection Members
    }
}
