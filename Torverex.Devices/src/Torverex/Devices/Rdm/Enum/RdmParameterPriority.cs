/*
 * Five priority levels whose values run upward from Always (0) to Never (4).
 */
namespace Torverex.Devices.Rdm.Enum
{
    public enum RdmParameterPriority : byte
    {
        Always = 0,

        Often = 1,

        Rare = 2,

        Once = 3,

        Never = 4
    }
}
