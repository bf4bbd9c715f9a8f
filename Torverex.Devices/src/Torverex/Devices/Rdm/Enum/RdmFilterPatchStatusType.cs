/*
 * Filter choices for showing patched or unpatched items; ShowPatched, value 0, is the default.
 */
namespace Torverex.Devices.Rdm.Enum
{
    public enum RdmFilterPatchStatusType
    {
        ShowPatched,
        ShowUnpatched
    }
}
