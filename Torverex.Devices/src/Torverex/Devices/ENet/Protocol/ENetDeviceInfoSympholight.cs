using System;
using Torverex.Contracts.Internal;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Cyclic device info of a Sympholight engine instance: the common device info followed by
    /// the instance id, hardware base, system status, name, web server port, the loaded show, the
    /// reference clock, engine times and temperatures, the instance settings, the network port
    /// settings, backup partner, controller counts and the mute state.
    /// </summary>
    public class ENetDeviceInfoSympholight : ENetDeviceInfo
    {
        public Guid InstanceId;
        public SympholightHardwareBase HardwareBase;
        public ENetSympholightSystemStatus SystemStatus;
        public string DeviceNameUnicode;
        public ushort WebserverPort;
        public uint ShowSessionId;
        public Guid ShowSaveId;
        public ENetDateTime ShowTimestamp;
        public string ShowName;
        public Guid ReferenceClockId;
        public ushort MasterClockDistance;
        public ulong EngineStartTime;
        public ushort Position;
        public long Clock;
        public ENetTemperature CoreTemperature;
        public ENetTemperature ChassisTemperature;
        public byte EngineFps;
        public bool AutoRestoreShow;
        public bool AutomaticNodeReplacementMode;
        public short MaximumLogFileAge;
        public short TimezoneIndex;
        public ENetDateTime DateTime;
        public uint PerformanceIndex;
        public NetworkPortConfiguration NetworkPort1Configuration;
        public IpAddress NetworkPort1IpAddress;
        public IpAddress NetworkPort1SubnetMask;
        public IpAddress NetworkPort1Gateway;
        public NetworkPortConfiguration NetworkPort2Configuration;
        public IpAddress NetworkPort2IpAddress;
        public IpAddress NetworkPort2SubnetMask;
        public IpAddress NetworkPort2Gateway;
        public bool BackupEnabled;
        public IpAddress BackupPartnerAddress;
        public int ControllersInShow;
        public int ConnectedControllers;
        public bool IsMuted;

        public ENetDeviceInfoSympholight()
        {
            MessageLayer2 = MessageLayer2DeviceInfo.Sympholight;
        }
    }
}
