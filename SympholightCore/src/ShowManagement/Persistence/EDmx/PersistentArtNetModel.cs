/*
 * XML-serializable Art-Net model holding the list of universe mappings, each written as a
 * UniverseConfiguration element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    [Serializable]
    public sealed class PersistentArtNetModel : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("UniverseConfiguration")]
        public List<PersistentArtNetUniverseConfiguration> UniverseMappings;

        public override string ModelDescription => "Art-Net";
    }
}
