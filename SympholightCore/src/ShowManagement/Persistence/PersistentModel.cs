/*
 * Defines the abstract base for every model stored in a show file's XML. The XmlInclude list lets
 * XmlSerializer write and read each listed derived type through a member typed as this base. The
 * catch-all members collect any XML that maps to no member during deserialization, and the Version
 * attribute is exposed read-only through the interface.
 */
#region

using System;
using System.Xml;
using System.Xml.Serialization;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using SympholightCore.ShowManagement.Persistence.ContentModel;
using SympholightCore.ShowManagement.Persistence.CooperationModel;
using SympholightCore.ShowManagement.Persistence.DistributedData;
using SympholightCore.ShowManagement.Persistence.EDmx;
using SympholightCore.ShowManagement.Persistence.LayoutModel;
using SympholightCore.ShowManagement.Persistence.RdmModel;
using SympholightCore.ShowManagement.Persistence.SceneModel;
using SympholightCore.ShowManagement.Persistence.ScriptModel;
using SympholightCore.ShowManagement.Persistence.ShowSettings;
using SympholightCore.ShowManagement.Persistence.SystemModel;
using SympholightCore.ShowManagement.Persistence.TimelineLayoutModel;
using SympholightCore.ShowManagement.Persistence.TriggerModel;
using SympholightCore.ShowManagement.Persistence.WireModel;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;

#endregion

namespace SympholightCore.ShowManagement.Persistence
{
    /// <summary>
    /// A derived model missing from this list cannot be serialized through a base-typed reference,
    /// because XmlSerializer throws InvalidOperationException for derived types it was not told
    /// about.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PersistentSystemModel))]
    [XmlInclude(typeof(PersistentCooperationModel))]
    [XmlInclude(typeof(PersistentLayoutModel))]
    [XmlInclude(typeof(PersistentWireModel))]
    [XmlInclude(typeof(PersistentSceneModel))]
    [XmlInclude(typeof(PersistentRdmModel))]
    [XmlInclude(typeof(PersistentContentModel))]
    [XmlInclude(typeof(PersistentScriptModel))]
    [XmlInclude(typeof(PersistentWorkflowModel))]
    [XmlInclude(typeof(PersistentTriggerModel))]
    [XmlInclude(typeof(PersistentTimelineLayoutModel))]
    [XmlInclude(typeof(PersistentShowSettingsContainer))]
    [XmlInclude(typeof(PersistentArtNetModel))]
    [XmlInclude(typeof(PersistentStreamingAcnModel))]
    [XmlInclude(typeof(PersistentDistributedDataStorage))]
    public abstract class PersistentModel : IPersistentModel
    {
        /// <summary>
        /// Receives attributes of the model element that match no member, so they are collected on
        /// read instead of being dropped.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] UnknownAttributes;

        [XmlAnyElement]
        public XmlElement[] UnknownElements;

        [XmlAttribute]
        public int Version;

        public abstract string ModelDescription { get; }

        /// <summary>
        /// A field cannot implement an interface property, so this explicit implementation exposes
        /// the serialized field as a read-only value.
        /// </summary>
        int IPersistentModel.Version { get { return Version; } }
    }
}
