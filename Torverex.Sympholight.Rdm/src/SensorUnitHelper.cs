/*
 * Turns an RDM sensor unit and prefix into display text, such as a unit symbol with a prefix in
 * front. A fixed unit-to-symbol table is built once in the static constructor and looked up
 * through GetUnitName. GetUnitText then rewrites prefixes that read poorly: kilograms become grams
 * or tonnes, and decimal prefixes like deci and deca are folded into a numeric scale factor. The
 * factor is returned through the out parameter, and the adjusted prefix's description text is
 * joined to the symbol.
 */
using System.Collections.Generic;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Sympholight.Rdm
{
    internal static class SensorUnitHelper
    {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards; Dictionary.Add throws on
        /// a duplicate key, so each unit may appear only once.
        /// </summary>
        private static readonly Dictionary<RdmSensorUnit, string> _unitDictionary;

        private static string GetUnitName(RdmSensorUnit sensorUnit)
        {
            // Any unit missing from the table falls back to the generic text "Units" instead of
            // throwing.
            return _unitDictionary.TryGetValue(sensorUnit, out var result) ? result : "Units";
        }

        static SensorUnitHelper()
        {
            _unitDictionary = new Dictionary<RdmSensorUnit, string>();
            // None maps to an empty symbol, so the result is just the prefix text.
            _unitDictionary.Add(RdmSensorUnit.None, "");
            _unitDictionary.Add(RdmSensorUnit.Centigrade, "°C");
            _unitDictionary.Add(RdmSensorUnit.VoltsDc, "V DC");
            _unitDictionary.Add(RdmSensorUnit.VoltsAcPeak, "V AC Peak");
            _unitDictionary.Add(RdmSensorUnit.VoltsAcRms, "V AC RMS");
            _unitDictionary.Add(RdmSensorUnit.AmpereDc, "A DC");
            _unitDictionary.Add(RdmSensorUnit.AmpereAcPeak, "A AC Peak");
            _unitDictionary.Add(RdmSensorUnit.AmpereAcRms, "A AC RMS");
            _unitDictionary.Add(RdmSensorUnit.Hertz, "Hz");
            _unitDictionary.Add(RdmSensorUnit.Ohm, "Ω");
            _unitDictionary.Add(RdmSensorUnit.Watt, "W");
            _unitDictionary.Add(RdmSensorUnit.Kilogram, "kg");
            _unitDictionary.Add(RdmSensorUnit.Meters, "m");
            _unitDictionary.Add(RdmSensorUnit.MetersSquared, "m²");
            _unitDictionary.Add(RdmSensorUnit.MetersCubed, "m³");
            _unitDictionary.Add(RdmSensorUnit.KilogrammesPerMeterCubed, "kg/m³");
            _unitDictionary.Add(RdmSensorUnit.MetersPerSecond, "m/s");
            _unitDictionary.Add(RdmSensorUnit.MetersPerSecondSquared, "m/s²");
            _unitDictionary.Add(RdmSensorUnit.Newton, "N");
            _unitDictionary.Add(RdmSensorUnit.Joule, "J");
            _unitDictionary.Add(RdmSensorUnit.Pascal, "Pa");
            _unitDictionary.Add(RdmSensorUnit.Second, "s");
            _unitDictionary.Add(RdmSensorUnit.Degree, "°");
            _unitDictionary.Add(RdmSensorUnit.Steradian, "sr");
            _unitDictionary.Add(RdmSensorUnit.Candela, "cd");
            _unitDictionary.Add(RdmSensorUnit.Lumen, "lm");
            _unitDictionary.Add(RdmSensorUnit.Lux, "lx");
            _unitDictionary.Add(RdmSensorUnit.Ire, "Ire");
            _unitDictionary.Add(RdmSensorUnit.Byte, "Byte");
        }

        public static string GetUnitText(RdmSensorUnit unit, RdmSensorPrefix prefix, out double scaleFactor)
        {
            // Stays 1.0 unless a branch below removes a prefix by folding its power of ten into
            // the number.
            scaleFactor = 1.0;
            string unitString = GetUnitName(unit);

            switch (unit)
            {
                case RdmSensorUnit.Kilogram:
                    // The base unit is already kilo-scaled, so these small prefixes are
                    // re-expressed in grams; this relies on Micro through Yocto being declared in
                    // order in the enum.
                    if ((prefix >= RdmSensorPrefix.Micro) && (prefix <= RdmSensorPrefix.Yocto))
                    {
                        unitString = "g";
                        // Steps the prefix one enum value back, one step toward the larger
                        // prefixes, to offset the thousand-fold change from kilograms to grams.
                        prefix = prefix - 1;
                    }
                    else if (prefix == RdmSensorPrefix.Milli)
                    {
                        unitString = "g";
                        prefix = RdmSensorPrefix.None;
                    }
                    else if (prefix == RdmSensorPrefix.Centi)
                    {
                        unitString = "g";
                        prefix = RdmSensorPrefix.None;
                        // A centi-kilogram is 10 g, so the prefix is dropped and the factor is 10.
                        scaleFactor = (10);
                    }
                    else if (prefix == RdmSensorPrefix.Deci)
                    {
                        unitString = "g";
                        prefix = RdmSensorPrefix.None;
                        // Same idea: a deci-kilogram is 100 g.
                        scaleFactor = (100);
                    }
                    else if (prefix == RdmSensorPrefix.Deca)
                    {
                        // The unit stays kg; 1 dag of kilograms is 10 kg.
                        scaleFactor = (10);
                        prefix = RdmSensorPrefix.None;
                    }
                    else if (prefix == RdmSensorPrefix.Kilo)
                    {
                        // 1000 kg is shown as one tonne.
                        unitString = "t";
                        prefix = RdmSensorPrefix.None;
                    }
                    else if ((prefix >= RdmSensorPrefix.Mega) && (prefix <= RdmSensorPrefix.Yotta))
                    {
                        unitString = "t";
                        // Mega and above are also expressed in tonnes, which shifts the prefix one
                        // enum step back as with grams.
                        prefix = prefix - 1;
                    }
                    break;

                default:
                    switch (prefix)
                    {
                        case RdmSensorPrefix.Centi:
                            // Centimetres keep their prefix; for any other unit, centi becomes a
                            // factor of 0.01. For example, cV DC gives the V DC text with factor
                            // 0.01.
                            if (unit != RdmSensorUnit.Meters)
                            {
                                scaleFactor = (0.01);
                                prefix = RdmSensorPrefix.None;
                            }
                            break;

                        case RdmSensorPrefix.Deci:
                            scaleFactor = (0.1);
                            prefix = RdmSensorPrefix.None;
                            break;

                        case RdmSensorPrefix.Deca:
                            scaleFactor = (10);
                            prefix = RdmSensorPrefix.None;
                            break;

                        case RdmSensorPrefix.Hecto:
                            // Pascal keeps hecto so that hPa is displayed; for other units it
                            // becomes a factor of 100.
                            if (unit != RdmSensorUnit.Pascal)
                            {
                                scaleFactor = (100);
                                prefix = RdmSensorPrefix.None;
                            }
                            break;
                    }
                    break;
            }

            // The prefix text comes from the prefix's description after any changes above, so a
            // removed prefix uses None's text.
            return prefix.ToDescription().Prefix + unitString;
        }
    }
}
