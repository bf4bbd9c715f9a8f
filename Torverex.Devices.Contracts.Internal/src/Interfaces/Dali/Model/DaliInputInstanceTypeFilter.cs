/*
 * Filter values for DALI input instance types. The values 0 to 31 each select one type and 32
 * selects all of them. Where a Description includes a number, that number equals the member's
 * value, so a choice list shows the code next to the text.
 */
namespace Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model
{
    public enum DaliInputInstanceTypeFilter
    {
        [System.ComponentModel.Description("Generic (0)")]
        Generic = 0,

        [System.ComponentModel.Description("Push Button (1)")]
        PushButton = 1,

        [System.ComponentModel.Description("Absolute Input (2)")]
        AbsoluteInput = 2,

        /// <summary>
        /// OccupancySensor is shown to users as "Motion Detector", and its value 3 is the occupancy
        /// sensor type.
        /// </summary>
        [System.ComponentModel.Description("Motion Detector (3)")]
        OccupancySensor = 3,

        [System.ComponentModel.Description("Light Sensor (4)")]
        LightSensor = 4,

        /// <summary>
        /// Types 5 to 31 have no named meaning here and are listed only by number. This still lets
        /// any value from 0 to 31 be chosen as a filter.
        /// </summary>
        [System.ComponentModel.Description("Type 5")]
        Type5 = 5,

        [System.ComponentModel.Description("Type 6")]
        Type6 = 6,

        [System.ComponentModel.Description("Type 7")]
        Type7 = 7,

        [System.ComponentModel.Description("Type 8")]
        Type8 = 8,

        [System.ComponentModel.Description("Type 9")]
        Type9 = 9,

        [System.ComponentModel.Description("Type 10")]
        Type10 = 10,

        [System.ComponentModel.Description("Type 11")]
        Type11 = 11,

        [System.ComponentModel.Description("Type 12")]
        Type12 = 12,

        [System.ComponentModel.Description("Type 13")]
        Type13 = 13,

        [System.ComponentModel.Description("Type 14")]
        Type14 = 14,

        [System.ComponentModel.Description("Type 15")]
        Type15 = 15,

        [System.ComponentModel.Description("Type 16")]
        Type16 = 16,

        [System.ComponentModel.Description("Type 17")]
        Type17 = 17,

        [System.ComponentModel.Description("Type 18")]
        Type18 = 18,

        [System.ComponentModel.Description("Type 19")]
        Type19 = 19,

        [System.ComponentModel.Description("Type 20")]
        Type20 = 20,

        [System.ComponentModel.Description("Type 21")]
        Type21 = 21,

        [System.ComponentModel.Description("Type 22")]
        Type22 = 22,

        [System.ComponentModel.Description("Type 23")]
        Type23 = 23,

        [System.ComponentModel.Description("Type 24")]
        Type24 = 24,

        [System.ComponentModel.Description("Type 25")]
        Type25 = 25,

        [System.ComponentModel.Description("Type 26")]
        Type26 = 26,

        [System.ComponentModel.Description("Type 27")]
        Type27 = 27,

        [System.ComponentModel.Description("Type 28")]
        Type28 = 28,

        [System.ComponentModel.Description("Type 29")]
        Type29 = 29,

        [System.ComponentModel.Description("Type 30")]
        Type30 = 30,

        [System.ComponentModel.Description("Type 31")]
        Type31 = 31,

        /// <summary>
        /// All is 32, one past the largest single type 31, so it never equals a real instance type
        /// and stands for every type at once.
        /// </summary>
        [System.ComponentModel.Description("All Instance Types (32)")]
        All = 32,
    }
}
