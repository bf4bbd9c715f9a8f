/*
 * The dimming curve stored as one byte, with 0 meaning logarithmic and 1 meaning linear.
 * ILiveDaliBallast uses this type for its curve setting and curve command.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model
{
    public enum DaliBallastDimmingCurveType : byte
    {
        [System.ComponentModel.Description("Logarithmic")]
        Logarithmic = 0b_0,

        [System.ComponentModel.Description("Linear")]
        Linear = 0b_1,
    }
}
