/*
 * Describes a fixture serialized as the XML type DmxFixture. The IeLayoutItem base holds its
 * identity, family, position, rotation and scale, and this type adds a universe Guid and a start
 * address as attributes.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("DmxFixture")]
    public class IeDmxFixture : IeLayoutItem
    {
        /// <summary>
        /// Parameterless constructor for XmlSerializer. The name, device type and manufacturer
        /// start empty, the family is None and the Id is Guid.Empty.
        /// </summary>
        public IeDmxFixture() : this(
                null,
                string.Empty,
                string.Empty,
                string.Empty,
                LayoutItemFamily.None,
                Guid.Empty) { }

        /// <summary>
        /// Optional transform arguments default to zero position and rotation and to unit scale.
        /// The body sets UniverseId to Guid.Empty, and StartAddress is left at 0.
        /// </summary>
        public IeDmxFixture(IIeItem parent,
                            string name,
                            string deviceType,
                            string manufacturer,
                            LayoutItemFamily itemFamily,
                            Guid id,
                            double posX = 0,
                            double posY = 0,
                            double posZ = 0,
                            double rotZ = 0,
                            double rotY = 0,
                            double rotX = 0,
                            double scaleX = 1,
                            double scaleY = 1,
                            double scaleZ = 1) : base(parent,
                                                      name,
                                                      deviceType,
                                                      manufacturer,
                                                      itemFamily,
                                                      id,
                                                      posX,
                                                      posY,
                                                      posZ,
                                                      rotZ,
                                                      rotY,
                                                      rotX,
                                                      scaleX,
                                                      scaleY,
                                                      scaleZ)
        {
            UniverseId = Guid.Empty;
        }

        /// <summary>
        /// Stays Guid.Empty unless it is set after construction.
        /// </summary>
        [XmlAttribute]
        public Guid UniverseId { get; set; }

        [XmlAttribute]
        public int StartAddress { get; set; }

        /// <summary>
        /// Base fields go through the constructor, which resets UniverseId. The initializer then
        /// restores UniverseId and StartAddress from this fixture, so both survive the copy. For
        /// example, a fixture with StartAddress 17 copies with 17, not 0.
        /// </summary>
        public override IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDmxFixture(parent,
                                    Name,
                                    DeviceType,
                                    Manufacturer,
                                    ItemFamily,
                                    Id,
                                    PosX,
                                    PosY,
                                    PosZ,
                                    RotZ,
                                    RotY,
                                    RotX,
                                    ScaleX,
                                    ScaleY,
                                    ScaleZ) { StartAddress = StartAddress, UniverseId = UniverseId };
        }
    }
}
