/*
 * Controller serialized as the XML type IpController. It holds its address as an IPAddress and
 * writes it as a text attribute.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace SympholightCore.ShowManagement.Persistence.LayoutImExPort
{
    [Serializable]
    [XmlType("IpController")]
    public class IeIpController : IeController
    {
        /// <summary>
        /// Defaults are IPAddress.None, Guid.Empty and an empty device type.
        /// </summary>
        public IeIpController() : this(null, "IpController", Guid.Empty, string.Empty, IPAddress.None) { }

        public IeIpController(IIeItem parent, string name,
                              Guid id, string deviceType, IPAddress ipAddress) : base(parent, name, id, deviceType)
        {
            IpAddress = ipAddress;
        }

        /// <summary>
        /// This method hides the base Dispose rather than overriding it. IeControllers.Dispose
        /// calls Dispose through an IeController reference, so it runs only the base method.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            Parent = null;
        }

        /// <summary>
        /// IpAddress is excluded from XML and carried through this string instead. IPAddress.Parse
        /// throws on text that is not a valid address.
        /// </summary>
        [XmlAttribute("IpAddress")]
        public string XmlIpAddress
        {
            get => IpAddress.ToString();
            set => IpAddress = IPAddress.Parse(value);
        }

        [XmlIgnore]
        public IPAddress IpAddress { get; set; }

        public override void OnDeserialized(IIeItem parent)
        {
            base.OnDeserialized(parent);
        }

        public override IIeItem ShallowCopy(IIeItem parent)
        {
            return new IeIpController(parent,
                    Name,
                    Id,
                    DeviceType,
                    IpAddress);
        }
    }
}
