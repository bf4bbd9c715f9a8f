/*
 * XML-serializable Streaming ACN model holding the list of universe mappings, each written as a
 * UniverseConfiguration element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.EDmx
{
    [Serializable]
    public sealed class PersistentStreamingAcnModel : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("UniverseConfiguration")]
        public List<PersistentStreamingAcnUniverseConfiguration> UniverseMappings;

        public override string ModelDescription => "Streaming ACN";
    }
}
