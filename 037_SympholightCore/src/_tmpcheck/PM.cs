#region

using System;
using System.Xml;
using System.Xml.Serialization;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

#endregion

namespace SympholightCore.ShowManagement.Persistence
{
    /// <summary>
    /// Base for every model stored in a show file. Each concrete model must be listed in an
    /// model list.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TmpModel))]
    public abstract class PersistentModel : IPersistentModel
    {
        /// <summary>
        /// Receives attributes of a model element that no field maps to, so data this program does
        /// not recognise is kept on read.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] UnknownAttributes;

        /// <summary>
        /// Receives child elements of a model element that no field maps to.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] UnknownElements;

        /// <summary>
        /// Per-model format version, written as an XML attribute and exposed through
        /// IPersistentModel.
        /// </summary>
        [XmlAttribute]
        public int Version;

        public abstract string ModelDescription { get; }

        int IPersistentModel.Version { get { return Version; } }
    }
}

namespace SympholightCore.ShowManagement.Persistence
{
    public sealed class TmpModel : PersistentModel
    {
        public string Text;
        public override string ModelDescription => "Tmp";
    }
}
