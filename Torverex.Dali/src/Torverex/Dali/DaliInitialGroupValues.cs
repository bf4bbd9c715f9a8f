/*
 * Holds one immutable set of starting values for a group: a dimming curve, luminance, hue,
 * saturation, and a colour temperature with its lower and upper bound in kelvin. The constructor
 * copies each argument into its readonly field without checking it.
 */
using System;

using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali
{
    public class DaliInitialGroupValues
    {
        public readonly DaliBallastDimmingCurveType DimmingCurve;

        public readonly double Luminance;
        public readonly double Hue;
        public readonly double Saturation;

        /// <summary>
        /// No check ties these three together, so the current temperature may lie outside Min..Max,
        /// and Min may exceed Max.
        /// </summary>
        public readonly UInt16 ColorTemperatureKelvin;
        public readonly UInt16 ColorTemperatureMinKelvin;
        public readonly UInt16 ColorTemperatureMaxKelvin;

        public DaliInitialGroupValues(DaliBallastDimmingCurveType dimmingCurve, double luminance, double hue, double saturation, UInt16 colorTemperatureKelvin, UInt16 colorTemperatureMinKelvin, UInt16 colorTemperatureMaxKelvin)
        {
            DimmingCurve = dimmingCurve;
            Luminance = luminance;
            Hue = hue;
            Saturation = saturation;
            ColorTemperatureKelvin = colorTemperatureKelvin;
            ColorTemperatureMinKelvin = colorTemperatureMinKelvin;
            ColorTemperatureMaxKelvin = colorTemperatureMaxKelvin;
        }
    }
}
