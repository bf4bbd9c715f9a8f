using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.SceneModel
{
    /// <summary>
    /// The scenes of a show as stored in a project.
    /// </summary>
    [Serializable]
    public sealed class PersistentSceneModel : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("Scene")]
        public List<PersistentScene> Scenes;

        /// <summary>
        /// Fixed description for this persisted model.
        /// </summary>
        public override string ModelDescription => "Scenes";
    }

    /// <summary>
    /// One scene: the layout group it targets, its content object and the devices it touches.
    /// </summary>
    [Serializable]
    public sealed class PersistentScene
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public Guid Group;

        [XmlAttribute]
        public Guid Content;

        [XmlArray]
        [XmlArrayItem("Device")]
        public List<Guid> TouchedDevices = new List<Guid>();
    }
}
