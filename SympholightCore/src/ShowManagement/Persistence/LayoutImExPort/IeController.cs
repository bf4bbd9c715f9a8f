/*
 * Describes a controller device for layout import/export and owns its bus list, which the
 * constructor creates with this controller as the list's parent. Disposing the controller drops
 * its Parent and then disposes the bus list.
 */
using System;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("Controller")]
    public class IeController : IIeItem
    {
        public IeController()
            : this(null, "Controller", Guid.Empty, string.Empty)
        {
        }

        public IeController(IIeItem parent, string name, Guid id, string deviceType)
        {
            Parent = parent;
            Name = name;
            Id = id;
            DeviceType = deviceType;

            Buses = new IeControllerBuses(this);
        }

        public void Dispose()
        {
            Parent = null;
            Buses?.Dispose();
        }

        [XmlIgnore]
        public IIeItem Parent { get; set; }
        [XmlAttribute]
        public string DeviceType { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public Guid Id { get; set; }
        
        /// <summary>
        /// Get-only, so XmlSerializer fills the instance made in the constructor instead of
        /// replacing it. Each bus it adds gets this list as Parent.
        /// </summary>
        [XmlArray("Buses")]
        public IeControllerBuses Buses { get; }

        public virtual void OnDeserialized(IIeItem parent)
        {
            Parent = parent;
        }

        public virtual IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeController(parent, Name, Id, DeviceType);
        }
    }
}
