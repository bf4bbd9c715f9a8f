/*
 * Converts RDM parameter ids between the stored enum form and their numeric value, and classifies
 * them as well-known, manufacturer-specific or neither. The range check and the display of unknown
 * ids both go through the byte swap.
 */
using A;
using Torverex.Devices.Rdm.Logic;
using System;

namespace Torverex.Devices.Rdm.Enum
{
    public static class RdmParameterIdExtenstions
    {
        public static string ToFriendlyString(this RdmParameterId pid)
        {
            // Named enum members print their name; any other id prints its swapped numeric value
            // through the LFD.K format string.
            return IsWellKnownRdmParameterId(pid) ? pid.ToString() : string.Format(LFD.K(21541), pid.ToSwapped());
        }

        public static ushort ToSwapped(this RdmParameterId pid)
        {
            ushort id = (ushort)pid;
            // The swap happens only on little-endian hosts. For example, a stored 0x0080 becomes
            // 0x8000 there and stays 0x0080 on big-endian hosts.
            return RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(id) : id;
        }

        public static bool IsManufacturerSpecificParameterId(this RdmParameterId pid)
        {
            var unswapped = ToSwapped(pid);
            // The range is inclusive on both ends, so 0x8000 and 0xFFDF pass and 0xFFE0 fails.
            return unswapped >= 0x8000 && unswapped <= 0xFFDF;
        }

        public static bool IsWellKnownRdmParameterId(this RdmParameterId pid)
        {
            // True only for values that match a declared member, so a cast integer with no member
            // returns false.
            return System.Enum.IsDefined(typeof(RdmParameterId), pid);
        }

        public static bool IsSupportedParameterId(this RdmParameterId pid)
        {
            return IsWellKnownRdmParameterId(pid) || IsManufacturerSpecificParameterId(pid);
        }
    }
}
