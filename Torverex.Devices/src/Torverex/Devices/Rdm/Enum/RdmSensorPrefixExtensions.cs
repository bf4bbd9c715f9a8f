/*
 * Builds a fixed table that maps each RdmSensorPrefix to a name, a prefix symbol and a
 * power-of-ten scale factor. The static constructor fills the table once, and the two public
 * extension methods only read from it. RdmPrefixDescription is the immutable entry type, and only
 * this assembly can create it.
 */
using System.Collections.Generic;
using A;

namespace Torverex.Devices.Rdm.Enum
{
    public static class RdmSensorPrefixExtensions
    {
        #region Constants & private readonly Dictionary containing a definition for each RdmSensorPrefix value

        /// <summary>
        /// Written only by Init during static construction and only read after that.
        /// </summary>
        private static readonly Dictionary<RdmSensorPrefix, RdmPrefixDescription> RdmPrefixDict = new Dictionary<RdmSensorPrefix, RdmPrefixDescription>();

        /// <summary>
        /// Init uses Dictionary.Add, which throws on a duplicate key. Listing a prefix twice would
        /// therefore make the type initializer fail, and every later use of this class would then
        /// throw TypeInitializationException.
        /// </summary>
        static RdmSensorPrefixExtensions()
        {
            Init(RdmSensorPrefix.None, LFD.K(21550), LFD.K(21553), 1);           //10⁰
            Init(RdmSensorPrefix.Deci, LFD.K(21558), LFD.K(21567), 0.1);         //10‑¹
            Init(RdmSensorPrefix.Centi, LFD.K(21570), LFD.K(21581), 0.01);       //10‑²
            Init(RdmSensorPrefix.Milli, LFD.K(21584), LFD.K(21595), 0.001);      //10‑³
            Init(RdmSensorPrefix.Micro, LFD.K(21598), LFD.K(21609), 0.000001);   //10‑⁶
            Init(RdmSensorPrefix.Nano, LFD.K(21612), LFD.K(21621), 0.000000001); //10‑⁹
            Init(RdmSensorPrefix.Pico, LFD.K(21624), LFD.K(21633), 1e-12);       //10‑¹²
            Init(RdmSensorPrefix.Fempto, LFD.K(21636), LFD.K(21649), 1e-15);     //10‑¹⁵
            Init(RdmSensorPrefix.Atto, LFD.K(21652), LFD.K(21661), 1e-18);       //10‑¹⁸
            Init(RdmSensorPrefix.Zepto, LFD.K(21664), LFD.K(21675), 1e-21);      //10‑²¹
            Init(RdmSensorPrefix.Yocto, LFD.K(21678), LFD.K(21689), 1e-24);      //10‑²⁴
            Init(RdmSensorPrefix.Deca, LFD.K(21692), LFD.K(21701), 10);          //10¹
            Init(RdmSensorPrefix.Hecto, LFD.K(21706), LFD.K(21717), 100);        //10²
            Init(RdmSensorPrefix.Kilo, LFD.K(21720), LFD.K(21729), 1000);        //10³
            Init(RdmSensorPrefix.Mega, LFD.K(21732), LFD.K(21741), 1e+6);        //10⁶
            Init(RdmSensorPrefix.Giga, LFD.K(21744), LFD.K(21753), 1e+9);        //10⁹
            Init(RdmSensorPrefix.Terra, LFD.K(21756), LFD.K(21767), 1e+12);      //10¹²
            Init(RdmSensorPrefix.Peta, LFD.K(21770), LFD.K(21779), 1e+15);       //10¹⁵
            Init(RdmSensorPrefix.Exa, LFD.K(21782), LFD.K(21789), 1e+18);        //10¹⁸
            Init(RdmSensorPrefix.Zetta, LFD.K(21792), LFD.K(21803), 1e+21);      //10²¹
            Init(RdmSensorPrefix.Yotta, LFD.K(21806), LFD.K(21817), 1e+24);      //10²⁴
        }

        #endregion

        /// <summary>
        /// Returns the registered factor, for example 0.001 for Milli and 1e+6 for Mega. A value
        /// with no entry yields 1.
        /// </summary>
        public static double ToScaleFactor(this RdmSensorPrefix value)
        {
            return value.ToDescription().ScaleFactor;
        }

        public static RdmPrefixDescription ToDescription(this RdmSensorPrefix value)
        {
            // A value with no entry gets a new description each call, with an empty name and
            // prefix and a factor of 1, so scaling by it leaves numbers unchanged.
            return RdmPrefixDict.ContainsKey(value) ? RdmPrefixDict[value] : new RdmPrefixDescription("", "", 1);
        }

        private static void Init(RdmSensorPrefix value, string name, string prefix, double scaleFactor)
        {
            RdmPrefixDict.Add(value, new RdmPrefixDescription(name, prefix, scaleFactor));
        }
    }

    public sealed class RdmPrefixDescription
    {
        private readonly double _scaleFactor;
        private readonly string _name;
        private readonly string _prefix;

        /// <summary>
        /// No validation is done. A zero or negative factor is stored as given, though every entry
        /// registered above is a positive power of ten.
        /// </summary>
        internal RdmPrefixDescription(string name, string prefix, double scaleFactor)
        {
            _scaleFactor = scaleFactor;
            _name = name;
            _prefix = prefix;
        }

        public double ScaleFactor
        {
            get { return _scaleFactor; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Prefix
        {
            get { return _prefix; }
        }
    }
}
