using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.ScriptModel
{
    /// <summary>
    /// The scripts of a show as stored in a project. Version 1 stored no script ids; version 2
    /// stores one per script.
    /// </summary>
    [Serializable]
    public sealed class PersistentScriptModel : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("Script")]
        public List<PersistentScript> Scripts;

        /// <summary>
        /// Fixed description for this persisted model.
        /// </summary>
        public override string ModelDescription => "Scripts";
    }

    /// <summary>
    /// One stored script.
    /// </summary>
    [Serializable]
    public sealed class PersistentScript
    {
        [XmlAttribute]
        public Guid Id;

        [XmlAttribute]
        public string Name;

        [XmlElement]
        public string Code;
    }
}
