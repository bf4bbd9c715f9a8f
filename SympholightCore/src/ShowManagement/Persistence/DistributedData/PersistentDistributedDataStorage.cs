/*
 * XML-serializable form of distributed data: a list of repositories, each written as a Repository
 * element, described as DistributedDataStorage.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.DistributedData
{
    [Serializable]
    public sealed class PersistentDistributedDataStorage : PersistentModel
    {
        [XmlArray]
        [XmlArrayItem("Repository")]
        public List<PersistentDistributedRepository> Repositories;

        public override string ModelDescription => "DistributedDataStorage";
    }
}
