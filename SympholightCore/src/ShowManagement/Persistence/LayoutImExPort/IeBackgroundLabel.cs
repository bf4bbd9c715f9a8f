/*
 * Serializes a text label placed on a layout background, adding text content and its colors,
 * alignment and font settings to the base item's geometry. The formatting values are kept as plain
 * strings plus a numeric font size, so they are written and read back as attributes without
 * interpretation here. ShallowCopy moves every one of these fields, plus Comment, into a new label
 * under a new parent.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("BackgroundLabel")]
    public class IeBackgroundLabel : IeBackgroundItem
    {
        /// <summary>
        /// The only label field written as an element. All the formatting fields below are
        /// attributes.
        /// </summary>
        [XmlElement]
        public string TextData;
        [XmlAttribute]
        public string HorizontalAlignment;
        [XmlAttribute]
        public string VerticalAlignment;
        [XmlAttribute]
        public string ForegroundColor;
        [XmlAttribute]
        public string BackgroundColor;
        [XmlAttribute]
        public string Font;
        [XmlAttribute]
        public double FontSize;
        [XmlAttribute]
        public string FontStretch;
        [XmlAttribute]
        public string FontStyle;
        [XmlAttribute]
        public string FontWeight;

        public IeBackgroundLabel()
            : this(null, string.Empty, Guid.Empty, 0, 0, 0)
        {
        }

        public IeBackgroundLabel(IIeItem parent, string name, Guid id,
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
        /// Copies each label field by value or by string reference. The new label's Parent is the
        /// argument, not this label's Parent.
        /// </summary>
        public override IIeItem ShallowCopy(IIeItem parent)
        {
            var item = new IeBackgroundLabel(parent, Name, Id, PosX, PosY, PosZ, Width, Height, RotZ, RotY, RotX)
            {
                TextData = TextData,
                Comment = Comment,
                Font = Font,
                FontStretch = FontStretch,
                FontSize = FontSize,
                FontStyle = FontStyle,
                FontWeight = FontWeight,
                ForegroundColor = ForegroundColor,
                BackgroundColor = BackgroundColor,
                HorizontalAlignment = HorizontalAlignment,
                VerticalAlignment = VerticalAlignment,
            };
            return item;
        }
    }
}
