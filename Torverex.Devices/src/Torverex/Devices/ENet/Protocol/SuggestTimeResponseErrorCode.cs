/*
 * Suggest-time reply codes: 0 is Ok, and 1 is the single error case.
 */
namespace Torverex.Devices.ENet.Protocol
{
    public enum SuggestTimeResponseErrorCode
    {
        Ok = 0,
        Time = 1
    }
}
