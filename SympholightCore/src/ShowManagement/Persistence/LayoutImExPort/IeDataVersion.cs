/*
 * Reads or writes only the ModelVersionNo attribute of a Data root. XmlSerializer skips child
 * elements this type does not map, so a full Data document can be read this way to get only its
 * version.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlRoot("Data")]
    public class IeDataVersion : IIeItem, IDisposable
    {
        /// <summary>
        /// Defaults the version to 1.
        /// </summary>
        public IeDataVersion() : this(1)
        {
        }

        public IeDataVersion(int modelVersionNo)
        {
            Parent = null;
            ModelVersionNo = modelVersionNo;
            Name = "Data";
        }

        public void Dispose()
        {
            Parent = null;
        }

        [XmlAttribute]
        public int ModelVersionNo { get; set; }

        [XmlIgnore]
        public string Name { get; set; }

        [XmlIgnore]
        public IIeItem Parent { get; set; }
        public void OnDeserialized(IIeItem parent)
        {
            Parent = null;
        }

        public IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDataVersion();
        }
    }
}
