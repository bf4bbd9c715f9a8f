using System;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// Stores common device info.
    /// </summary>
    public class CommonDeviceInfo : IDisplayContentProvider
    {
        private readonly string _deviceAddress;
        private readonly string _deviceName;
        private readonly string _deviceType;
        private readonly string _extraInfo;

        /// <summary>
        /// Type and address are required and throw when null; an empty or null name is replaced so
        /// the display never shows a blank name field.
        /// </summary>
        public CommonDeviceInfo(string type, string address, string name, string extraInfo = null)
        {
            if (type == null)
            {
                throw new ArgumentNullException($"{nameof(type)}");
            }

            if (address == null)
            {
                throw new ArgumentNullException($"{nameof(address)}");
            }

            _deviceName = string.IsNullOrEmpty(name) ? $"(unknown)" : name;
            _deviceAddress = address;
            _deviceType = type;
            _extraInfo = extraInfo;
        }

        /// <summary>
        /// Return the device type.
        /// </summary>
        public string Type
        {
            get { return _deviceType; }
        }

        /// <summary>
        /// Return the device address.
        /// </summary>
        public string Address
        {
            get { return _deviceAddress; }
        }

        /// <summary>
        /// Return the device name.
        /// </summary>
        public string Name
        {
            get { return _deviceName; }
        }

        /// <summary>
        /// Return extra info.
        /// </summary>
        public string ExtraInfo
        {
            get { return _extraInfo; }
        }

        /// <summary>
        /// Returns a display version of the device.
        /// </summary>
        /// <returns></returns>
        public string ToDisplayText()
        {
            // Each field is centred and cut to 20 characters and joined with colons; the extra
            // info field is appended only when one was supplied, so most devices show three
            // fields.
            return _extraInfo != null
                ? $"{DisplayPage.CenterText(Type)}:{DisplayPage.CenterText(Address)}:{DisplayPage.CenterText(Name)}:{DisplayPage.CenterText(_extraInfo)}"
                : $"{DisplayPage.CenterText(Type)}:{DisplayPage.CenterText(Address)}:{DisplayPage.CenterText(Name)}";
        }
    }
}
