/*
 * Three status filter levels; an unset field defaults to ShowOk, value 0.
 */
namespace Torverex.Devices.Rdm.Enum
{
    public enum RdmFilterStatusType
    {
        ShowOk,
        ShowWarning,
        ShowError
    }
}
