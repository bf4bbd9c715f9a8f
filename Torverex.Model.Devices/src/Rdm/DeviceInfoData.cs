/*
 * Holds a device's identity and DMX layout as one value, which RdmDevice stores whole in a single
 * distributed property. The DataMember orders fix the field sequence for data contract
 * serialization. A default instance, with every field zero, is RdmDevice's initial value.
 */
using System.Runtime.Serialization;

namespace Torverex.Model.Devices.Rdm;

[DataContract]
public struct DeviceInfoData
{
    [DataMember(Order = 0)] 
    public Version ProtocolVersion;
    
    [DataMember(Order = 1)] 
    public ushort DeviceModelId;
    
    [DataMember(Order = 2)] 
    public ProductCategory ProductCategory;
    
    [DataMember(Order = 3)] 
    public uint SoftwareVersionId;
    
    [DataMember(Order = 4)] 
    public ushort SubDeviceCount;
    
    [DataMember(Order = 5)] 
    public byte SensorCount;
    
    [DataMember(Order = 6)] 
    public ushort DmxFootprint;
    
    [DataMember(Order = 7)] 
    public byte DmxPersonalityCount;
    
    [DataMember(Order = 8)] 
    public byte DmxPersonality;
}
