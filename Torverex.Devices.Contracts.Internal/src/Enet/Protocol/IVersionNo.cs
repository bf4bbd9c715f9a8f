/*
 * Describes a version number made of major and minor bytes and a 16-bit build, which can be
 * compared, checked for equality and hashed.
 */
namespace Torverex.Devices.Contracts.Internal.Enet.Protocol
{
    public interface IVersionNo
    {
        ushort Build { get; }
        byte Minor { get; }
        byte Major { get; }
        string ToString();
        int CompareTo(IVersionNo other);
        bool Equals(object obj);
        bool Equals(IVersionNo other);
        int GetHashCode();
    }
}
