/*
 * Serializes a background element with a position, size and rotation for layout import/export, and
 * is the base for image and label items. XmlInclude lets a list typed as this base hold image and
 * label entries, which are written under their own element names. Parent is never written: it is
 * set by the constructor, by ShallowCopy, or by the owning list when the item is added.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("BackgroundItem")]
    [XmlInclude(typeof(IeBackgroundImage))]
    [XmlInclude(typeof(IeBackgroundLabel))]
    [Guid("17548585-2F0E-44C4-90B6-405972F85661")]
    public class IeBackgroundItem : IIeItem
    {
        [XmlElement]
        public string Comment;

        public IeBackgroundItem()
            : this(null, string.Empty, Guid.Empty, 0d, 0d, 0d, 100d, 100d, 0d, 1d, 1d)
        {
        }

        /// <summary>
        /// The defaults give a 100 by 100 item at the origin, with RotZ 0 and RotY and RotX 1.
        /// </summary>
        public IeBackgroundItem(IIeItem parent, string name, Guid id, 
            double posX = 0d, double posY = 0d, double posZ = 0d,
            double width = 100d, double height = 100d, 
            double rotZ = 0d, double rotY = 1d, double rotX = 1d)
        {
            Parent = parent;
            Name = name;
            Id = id;
            PosX = posX;
            PosY = posY;
            PosZ = posZ;
            Width = width;
            Height = height;
            RotZ = rotZ;
            RotY = rotY;
            RotX = rotX;
        }
        
        public virtual void Dispose()
        {
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public double PosX { get; set; }

        [XmlAttribute]
        public double PosY { get; set; }

        [XmlAttribute]
        public double PosZ { get; set; }

        [XmlAttribute]
        public double Width { get; set; }

        [XmlAttribute]
        public double Height { get; set; }

        [XmlAttribute]
        public double RotZ { get; set; }
        [XmlAttribute]
        public double RotY { get; set; }
        [XmlAttribute]
        public double RotX { get; set; }

        /// <summary>
        /// Does nothing at this level, so a deserialized background item gets its Parent only when
        /// a list adds it or sets it by index.
        /// </summary>
        public virtual void OnDeserialized(IIeItem parent)
        {
        }

        public virtual IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeBackgroundItem(parent, Name, Id, PosX, PosY, PosZ, Width, Height, RotZ, RotY, RotX);
        }
    }
}
