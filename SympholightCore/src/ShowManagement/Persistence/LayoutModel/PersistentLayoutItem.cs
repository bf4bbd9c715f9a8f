/*
 * Serializes one fixture's placement in a layout as XML attributes: device id, position,
 * pan/tilt/roll, scale, preview and lock flags, and group membership.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutModel
{
    [Serializable]
    public sealed class PersistentLayoutItem : IPersistentLayoutElement
    {
        [XmlAttribute]
        public Guid Device;
        [XmlAttribute]
        public double PosX;
        [XmlAttribute]
        public double PosY;
        [XmlAttribute]
        public double PosZ;
        [XmlAttribute]
        public double Pan;
        [XmlAttribute]
        public double Tilt;
        [XmlAttribute]
        public double Roll;
        [XmlAttribute]
        public double ScaleX;
        [XmlAttribute]
        public double ScaleY;
        [XmlAttribute]
        public double ScaleZ;
        [XmlAttribute]
        public Boolean Preview;
        [XmlAttribute]
        public Boolean Locked;

        /// <summary>
        /// Holds one character per group position. The RGBW migration treats 'X' as member and
        /// writes '-' for non-member.
        /// </summary>
        [XmlAttribute("Groups")]
        public string GroupMembership;

        /// <summary>
        /// Collects attributes the serializer does not map to a field, so they are written back on
        /// the next save.
        /// </summary>
        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] PreviousAttributes;

        /// <summary>
        /// Copies field by field. PreviousAttributes is shared by reference, so both items point at
        /// the same array.
        /// </summary>
        public PersistentLayoutItem Clone()
        {
            return new PersistentLayoutItem
            {
                Device = Device,
                ScaleX = ScaleX,
                ScaleY = ScaleY,
                ScaleZ = ScaleZ,
                GroupMembership = GroupMembership,
                Locked = Locked,
                Pan = Pan,
                PosX = PosX,
                PosY = PosY,
                PosZ = PosZ,
                Preview = Preview,
                PreviousAttributes = PreviousAttributes,
                Roll = Roll,
                Tilt = Tilt
            };
        }
    }
}
