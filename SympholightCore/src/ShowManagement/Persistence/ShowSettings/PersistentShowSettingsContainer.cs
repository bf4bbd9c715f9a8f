using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.ShowSettings
{
    /// <summary>
    /// The show settings (name and value pairs of the show's settings container) as stored in a
    /// project.
    /// </summary>
    [Serializable]
    public sealed class PersistentShowSettingsContainer : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("Setting")]
        public List<PersistentShowSetting> Settings;

        /// <summary>
        /// Fixed description for this persisted model.
        /// </summary>
        public override string ModelDescription => "ShowSettings";
    }

    [Serializable]
    public sealed class PersistentShowSetting
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Value;
    }
}
