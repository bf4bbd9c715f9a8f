/*
 * Stores one background image for layout import/export: the base item carries name, id and
 * geometry, and this type adds the image payload and can make a detached copy under a new parent.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("BackgroundImage")]
    public class IeBackgroundImage : IeBackgroundItem
    {
        /// <summary>
        /// Written as a child element rather than an attribute. ShallowCopy passes the same string
        /// reference to the copy.
        /// </summary>
        [XmlElement]
        public string ImageData;

        public IeBackgroundImage()
            : this(null, string.Empty, Guid.Empty, 0, 0, 0)
        {
        }

        public IeBackgroundImage(IIeItem parent, string name, Guid id,
            double posX = 0d, double posY = 0d, double posZ = 0d,
            double width = 100d, double height = 100d,
            double rotZ = 0d, double rotY = 1d, double rotX = 1d)
            : base(parent, name, id, posX, posY, posZ, width, height, rotZ, rotY, rotX)
        {
        }

        public override void Dispose()
        {
            Parent = null;
        }

        public override void OnDeserialized(IIeItem parent)
        {
            base.OnDeserialized(parent);
        }

        /// <summary>
        /// Copies geometry, ImageData and Comment into a new image whose Parent is the given item.
        /// The source keeps its own Parent.
        /// </summary>
        public override IIeItem ShallowCopy(IIeItem parent)
        {
            var item = new IeBackgroundImage(parent, Name, Id, PosX, PosY, PosZ, Width, Height, RotZ, RotY, RotX)
            {
                ImageData = ImageData,
                Comment = Comment,
            };
            return item;
        }
    }
}
