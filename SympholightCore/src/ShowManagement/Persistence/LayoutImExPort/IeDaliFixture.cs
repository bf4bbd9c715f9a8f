/*
 * Describes a fixture serialized as the XML type DaliFixture. The IeLayoutItem base holds its
 * identity, family, position, rotation and scale, and this type adds a LineId Guid as an
 * attribute.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("DaliFixture")]
    public class IeDaliFixture : IeLayoutItem
    {
        /// <summary>
        /// Parameterless constructor for XmlSerializer. It starts from the name "DaliFixture", an
        /// empty device type and manufacturer, family None and Guid.Empty.
        /// </summary>
        public IeDaliFixture() : this(
                                             null,
                                             "DaliFixture",
                                             string.Empty,
                                             string.Empty,
                                             LayoutItemFamily.None,
                                             Guid.Empty) { }

        /// <summary>
        /// Passes every argument to the base unchanged. Position and rotation default to 0 and
        /// scale to 1, so a fixture built with only the required arguments sits at the origin,
        /// unrotated and at unit scale. LineId is not a parameter and stays Guid.Empty until it is
        /// set.
        /// </summary>
        public IeDaliFixture(IIeItem parent,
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
                                                       scaleZ) { }

        /// <summary>
        /// Written as an XML attribute; it holds Guid.Empty when never assigned.
        /// </summary>
        [XmlAttribute]
        public Guid LineId { get; set; }

        /// <summary>
        /// Copies the base fields through the constructor and LineId through the object
        /// initializer, which runs after the constructor. The new fixture takes the given parent
        /// instead of this fixture's parent.
        /// </summary>
        public override IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeDaliFixture(parent,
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
                                     ScaleZ) { LineId = LineId };
        }
    }
}
