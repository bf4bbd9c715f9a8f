using System;
using System.Xml.Serialization;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    /// <summary>
    /// The base type for fixtures placed on a layout. XmlInclude lets the serializer read and write
    /// the DMX and DALI subtypes through this type.
    /// </summary>
    [Serializable]
    [XmlType("LayoutItem")]
    [XmlInclude(typeof(IeDmxFixture))]
    [XmlInclude(typeof(IeDaliFixture))]
    public class IeLayoutItem : IIeItem
    {
        /// <summary>
        /// The parameterless constructor is for the serializer.
        /// </summary>
        public IeLayoutItem()
            : this(null, string.Empty, string.Empty, string.Empty, LayoutItemFamily.None, Guid.Empty)
        {
        }

        /// <summary>
        /// Defaults give an unrotated item at the origin with scale 1 on every axis.
        /// </summary>
        public IeLayoutItem(IIeItem parent, string name, string deviceType, string manufacturer,
            LayoutItemFamily itemFamily, Guid id,
            double posX = 0, double posY = 0, double posZ = 0,
            double rotZ = 0, double rotY = 0, double rotX = 0,
            double scaleX = 1, double scaleY = 1, double scaleZ = 1)
        {
            Parent = parent;
            Name = name;
            DeviceType = deviceType;
            Manufacturer = manufacturer;
            ItemFamily = itemFamily;
            Id = id;
            PosX = posX;
            PosY = posY;
            PosZ = posZ;
            RotZ = rotZ;
            RotY = rotY;
            RotX = rotX;
            ScaleX = scaleX;
            ScaleY = scaleY;
            ScaleZ = scaleZ;
        }

        /// <summary>
        /// Cuts the links to the parent and to the objects created on import.
        /// </summary>
        public virtual void Dispose()
        {
            SystemDevice = null;
            LayoutItem = null;
            Parent = null;
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string DeviceType { get; set; }

        [XmlAttribute]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Not serialized; after loading it comes from the item type that holds the item.
        /// </summary>
        [XmlIgnore]
        public LayoutItemFamily ItemFamily { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public double PosX { get; set; }

        [XmlAttribute]
        public double PosY { get; set; }

        [XmlAttribute]
        public double PosZ { get; set; }

        [XmlAttribute]
        public double RotZ { get; set; }

        [XmlAttribute]
        public double RotY { get; set; }

        [XmlAttribute]
        public double RotX { get; set; }

        [XmlAttribute]
        public double ScaleX { get; set; }

        [XmlAttribute]
        public double ScaleY { get; set; }

        [XmlAttribute]
        public double ScaleZ { get; set; }

        /// <summary>
        /// The system device created for this item on import; set only while the program runs.
        /// </summary>
        [XmlIgnore]
        public ISystemDevice SystemDevice { get; set; }

        /// <summary>
        /// The layout item created for this item on import; set only while the program runs.
        /// </summary>
        [XmlIgnore]
        public Torverex.Devices.Arrangement.LayoutItem LayoutItem { get; set; }

        /// <summary>
        /// The family is taken over from the item type that holds the item.
        /// </summary>
        public virtual void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
            if (parent is IeLayoutItems items)
            {
                ItemFamily = items.ItemFamily;
            }
        }

        /// <summary>
        /// The links to the objects created on import are not copied.
        /// </summary>
        public virtual IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeLayoutItem(parent, Name, DeviceType, Manufacturer, ItemFamily, Id,
                PosX, PosY, PosZ, RotZ, RotY, RotX, ScaleX, ScaleY, ScaleZ);
        }
    }
}
