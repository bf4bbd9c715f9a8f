/*
 * Holds a snapshot of one controller's network identity, update flags, firmware and sensors behind
 * the IControllerInfo contract. Each property reads a private backing field and has an internal
 * setter, so code outside this assembly can only read while code inside fills the fields one by
 * one. Setters store values exactly as given, with no checks, no locking and no change
 * notification, so a reader can see an object that is only partly filled.
 */
namespace Torverex.Devices.DeviceManagement
{
    public class ControllerInfo : Torverex.Contracts.Devices.IControllerInfo
    {
        private bool _isOnline;
        private bool _isAvailable;
        /// <summary>
        /// Nullable, so it carries a third state besides true and false; the getter returns null
        /// until a setter stores a value.
        /// </summary>
        private bool? _isInBootLoader;
        private bool _isUpdateAvailable;
        private bool _isCriticalUpdateAvailable;
        private System.Net.IPAddress _ipAddress;
        private System.Net.IPAddress _connectedTo;
        private System.Net.NetworkInformation.PhysicalAddress _macAddress;
        private string _liveName;
        private string _displayName;
        private string _deviceType;
        private string _manufacturer;
        private string _firmwareVersion;
        /// <summary>
        /// Stays Guid.Empty until the internal setter assigns it, since the constructor sets
        /// nothing.
        /// </summary>
        private System.Guid _id;
        /// <summary>
        /// The getter hands out this array reference itself, so a caller can replace its elements;
        /// it is null until assigned.
        /// </summary>
        private Torverex.Contracts.Devices.ISensorInfo[] _sensors;
        private bool _isInProject;

        /// <summary>
        /// Leaves every field at its default: false for the booleans, null for the addresses,
        /// strings and sensors, and Guid.Empty for Id.
        /// </summary>
        public ControllerInfo()
        {
        }

        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            internal set
            {
                _isOnline = value;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _isAvailable;
            }
            internal set
            {
                _isAvailable = value;
            }
        }

        public bool? IsInBootLoader
        {
            get
            {
                return _isInBootLoader;
            }
            internal set
            {
                _isInBootLoader = value;
            }
        }

        public bool IsUpdateAvailable
        {
            get
            {
                return _isUpdateAvailable;
            }
            internal set
            {
                _isUpdateAvailable = value;
            }
        }

        public bool IsCriticalUpdateAvailable
        {
            get
            {
                return _isCriticalUpdateAvailable;
            }
            internal set
            {
                _isCriticalUpdateAvailable = value;
            }
        }

        public System.Net.IPAddress IpAddress
        {
            get
            {
                return _ipAddress;
            }
            internal set
            {
                _ipAddress = value;
            }
        }

        /// <summary>
        /// Stored apart from IpAddress in its own field, so the two addresses are set independently
        /// of each other.
        /// </summary>
        public System.Net.IPAddress ConnectedTo
        {
            get
            {
                return _connectedTo;
            }
            internal set
            {
                _connectedTo = value;
            }
        }

        public System.Net.NetworkInformation.PhysicalAddress MacAddress
        {
            get
            {
                return _macAddress;
            }
            internal set
            {
                _macAddress = value;
            }
        }

        public string LiveName
        {
            get
            {
                return _liveName;
            }
            internal set
            {
                _liveName = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            internal set
            {
                _displayName = value;
            }
        }

        /// <summary>
        /// Exposes the _deviceType field under the name Type.
        /// </summary>
        public string Type
        {
            get
            {
                return _deviceType;
            }
            internal set
            {
                _deviceType = value;
            }
        }

        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            internal set
            {
                _manufacturer = value;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            internal set
            {
                _firmwareVersion = value;
            }
        }

        public System.Guid Id
        {
            get
            {
                return _id;
            }
            internal set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Stores the array without copying, so later changes to that array's elements by whoever
        /// passed it in show up here too.
        /// </summary>
        public Torverex.Contracts.Devices.ISensorInfo[] Sensors
        {
            get
            {
                return _sensors;
            }
            internal set
            {
                _sensors = value;
            }
        }

        public bool IsInProject
        {
            get
            {
                return _isInProject;
            }
            internal set
            {
                _isInProject = value;
            }
        }
    }
}
