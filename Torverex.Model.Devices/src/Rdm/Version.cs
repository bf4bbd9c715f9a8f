/*
 * A two-part major.minor version held as bytes; ToString renders Major 1, Minor 0 as 1.0.
 */
using System.Runtime.Serialization;

namespace Torverex.Model.Devices.Rdm;

[DataContract]
public struct Version
{
    public Version(byte major, byte minor)
    {
        Major = major;
        Minor = minor;
    }

    [DataMember(Order = 0)]
    public byte Major;

    [DataMember(Order = 1)]
    public byte Minor;

    public override string ToString() => $"{Major}.{Minor}";
}
