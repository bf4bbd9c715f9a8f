/*
 * Whether a held value is confirmed, unconfirmed or unknown; the default is Confirmed.
 */
namespace Torverex.Devices.Rdm.Enum
{
    public enum RdmValueState
    {
        Confirmed,
        Unconfirmed,
        Unknown
    }
}
