using System;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace Torverex.Dali
{
    /// <summary>
    /// Defines some generic constants and methods.
    /// </summary>
    public static class DaliGeneric
    {
        #region Class Members
        /// <summary>
        /// The maximum number of devices on a Dali busline.
        /// </summary>
        public static int MaxDevices;

        /// <summary>
        /// The maximum number of standard groups.
        /// </summary>
        public static int MaxStdGroups;

        /// <summary>
        /// The maximum number of input groups.
        /// </summary>
        public static int MaxInpGroups;

        /// <summary>
        /// The maximum number of instances.
        /// </summary>
        public static int MaxInpInstances;

        /// <summary>
        /// The maximum number of instance types.
        /// </summary>
        public static int MaxInpInstanceTypes;

        /// <summary>
        /// The maximum number of scenes.
        /// </summary>
        public static int MaxScenes;

        /// <summary>
        /// The minimum arc value of a light output.
        /// </summary>
        public static byte MinArcValue;

        /// <summary>
        /// The maximum arc value of a light output.
        /// </summary>
        public static byte MaxArcValue;

        /// <summary>
        /// Indicator for no fade time is going on.
        /// </summary>
        public static byte Mask;

        /// <summary>
        /// The minimum arc value.
        /// </summary>
        public static byte StdArcValueMin;

        /// <summary>
        /// the maximum arc value.
        /// </summary>
        public static byte StdArcValueMax;

        /// <summary>
        /// The highest possible Dali device type number.
        /// </summary>
        public static int StdSupportedDeviceTypeMax;

        /// <summary>
        /// The highest possible Dali device type number as an unsigned short value.
        /// </summary>
        public static ushort MaskUShort;

        /// <summary>
        /// The minimum possible DT8 color temperature range value in format Mirek.
        /// </summary>
        public static ushort StdDt8ColorTemperatureMirekMin;

        /// <summary>
        /// The maximum possible DT8 color temperature range value in format Mirek.
        /// </summary>
        public static ushort StdDt8ColorTemperatureMirekMax;

        /// <summary>
        /// The warmest usable color temperature in kelvin.
        /// </summary>
        public static uint StdDt8ColorTemperatureKelvinWarmest;

        /// <summary>
        /// The coolest usable color temperature in kelvin.
        /// </summary>
        public static uint StdDt8ColorTemperatureKelvinCoolest;

        /// <summary>
        /// The color temperature in mirek for the coolest color.
        /// </summary>
        public static uint StdDt8ColorTemperatureMirekCoolest;

        /// <summary>
        /// The color temperature in mirek for the warmest color.
        /// </summary>
        public static uint StdDt8ColorTemperatureMirekWarmest;

        /// <summary>
        /// The red modification factor.
        /// </summary>
        public static double IntensityRedFactor;

        /// <summary>
        /// The green modification factor.
        /// </summary>
        public static double IntensityGreenFactor;

        /// <summary>
        /// The blue modification factor.
        /// </summary>
        public static double IntensityBlueFactor;

        /// <summary>
        /// Threshold for detection of small changes in brightness.
        /// </summary>
        public static double IntensityTolerance;

        /// <summary>
        /// Indicates the valid device types for TORVEREX devices.
        /// </summary>
        /// <remarks>Ignores the device type 0 often called 'Bouncing Ballast'.</remarks>
        internal static SupportedDeviceTypeInfo[] SupportedTORVEREXDeviceTypes = new SupportedDeviceTypeInfo[2]
        {
            new SupportedDeviceTypeInfo()
            {
                // The channel count is stored per device type and returned through
                // IsSupportedTORVEREXDeviceType.
                DeviceType = DaliRealBallastDeviceType.Dt6LedModules,
                ChannelCount = 1
            },
            new SupportedDeviceTypeInfo()
            {
                DeviceType = DaliRealBallastDeviceType.Dt8ColorControl,
                ChannelCount = 2
            }
        };

        /// <summary>
        /// The standard fade times in milliseconds, indexed by the DALI fade time code 0-15.
        /// </summary>
        internal static uint[] DaliStdFadeTimesInMs = new uint[16] {
            0, 707, 1000, 1414, 2000, 2828, 4000, 5657, 8000, 11314, 16000, 22627, 32000, 45255, 64000, 90510
        };

        /// <summary>
        /// The extended fade time units in milliseconds, indexed by the multiplier 0-4.
        /// </summary>
        internal static uint[] DaliExtendedFadeTimeUnitsInMs = new uint[5] { 0, 100, 1000, 10000, 60000 };

        /// <summary>
        /// The standard fade rates in steps per second, indexed by the DALI fade rate code 0-15.
        /// </summary>
        internal static double[] DaliStdFadeRates = new double[16] {
            357.796, 357.796, 253.0, 178.898, 126.5, 89.449, 63.25, 44.725, 31.625, 22.362, 15.813, 11.181, 7.906, 5.591, 3.953, 2.795
        };

        /// <summary>
        /// The list of CT value step widths corresponding to their ranges.
        /// </summary>
        internal static uint[] CtStepWidths = new uint[16] {
            0,
            700,
            1000,
            1400,
            2000,
            2800,
            4000,
            5700,
            8000,
            11300,
            16000,
            22600,
            32000,
            45300,
            64000,
            90500
        };

        /// <summary>
        /// The list of MK value step widths corresponding to their ranges.
        /// </summary>
        internal static double[] MkStepWidths = new double[16] {
            358.0,
            358.0,
            253.0,
            179.0,
            127.0,
            89.4,
            63.3,
            44.7,
            31.6,
            22.4,
            15.8,
            11.2,
            7.9,
            5.6,
            4.0,
            2.8,
        };

        /// <summary>
        /// Indicates the dimming curves for Dali ballasts with current Dali specifications (>=ed1.0).
        /// </summary>
        internal static ArcValue[] DimmingCurve = new ArcValue[255]
        {
            new ArcValue(0, 0.0),
            new ArcValue(1, 0.1),
            new ArcValue(2, 0.103),
            new ArcValue(3, 0.106),
            new ArcValue(4, 0.109),
            new ArcValue(5, 0.112),
            new ArcValue(6, 0.115),
            new ArcValue(7, 0.118),
            new ArcValue(8, 0.121),
            new ArcValue(9, 0.124),
            new ArcValue(10, 0.128),
            new ArcValue(11, 0.131),
            new ArcValue(12, 0.135),
            new ArcValue(13, 0.139),
            new ArcValue(14, 0.143),
            new ArcValue(15, 0.147),
            new ArcValue(16, 0.151),
            new ArcValue(17, 0.155),
            new ArcValue(18, 0.159),
            new ArcValue(19, 0.163),
            new ArcValue(20, 0.168),
            new ArcValue(21, 0.173),
            new ArcValue(22, 0.177),
            new ArcValue(23, 0.182),
            new ArcValue(24, 0.187),
            new ArcValue(25, 0.193),
            new ArcValue(26, 0.198),
            new ArcValue(27, 0.203),
            new ArcValue(28, 0.209),
            new ArcValue(29, 0.215),
            new ArcValue(30, 0.221),
            new ArcValue(31, 0.227),
            new ArcValue(32, 0.233),
            new ArcValue(33, 0.24),
            new ArcValue(34, 0.246),
            new ArcValue(35, 0.253),
            new ArcValue(36, 0.26),
            new ArcValue(37, 0.267),
            new ArcValue(38, 0.275),
            new ArcValue(39, 0.282),
            new ArcValue(40, 0.29),
            new ArcValue(41, 0.298),
            new ArcValue(42, 0.306),
            new ArcValue(43, 0.315),
            new ArcValue(44, 0.324),
            new ArcValue(45, 0.332),
            new ArcValue(46, 0.342),
            new ArcValue(47, 0.351),
            new ArcValue(48, 0.361),
            new ArcValue(49, 0.371),
            new ArcValue(50, 0.381),
            new ArcValue(51, 0.392),
            new ArcValue(52, 0.402),
            new ArcValue(53, 0.414),
            new ArcValue(54, 0.425),
            new ArcValue(55, 0.437),
            new ArcValue(56, 0.449),
            new ArcValue(57, 0.461),
            new ArcValue(58, 0.474),
            new ArcValue(59, 0.487),
            new ArcValue(60, 0.501),
            new ArcValue(61, 0.515),
            new ArcValue(62, 0.529),
            new ArcValue(63, 0.543),
            new ArcValue(64, 0.559),
            new ArcValue(65, 0.574),
            new ArcValue(66, 0.59),
            new ArcValue(67, 0.606),
            new ArcValue(68, 0.623),
            new ArcValue(69, 0.64),
            new ArcValue(70, 0.658),
            new ArcValue(71, 0.676),
            new ArcValue(72, 0.695),
            new ArcValue(73, 0.714),
            new ArcValue(74, 0.734),
            new ArcValue(75, 0.754),
            new ArcValue(76, 0.775),
            new ArcValue(77, 0.796),
            new ArcValue(78, 0.819),
            new ArcValue(79, 0.841),
            new ArcValue(80, 0.864),
            new ArcValue(81, 0.888),
            new ArcValue(82, 0.913),
            new ArcValue(83, 0.938),
            new ArcValue(84, 0.964),
            new ArcValue(85, 0.991),
            new ArcValue(86, 1.018),
            new ArcValue(87, 1.047),
            new ArcValue(88, 1.076),
            new ArcValue(89, 1.105),
            new ArcValue(90, 1.136),
            new ArcValue(91, 1.167),
            new ArcValue(92, 1.2),
            new ArcValue(93, 1.233),
            new ArcValue(94, 1.267),
            new ArcValue(95, 1.302),
            new ArcValue(96, 1.338),
            new ArcValue(97, 1.375),
            new ArcValue(98, 1.413),
            new ArcValue(99, 1.452),
            new ArcValue(100, 1.492),
            new ArcValue(101, 1.534),
            new ArcValue(102, 1.576),
            new ArcValue(103, 1.62),
            new ArcValue(104, 1.665),
            new ArcValue(105, 1.711),
            new ArcValue(106, 1.758),
            new ArcValue(107, 1.807),
            new ArcValue(108, 1.857),
            new ArcValue(109, 1.908),
            new ArcValue(110, 1.961),
            new ArcValue(111, 2.015),
            new ArcValue(112, 2.071),
            new ArcValue(113, 2.128),
            new ArcValue(114, 2.187),
            new ArcValue(115, 2.248),
            new ArcValue(116, 2.31),
            new ArcValue(117, 2.374),
            new ArcValue(118, 2.44),
            new ArcValue(119, 2.507),
            new ArcValue(120, 2.577),
            new ArcValue(121, 2.648),
            new ArcValue(122, 2.721),
            new ArcValue(123, 2.797),
            new ArcValue(124, 2.874),
            new ArcValue(125, 2.954),
            new ArcValue(126, 3.035),
            new ArcValue(127, 3.119),
            new ArcValue(128, 3.206),
            new ArcValue(129, 3.294),
            new ArcValue(130, 3.386),
            new ArcValue(131, 3.479),
            new ArcValue(132, 3.576),
            new ArcValue(133, 3.675),
            new ArcValue(134, 3.776),
            new ArcValue(135, 3.881),
            new ArcValue(136, 3.988),
            new ArcValue(137, 4.099),
            new ArcValue(138, 4.212),
            new ArcValue(139, 4.329),
            new ArcValue(140, 4.449),
            new ArcValue(141, 4.572),
            new ArcValue(142, 4.698),
            new ArcValue(143, 4.828),
            new ArcValue(144, 4.962),
            new ArcValue(145, 5.099),
            new ArcValue(146, 5.24),
            new ArcValue(147, 5.385),
            new ArcValue(148, 5.535),
            new ArcValue(149, 5.688),
            new ArcValue(150, 5.845),
            new ArcValue(151, 6.007),
            new ArcValue(152, 6.173),
            new ArcValue(153, 6.344),
            new ArcValue(154, 6.52),
            new ArcValue(155, 6.7),
            new ArcValue(156, 6.886),
            new ArcValue(157, 7.076),
            new ArcValue(158, 7.272),
            new ArcValue(159, 7.473),
            new ArcValue(160, 7.68),
            new ArcValue(161, 7.893),
            new ArcValue(162, 8.111),
            new ArcValue(163, 8.336),
            new ArcValue(164, 8.567),
            new ArcValue(165, 8.804),
            new ArcValue(166, 9.047),
            new ArcValue(167, 9.298),
            new ArcValue(168, 9.555),
            new ArcValue(169, 9.82),
            new ArcValue(170, 10.091),
            new ArcValue(171, 10.371),
            new ArcValue(172, 10.658),
            new ArcValue(173, 10.953),
            new ArcValue(174, 11.256),
            new ArcValue(175, 11.568),
            new ArcValue(176, 11.888),
            new ArcValue(177, 12.217),
            new ArcValue(178, 12.555),
            new ArcValue(179, 12.902),
            new ArcValue(180, 13.26),
            new ArcValue(181, 13.627),
            new ArcValue(182, 14.004),
            new ArcValue(183, 14.391),
            new ArcValue(184, 14.79),
            new ArcValue(185, 15.199),
            new ArcValue(186, 15.62),
            new ArcValue(187, 16.052),
            new ArcValue(188, 16.496),
            new ArcValue(189, 16.953),
            new ArcValue(190, 17.422),
            new ArcValue(191, 17.905),
            new ArcValue(192, 18.4),
            new ArcValue(193, 18.909),
            new ArcValue(194, 19.433),
            new ArcValue(195, 19.971),
            new ArcValue(196, 20.524),
            new ArcValue(197, 21.092),
            new ArcValue(198, 21.675),
            new ArcValue(199, 22.275),
            new ArcValue(200, 22.892),
            new ArcValue(201, 23.526),
            new ArcValue(202, 24.177),
            new ArcValue(203, 24.846),
            new ArcValue(204, 25.534),
            new ArcValue(205, 26.241),
            new ArcValue(206, 26.967),
            new ArcValue(207, 27.713),
            new ArcValue(208, 28.48),
            new ArcValue(209, 29.269),
            new ArcValue(210, 30.079),
            new ArcValue(211, 30.911),
            new ArcValue(212, 31.767),
            new ArcValue(213, 32.646),
            new ArcValue(214, 33.55),
            new ArcValue(215, 34.479),
            new ArcValue(216, 35.433),
            new ArcValue(217, 36.414),
            new ArcValue(218, 37.422),
            new ArcValue(219, 38.457),
            new ArcValue(220, 39.522),
            new ArcValue(221, 40.616),
            new ArcValue(222, 41.74),
            new ArcValue(223, 42.895),
            new ArcValue(224, 44.083),
            new ArcValue(225, 45.303),
            new ArcValue(226, 46.557),
            new ArcValue(227, 47.846),
            new ArcValue(228, 49.17),
            new ArcValue(229, 50.531),
            new ArcValue(230, 51.93),
            new ArcValue(231, 53.367),
            new ArcValue(232, 54.844),
            new ArcValue(233, 56.362),
            new ArcValue(234, 57.922),
            new ArcValue(235, 59.526),
            new ArcValue(236, 61.173),
            new ArcValue(237, 62.866),
            new ArcValue(238, 64.607),
            new ArcValue(239, 66.395),
            new ArcValue(240, 68.233),
            new ArcValue(241, 70.121),
            new ArcValue(242, 72.062),
            new ArcValue(243, 74.057),
            new ArcValue(244, 76.107),
            new ArcValue(245, 78.213),
            new ArcValue(246, 80.378),
            new ArcValue(247, 82.603),
            new ArcValue(248, 84.889),
            new ArcValue(249, 87.239),
            new ArcValue(250, 89.654),
            new ArcValue(251, 92.135),
            new ArcValue(252, 94.686),
            new ArcValue(253, 97.307),
            new ArcValue(254, 100.0)
        };

        /// <summary>
        /// Indicates the deprecated dimming curves in legacy mode for Dali ballasts previously specified (&lt;ed1.0).
        /// </summary>
        internal static ArcValue[] LegacyDimmingCurve = new ArcValue[]
        {
            new ArcValue(0, 0.0),
            new ArcValue(1, 0.1),
            new ArcValue(16, 0.2),
            new ArcValue(35, 0.3),
            new ArcValue(47, 0.4),
            new ArcValue(57, 0.5),
            new ArcValue(64, 0.6),
            new ArcValue(70, 0.7),
            new ArcValue(75, 0.8),
            new ArcValue(80, 0.9),
            new ArcValue(84, 1.0),
            new ArcValue(88, 1.1),
            new ArcValue(91, 1.2),
            new ArcValue(94, 1.3),
            new ArcValue(97, 1.4),
            new ArcValue(99, 1.5),
            new ArcValue(102, 1.6),
            new ArcValue(104, 1.7),
            new ArcValue(106, 1.8),
            new ArcValue(108, 1.9),
            new ArcValue(110, 2.0),
            new ArcValue(112, 2.1),
            new ArcValue(114, 2.2),
            new ArcValue(116, 2.3),
            new ArcValue(117, 2.4),
            new ArcValue(119, 2.5),
            new ArcValue(120, 2.6),
            new ArcValue(122, 2.7),
            new ArcValue(123, 2.8),
            new ArcValue(124, 2.9),
            new ArcValue(125, 3.0),
            new ArcValue(127, 3.1),
            new ArcValue(128, 3.2),
            new ArcValue(129, 3.3),
            new ArcValue(130, 3.4),
            new ArcValue(131, 3.5),
            new ArcValue(132, 3.6),
            new ArcValue(133, 3.7),
            new ArcValue(134, 3.8),
            new ArcValue(135, 3.9),
            new ArcValue(136, 4.0),
            new ArcValue(137, 4.1),
            new ArcValue(138, 4.2),
            new ArcValue(139, 4.3),
            new ArcValue(140, 4.4),
            new ArcValue(141, 4.6),
            new ArcValue(142, 4.7),
            new ArcValue(143, 4.8),
            new ArcValue(144, 5.0),
            new ArcValue(145, 5.1),
            new ArcValue(146, 5.2),
            new ArcValue(147, 5.4),
            new ArcValue(148, 5.5),
            new ArcValue(149, 5.7),
            new ArcValue(150, 5.8),
            new ArcValue(151, 6.0),
            new ArcValue(152, 6.2),
            new ArcValue(153, 6.3),
            new ArcValue(154, 6.5),
            new ArcValue(155, 6.7),
            new ArcValue(156, 6.9),
            new ArcValue(157, 7.1),
            new ArcValue(158, 7.3),
            new ArcValue(159, 7.5),
            new ArcValue(160, 7.7),
            new ArcValue(161, 7.9),
            new ArcValue(162, 8.1),
            new ArcValue(163, 8.3),
            new ArcValue(164, 8.6),
            new ArcValue(165, 8.8),
            new ArcValue(166, 9.0),
            new ArcValue(167, 9.3),
            new ArcValue(168, 9.6),
            new ArcValue(169, 9.8),
            new ArcValue(170, 10.1),
            new ArcValue(171, 10.4),
            new ArcValue(172, 10.7),
            new ArcValue(173, 11.0),
            new ArcValue(174, 11.3),
            new ArcValue(175, 11.6),
            new ArcValue(176, 11.9),
            new ArcValue(177, 12.2),
            new ArcValue(178, 12.6),
            new ArcValue(179, 12.9),
            new ArcValue(180, 13.3),
            new ArcValue(181, 13.6),
            new ArcValue(182, 14.0),
            new ArcValue(183, 14.4),
            new ArcValue(184, 14.8),
            new ArcValue(185, 15.2),
            new ArcValue(186, 15.6),
            new ArcValue(187, 16.1),
            new ArcValue(188, 16.5),
            new ArcValue(189, 17.0),
            new ArcValue(190, 17.4),
            new ArcValue(191, 17.9),
            new ArcValue(192, 18.4),
            new ArcValue(193, 18.9),
            new ArcValue(194, 19.4),
            new ArcValue(195, 20.0),
            new ArcValue(196, 20.5),
            new ArcValue(197, 21.1),
            new ArcValue(198, 21.7),
            new ArcValue(199, 22.3),
            new ArcValue(200, 22.9),
            new ArcValue(201, 23.5),
            new ArcValue(202, 24.2),
            new ArcValue(203, 24.8),
            new ArcValue(204, 25.5),
            new ArcValue(205, 26.2),
            new ArcValue(206, 27.0),
            new ArcValue(207, 27.7),
            new ArcValue(208, 28.5),
            new ArcValue(209, 29.3),
            new ArcValue(210, 30.1),
            new ArcValue(211, 30.9),
            new ArcValue(212, 31.8),
            new ArcValue(213, 32.6),
            new ArcValue(214, 33.6),
            new ArcValue(215, 34.5),
            new ArcValue(216, 35.4),
            new ArcValue(217, 36.4),
            new ArcValue(218, 37.4),
            new ArcValue(219, 38.5),
            new ArcValue(220, 39.5),
            new ArcValue(221, 40.6),
            new ArcValue(222, 41.7),
            new ArcValue(223, 42.9),
            new ArcValue(224, 44.1),
            new ArcValue(225, 45.3),
            new ArcValue(226, 46.6),
            new ArcValue(227, 47.8),
            new ArcValue(228, 49.2),
            new ArcValue(229, 50.5),
            new ArcValue(230, 51.9),
            new ArcValue(231, 53.4),
            new ArcValue(232, 54.8),
            new ArcValue(233, 56.4),
            new ArcValue(234, 57.9),
            new ArcValue(235, 59.5),
            new ArcValue(236, 61.2),
            new ArcValue(237, 62.9),
            new ArcValue(238, 64.6),
            new ArcValue(239, 66.4),
            new ArcValue(240, 68.2),
            new ArcValue(241, 70.1),
            new ArcValue(242, 72.1),
            new ArcValue(243, 74.1),
            new ArcValue(244, 76.1),
            new ArcValue(245, 78.2),
            new ArcValue(246, 80.4),
            new ArcValue(247, 82.6),
            new ArcValue(248, 84.9),
            new ArcValue(249, 87.2),
            new ArcValue(250, 89.7),
            new ArcValue(251, 92.1),
            new ArcValue(252, 94.7),
            new ArcValue(253, 97.3),
            new ArcValue(254, 100.0),
            new ArcValue(255, -1.0)
        };
        #endregion

        #region Extension Methods
        /// <summary>
        /// Converts the given arc byte value into percentage.
        /// </summary>
        /// <param name="curveType">The dimming curve type.</param>
        /// <param name="byteValue">Indicates the arc byte value.</param>
        /// <param name="supportMask">Indicates whether or not the mask is supported.</param>
        /// <returns>Returns the arc value as percentage.</returns>
        public static double ConvertArcByteToPercent(DaliBallastDimmingCurveType curveType, byte byteValue, bool supportMask)
        {
            double fValue;

            // Any curve type other than TorveRex falls back to the logarithmic curve.
            if (curveType == DaliBallastDimmingCurveType.Linear)
            {
                fValue = ConvertArcTorverexByteToPercent(byteValue, supportMask);
            }
            else
            {
                fValue = ConvertArcLogarithmicByteToPercent(byteValue, supportMask);
            }

            return fValue;
        }

        /// <summary>
        /// Converts the given arc byte value into percentage as double value.
        /// </summary>
        /// <param name="curveType">The dimming curve type.</param>
        /// <param name="byteValue">Indicates the arc byte value.</param>
        /// <param name="supportMask">Indicates whether or not the mask is supported.</param>
        /// <returns>Returns the arc value as percentage between 0 and 1 as double value.</returns>
        public static double ConvertArcByteToDouble(DaliBallastDimmingCurveType curveType, byte byteValue, bool supportMask)
        {
            double fValue;

            if (curveType == DaliBallastDimmingCurveType.Linear)
            {
                // This is the same percentage divided by 100, so the mask value comes back as
                // -0.01 rather than -1.
                fValue = ConvertArcTorverexByteToPercent(byteValue, supportMask) / 100.0;
            }
            else
            {
                fValue = ConvertArcLogarithmicByteToPercent(byteValue, supportMask) / 100.0;
            }

            return fValue;
        }

        /// <summary>
        /// Converts the given arc percentage value into byte.
        /// </summary>
        /// <param name="curveType">The dimming curve type.</param>
        /// <param name="percentValue">Indicates the arc percentage value.</param>
        /// <param name="supportMask">Indicates whether or not the mask is supported.</param>
        /// <returns>Returns the arc value as byte.</returns>
        public static byte ConvertArcPercentToByte(DaliBallastDimmingCurveType curveType, double percentValue, bool supportMask)
        {
            byte fValue;

            if (curveType == DaliBallastDimmingCurveType.Linear)
            {
                fValue = ConvertArcPercentToTorverexByte(percentValue, supportMask);
            }
            else
            {
                fValue = ConvertArcPercentToLogarithmicByte(percentValue, supportMask);
            }

            return fValue;
        }

        /// <summary>
        /// Gets the next equivalent value in percentage of the Dali arc value.
        /// </summary>
        /// <param name="percentage">The percentage to be converted.</param>
        /// <returns>Returns the next equivalent corrected percentage value.</returns>
        public static double GetNextPercentage(double percentage)
        {
            // find the next value within the percentage values
            foreach (var arcValue in LegacyDimmingCurve)
            {
                if (arcValue.Percent > percentage)
                {
                    return arcValue.Percent;
                }
            }

            // When no step is above the input (input 100 or more), the top of the range is
            // returned.
            return 100;
        }

        /// <summary>
        /// Gets the preview equivalent value in percentage of the Dali arc value.
        /// </summary>
        /// <param name="percentage">The percentage to be converted.</param>
        /// <returns>Returns the preview equivalent corrected percentage value.</returns>
        public static double GetPrevPercentage(double percentage)
        {
            // find the previous value within the percentage values resp. the second value
            for (int i = LegacyDimmingCurve.Length - 2; i > 0; i--)
            {
                if (LegacyDimmingCurve[i].Percent < percentage)
                {
                    return LegacyDimmingCurve[i].Percent;
                }
            }

            return 0;
        }
        #endregion

        #region Color Extension Methods
        /// <summary>
        /// Converts an unsigned integer RGB value into their red, green and blue parts.
        /// </summary>
        /// <param name="value">The RGB unsigned integer value to be converted.</param>
        /// <param name="red">The red part of the color value.</param>
        /// <param name="green">The green part of the color value.</param>
        /// <param name="blue">The blue part of the color value.</param>
        /// <param name="white">The white part of the color value.</param>
        public static void UIntToRgbw(uint value, out byte red, out byte green, out byte blue, out byte white)
        {
            // The top byte is white and the lower three bytes are red, green and blue, matching
            // the layout written by RgbwToUInt.
            white = (byte)((value >> 24) & 0xff);
            red = (byte)((value >> 16) & 0xff);
            green = (byte)((value >> 8) & 0xff);
            blue = (byte)(value & 0xff);
        }

        /// <summary>
        /// Converts an unsigned integer ARGB value into their alpha, red, green and blue parts.
        /// </summary>
        /// <param name="value">The RGB unsigned integer value to be converted.</param>
        /// <param name="red">The red part of the color value.</param>
        /// <param name="green">The green part of the color value.</param>
        /// <param name="blue">The blue part of the color value.</param>
        /// <param name="alpha">The alpha part of the color value.</param>
        public static void UIntToArgb(uint value, out byte alpha, out byte red, out byte green, out byte blue)
        {
            // The layout is alpha, red, green, blue from the high byte down. For example,
            // 0xFF102030 gives alpha 255, red 0x10, green 0x20 and blue 0x30.
            alpha = (byte)((value >> 24) & 0xff);
            red = (byte)((value >> 16) & 0xff);
            green = (byte)((value >> 8) & 0xff);
            blue = (byte)(value & 0xff);
        }

        /// <summary>
        /// Converts an unsigned integer AHSL value into their alpha, hue, saturation and luminance parts.
        /// </summary>
        /// <param name="value">The AHSL unsigned integer value to be converted.</param>
        /// <param name="alpha">The alpha part of the color value.</param>
        /// <param name="hue">The hue part of the color value.</param>
        /// <param name="saturation">The saturation part of the color value.</param>
        /// <param name="luminance">The luminance part of the color value.</param>
        public static void UIntToAhsl(uint value, out byte alpha, out byte hue, out byte saturation, out byte luminance)
        {
            alpha = (byte)((value >> 24) & 0xff);
            hue = (byte)((value >> 16) & 0xff);
            saturation = (byte)((value >> 8) & 0xff);
            luminance = (byte)(value & 0xff);
        }

        /// <summary>
        /// Encodes an AHSL color value into an unsigned integer value.
        /// </summary>
        /// <param name="alpha">The alpha value of the color.</param>
        /// <param name="hue">The hue value of the color.</param>
        /// <param name="saturation">The saturation value of the color.</param>
        /// <param name="luminance">The luminance value of the color.</param>
        /// <returns>Returns the AHSL color value as unsigned integer.</returns>
        public static uint AhslToUInt(byte alpha, byte hue, byte saturation, byte luminance)
        {
            // The bytes are packed from the high end. Each part fits in 8 bits, so the additions
            // never carry into a neighbouring field.
            var value = (uint)alpha << 24;
            value += (uint)hue << 16;
            value += (uint)saturation << 8;
            value += luminance;
            return value;
        }

        /// <summary>
        /// Encodes an ARGB color value into an unsigned integer value.
        /// </summary>
        /// <param name="alpha">The alpha value of the color.</param>
        /// <param name="red">The red value of the color.</param>
        /// <param name="green">The green value of the color.</param>
        /// <param name="blue">The blue value of the color.</param>
        /// <returns>Returns the ARGB color value as unsigned integer.</returns>
        public static uint ArgbToUInt(byte alpha, byte red, byte green, byte blue)
        {
            var value = (uint)alpha << 24;
            value += (uint)red << 16;
            value += (uint)green << 8;
            value += blue;
            return value;
        }

        /// <summary>
        /// Encodes a RGBW color value into an unsigned integer value.
        /// </summary>
        /// <param name="red">The red value of the color.</param>
        /// <param name="green">The green value of the color.</param>
        /// <param name="blue">The blue value of the color.</param>
        /// <param name="white">The white value of the color.</param>
        /// <returns>Returns the RGBW color value as unsigned integer.</returns>
        public static uint RgbwToUInt(byte red, byte green, byte blue, byte white)
        {
            var value = (uint)white << 24;
            value += (uint)red << 16;
            value += (uint)green << 8;
            value += blue;
            return value;
        }

        /// <summary>
        /// Encodes a ARGB color value into an unsigned integer value.
        /// </summary>
        /// <param name="white">The white value of the color.</param>
        /// <param name="alpha">The alpha value of the color (optional).</param>
        /// <returns>Returns the ARGB color value as unsigned integer.</returns>
        public static uint ArgbToUInt(byte white, byte alpha = 255)
        {
            // This builds a grey ARGB value with red, green and blue all equal to white. For
            // example, white 0x80 with the default alpha gives 0xFF808080.
            var value = (uint)alpha << 24;
            value += (uint)white << 16;
            value += (uint)white << 8;
            value += white;
            return value;
        }

        /// <summary>
        /// Encodes a white value for setting it to a RGBW channel selected output, e.g. Frosted Design™ Light.
        /// </summary>
        /// <param name="white">The white value of the color.</param>
        /// <param name="setWhiteChannel">Whether to set the white value to RGB channels or not.</param>
        /// <returns>Returns the RGBW color value as unsigned integer.</returns>
        public static uint RgbwToUInt(byte white, bool setWhiteChannel = true)
        {
            var rgb = setWhiteChannel ? white : (byte)0;
            return RgbwToUInt(rgb, rgb, rgb, white);
        }
        #endregion

        #region Color Methods
        /// <summary>
        /// Converts a value with double arguments into an unsigned integer value.
        /// </summary>
        /// <param name="hueDegree">The hue degree, e.g. 0° red.</param>
        /// <param name="saturationPercent">The percentage of saturation, e.g. 90%.</param>
        /// <param name="luminancePercent">The percentage of luminance, e.g. 100%.</param>
        /// <returns>Returns an RGBW color value with the white contribution set to 0.</returns>
        public static uint HslPercentToRgb(double hueDegree, double saturationPercent, double luminancePercent)
        {
            // Degrees and percentages are scaled to 0..1 first. For example, 180°, 50 % and 100 %
            // become 0.5, 0.5 and 1.0.
            return HslToRgb(hueDegree / 360, saturationPercent / 100, luminancePercent / 100);
        }

        /// <summary>
        /// Converts a value with double arguments into an unsigned integer value.
        /// </summary>
        /// <param name="hueDegree">The hue degree, e.g. 0° red.</param>
        /// <param name="saturationPercent">The percentage of saturation, e.g. 90%.</param>
        /// <param name="luminancePercent">The percentage of luminance, e.g. 100%.</param>
        /// <returns>Returns an RGBW color value with the white contribution set.</returns>
        public static uint HslPercentToRgbw(double hueDegree, double saturationPercent, double luminancePercent)
        {
            return HslToRgbw(hueDegree / 360, saturationPercent / 100, luminancePercent / 100);
        }

        /// <summary>
        /// Converts a value with double arguments into an unsigned integer value.
        /// </summary>
        /// <param name="hue">The hue degree between 0 and 1, e.g. 0.9 (red).</param>
        /// <param name="saturation">The percentage of saturation between 0 and 1, e.g. 0.8.</param>
        /// <param name="luminance">The percentage of luminance between 0 and 1, e.g. 1.</param>
        /// <returns>Returns an RGBW color value with the white contribution set.</returns>
        public static uint HslToRgbw(double hue, double saturation, double luminance)
        {
            double red, green, blue, white;
            HslToRgbw(hue, saturation, luminance, out red, out green, out blue, out white);
            // Each 0..1 channel is scaled to a byte by truncation, so 0.999 becomes 254. The
            // result is packed as white, red, green, blue from the high byte down.
            return RgbwToUInt((byte)(red * 255), (byte)(green * 255), (byte)(blue * 255), (byte)(white * 255));
        }

        /// <summary>
        /// Converts a value with double arguments into an unsigned integer value.
        /// </summary>
        /// <param name="hue">The hue degree between 0 and 1, e.g. 0.9 (red).</param>
        /// <param name="saturation">The percentage of saturation between 0 and 1, e.g. 0.8.</param>
        /// <param name="luminance">The percentage of luminance between 0 and 1, e.g. 1.</param>
        /// <returns>Returns an RGBW color value with the white contribution set to 0.</returns>
        public static uint HslToRgb(double hue, double saturation, double luminance)
        {
            double red, green, blue;
            HslToRgb(hue, saturation, luminance, out red, out green, out blue);
            return RgbwToUInt((byte)(red * 255), (byte)(green * 255), (byte)(blue * 255), 0);
        }

        /// <summary>
        /// Converts an HSL color value to RGB.
        /// Conversion formula adapted from http://en.wikipedia.org/wiki/HSL_color_space.
        /// </summary>
        /// <remarks>
        /// In comparison to HSV, the bandwidth of color intensity is expanded to half of sum of
        /// the maximum and the minimum value of HSV, for which reason the luminosity is stronger
        /// and images in this color mode are brighter.
        /// The following explanations with respect to saturation and lightness refer to
        /// the vertical axis as per the HSV coordinate system.
        /// </remarks>
        /// <param name="hue">The hue degree between 0 and 1, e.g. 0.727 (or 261.72° realigned between 0 and 1).</param>
        /// <param name="saturation">The degree of saturation between 0 and 1, e.g. 0.8 for 80% saturation.</param>
        /// <param name="luminance">The degree of luminance between 0 and 1, e.g. 1 for 100% brightness.</param>
        /// <param name="red">Returns the red contribution between 0 and 1.</param>
        /// <param name="green">Returns the green contribution between 0 and 1.</param>
        /// <param name="blue">Returns the blue contribution between 0 and 1.</param>
        public static void HslToRgb(double hue, double saturation, double luminance, out double red, out double green, out double blue)
        {
            // limit the given values to work internally
            saturation = Math.Max(0, saturation);
            saturation = Math.Min(saturation, 1);
            luminance = Math.Max(0, luminance);
            luminance = Math.Min(luminance, 1);

            // change hue to degree value
            hue *= 360;
            hue = Math.Max(0, hue);
            hue = Math.Min(hue, 360);
            // be sure to stay below 360 degrees
            hue = (hue >= 360 ? 0 : hue);

            // With no saturation every channel equals luminance, so the sector arithmetic is
            // skipped.
            if (Math.Abs(saturation) < double.Epsilon)
            {
                // black & white
                red = luminance;
                green = luminance;
                blue = luminance;
            }
            else
            {
                // The circle is divided into six 60° sectors. Hue is clamped below 360, so the
                // sector is 0 to 5, and the default branch only guards the switch. At 180° the
                // sector is 3 and f = 0, which gives red = p, green = blue = luminance (cyan).
                var hueInt = (int)Math.Floor(hue / 60.0);
                double f = (hue / 60.0) - hueInt;

                // luminance is used as the peak channel value here. For example, hue 0, saturation
                // 0.8 and luminance 1 give p = 0.2 and red = 1.
                double p = luminance * (1 - saturation);
                double q = luminance * (1 - (saturation * f));
                double t = luminance * (1 - (saturation * (1 - f)));

                switch (hueInt)
                {
                    case 0:
                    default:
                        {
                            red = luminance;
                            green = t;
                            blue = p;
                            break;
                        }

                    case 1:
                        {
                            red = q;
                            green = luminance;
                            blue = p;
                            break;
                        }

                    case 2:
                        {
                            red = p;
                            green = luminance;
                            blue = t;
                            break;
                        }

                    case 3:
                        {
                            red = p;
                            green = q;
                            blue = luminance;
                            break;
                        }

                    case 4:
                        {
                            red = t;
                            green = p;
                            blue = luminance;
                            break;
                        }

                    case 5:
                        {
                            red = luminance;
                            green = p;
                            blue = q;
                            break;
                        }
                }

                // Each channel is clamped to 0..1 because callers multiply by 255 and cast to
                // byte.
                red = Math.Max(0, Math.Min(1, red));
                green = Math.Max(0, Math.Min(1, green));
                blue = Math.Max(0, Math.Min(1, blue));
            }
        }

        /// <summary>
        /// Returns the luminance of a colour in the sense of <see cref="HslToRgb(double, double, double, out double, out double, out double)"/>,
        /// where luminance is the value of the strongest channel.
        /// </summary>
        /// <param name="red">The red contribution between 0 and 1.</param>
        /// <param name="green">The green contribution between 0 and 1.</param>
        /// <param name="blue">The blue contribution between 0 and 1.</param>
        /// <returns>The luminance between 0 and 1.</returns>
        public static double RgbToLuminance(double red, double green, double blue)
        {
            return Math.Max(red, Math.Max(green, blue));
        }

        /// <summary>
        /// Tranforms double values helping to calculate the specific color.
        /// </summary>
        /// <param name="m1">An intermediate result.</param>
        /// <param name="m2">An intermediate result.</param>
        /// <param name="fHue">The value of hue.</param>
        /// <returns>Returns a color value (red, green, blue).</returns>
        public static double HueToRgb(double m1, double m2, double fHue)
        {
            // This works on a hue normalised to 0..1. One wrap brings values from -1..0 and 1..2
            // back into range. The three thresholds mark the sixths of the circle at 1/6, 1/2 and
            // 2/3.
            double fValue = fHue;

            if (fValue < 0)
            {
                fValue++;
            }

            if (fValue > 1)
            {
                fValue--;
            }

            if ((6.0 * fValue) < 1)
            {
                return m1 + ((m2 - m1) * fValue * 6.0);
            }

            if ((2.0 * fValue) < 1)
            {
                return m2;
            }

            if ((3.0 * fValue) < 2)
            {
                return m1 + ((m2 - m1) * ((2.0 / 3.0) - fValue) * 6.0);
            }

            return m1;
        }
        #endregion

        #region Arc Extension Methods
        /// <summary>
        /// Converts the given arc value into percentage. The values are corrected to match the dali specification.
        /// </summary>
        /// <param name="byteValue">Indicates the arc byte value.</param>
        /// <param name="supportMask">Indicates whether or not the mask is supported.</param>
        /// <returns>Returns the arc value as percentage.</returns>
        public static double ConvertArcLogarithmicByteToPercent(byte byteValue, bool supportMask)
        {
            // Byte 0 is off and maps to exactly 0 %. Byte 255 is the mask value and maps to -1
            // only when supportMask is set; without it, 255 is read as full output.
            if (byteValue == 0)
            {
                return 0.0;
            }
            else if (supportMask && (byteValue == 255))
            {
                return -1.0;
            }
            else
            {
                // 255 must not be supported
                if (byteValue > 254)
                {
                    byteValue = 254;
                }

                // DimmingCurve holds 255 entries whose position equals their arc byte, so the byte
                // is used directly as the index. The clamp to 254 above keeps 255 from indexing
                // past the end when the mask is not supported.
                return DimmingCurve[byteValue].Percent;
            }
        }

        /// <summary>
        /// Converts the given arc value into percentage. The values are corrected to match the dali specification.
        /// </summary>
        /// <param name="percentValue">Indicates the arc percentage value.</param>
        /// <param name="supportMask">Indicates whether or not the mask is supported.</param>
        /// <returns>Returns the arc value as percentage.</returns>
        public static byte ConvertArcPercentToLogarithmicByte(double percentValue, bool supportMask)
        {
            // A percentage below -0.1 is read as a request for the mask value (255). Without mask
            // support it becomes 0, so a negative input never produces a level.
            if (percentValue < -0.1)
            {
                if (supportMask)
                {
                    return 255;
                }
                else
                {
                    return 0;
                }
            }
            else if (percentValue >= 99.9)
            {
                return 254;
            }
            else if (percentValue <= 0)
            {
                return 0;
            }
            else
            {
                // p = (log10(y) + 1) * 84,3333 + 1
                double value = ((Math.Log10(percentValue) + 1) * 84.33333333) + 1;
                value = Math.Round(value, 0);

                // The formula can round to 254 just below 99.9 %, and very small positive inputs
                // can fall below 1. These bounds keep the cast to byte inside 0 to 254.
                if (value >= 254.0)
                {
                    return 254;
                }
                else if (value <= 0.0)
                {
                    return 0;
                }
                else
                {
                    return (byte)value;
                }
            }
        }
        #endregion

        #region Conversion Methods
        /// <summary>
        /// Converts a vlaue in kelvin into an rgb representation as unsigned integer.
        /// </summary>
        /// <param name="colorTemperature">The color temperature parameter.</param>
        /// <param name="alpha">The alpha parameter.</param>
        /// <returns>Returns an rgb representation as unsigned integer.</returns>
        public static uint BlackBodyColorTemperatureKelvinToArgb(double colorTemperature, byte alpha)
        {
            double red, green, blue;
            BlackBodyColorTemperatureKelvinToRgb(colorTemperature, out red, out green, out blue);
            // The channels are between 0 and 1 after interpolation, so multiplying by 255 and
            // casting stays within byte range.
            return ArgbToUInt(alpha, (byte)(red * 255), (byte)(green * 255), (byte)(blue * 255));
        }

        /// <summary>
        /// Converts a vlaue in kelvin into an rgb representation as unsigned integer.
        /// </summary>
        /// <param name="colorTemperature">The color temperature parameter.</param>
        /// <param name="red">Returns the red part.</param>
        /// <param name="green">Returns the green part.</param>
        /// <param name="blue">Returns the blue part.</param>
        public static void BlackBodyColorTemperatureKelvinToRgb(double colorTemperature, out double red, out double green, out double blue)
        {
            // Three support points are interpolated linearly: warm at 2000 K, neutral white at
            // 4000 K and bluish at 20000 K.
            ColorTemp[] colorTemps = new ColorTemp[]
            {
                new ColorTemp() { Red = 1, Green = 0.7, Blue = 0.5, Temperature = 2000 },
                new ColorTemp() { Red = 1, Green = 1, Blue = 1, Temperature = 4000 },
                new ColorTemp() { Red = 0.36, Green = 0.569, Blue = 1, Temperature = 20000 }
            };

            // feasible range for colors is from 2000K to 20.000K
            if (colorTemperature < colorTemps[0].Temperature)
            {
                // Inputs outside 2000 to 20000 K are clamped so that the loop below always finds a
                // segment.
                colorTemperature = colorTemps[0].Temperature;
            }
            else if (colorTemperature > colorTemps[colorTemps.Length - 1].Temperature)
            {
                colorTemperature = colorTemps[colorTemps.Length - 1].Temperature;
            }

            red = 0;
            green = 0;
            blue = 0;

            // The first segment whose upper temperature is at or above the input is used. For
            // example, 3000 K falls in segment 0 with a factor of 1000 / 2000 = 0.5, which gives
            // red 1, green 0.85 and blue 0.75.
            for (int i = 0; i < (colorTemps.Length - 1); i++)
            {
                // sort of table search with interpolation on other curve
                if (colorTemperature <= colorTemps[i + 1].Temperature)
                {
                    // calculation relative to the base value
                    colorTemperature -= colorTemps[i].Temperature;

                    // calculate interpolation factor
                    double interpool = colorTemperature / (colorTemps[i + 1].Temperature - colorTemps[i].Temperature);

                    red = ((colorTemps[i + 1].Red - colorTemps[i].Red) * interpool) + colorTemps[i].Red;
                    green = ((colorTemps[i + 1].Green - colorTemps[i].Green) * interpool) + colorTemps[i].Green;
                    blue = ((colorTemps[i + 1].Blue - colorTemps[i].Blue) * interpool) + colorTemps[i].Blue;

                    break;
                }
            }
        }
        #endregion

        #region Util Extension Methods
        /// <summary>
        /// Corrects the given value between the given minimum and maximum values.
        /// </summary>
        /// <param name="value">The value to be corrected.</param>
        /// <param name="minValue">The minimum value of the range.</param>
        /// <param name="maxValue">The maximum value of the range.</param>
        /// <returns>Returns the corrected value.</returns>
        public static T CorrectValueByMinMax<T>(T value, T minValue, T maxValue) where T : IComparable
        {
            // The lower bound is tested first, so when minValue is greater than maxValue the
            // result is minValue.
            if (value.CompareTo(minValue) < 0)
            {
                return minValue;
            }
            else if (value.CompareTo(maxValue) > 0)
            {
                return maxValue;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Converts a value from kelvin to mirek.
        /// </summary>
        /// <param name="colorTemperatureKelvin">The color temperature value in kelvin.</param>
        /// <returns>Returns a value in mirek.</returns>
        public static uint KelvinToMirek(int colorTemperatureKelvin)
        {
            // A negative kelvin value becomes a very large uint after the cast and is therefore
            // clamped to 20000 K, giving 50 mirek.
            return KelvinToMirek((uint)colorTemperatureKelvin);
        }

        /// <summary>
        /// Converts a value from kelvin to mirek.
        /// </summary>
        /// <param name="colorTemperatureKelvin">The color temperature value in kelvin.</param>
        /// <returns>Returns a value in mirek.</returns>
        public static uint KelvinToMirek(uint colorTemperatureKelvin)
        {
            uint temp = colorTemperatureKelvin;

            // The clamp keeps the result between 1000000 / 20000 = 50 and 1000000 / 2000 = 500
            // mirek, and it prevents a division by zero. For example, 4000 K gives 250.
            if (temp > 20000u)
            {
                temp = 20000u;
            }
            else if (temp < 2000u)
            {
                temp = 2000u;
            }

            return 1000000 / temp;
        }

        /// <summary>
        /// Converts an HSL color value to RGBW.
        /// </summary>
        /// <param name="hue">The desired hue color between 1 and 360 as percentage.</param>
        /// <param name="saturation">The saturation level between 0 and 1 as percentage.</param>
        /// <param name="luminance">The luminance level between 0 and 1 as percentage.</param>
        /// <param name="red">Returns the red contribution between 0 and 1.</param>
        /// <param name="green">Returns the green contribution between 0 and 1.</param>
        /// <param name="blue">Returns the blue contribution between 0 and 1.</param>
        /// <param name="white">Returns the white contribution between 0 and 1.</param>
        public static void HslToRgbw(double hue, double saturation, double luminance, out double red, out double green, out double blue, out double white)
        {
            // get the percentage of the red, green and blue values
            HslToRgb(hue, saturation, luminance, out red, out green, out blue);

            // calculate the white portion
            white = luminance * (1 - saturation);

            // correct the colors by the new white calculation
            red = red * saturation;
            green = green * saturation;
            blue = blue * saturation;
        }

        /// <summary>
        /// Converts a value from mirek to kelvin.
        /// </summary>
        /// <param name="colorTemperatureMirek">The color temperature value in mirek.</param>
        /// <returns>Returns a value in kelvin.</returns>
        public static uint MirekToKelvin(uint colorTemperatureMirek)
        {
            // Zero mirek would divide by zero, so it returns the coolest limit instead. Otherwise
            // the result is clamped to 2000 to 20000 K, so 250 mirek gives 4000 K and 1000 mirek
            // gives 1000, which is raised to 2000.
            if (colorTemperatureMirek != 0)
            {
                // if color temperature is valid, return the value
                return CorrectValueByMinMax(1000000 / colorTemperatureMirek, 2000u, 20000u);
            }
            else
            {
                // for invalid color temperatures return max value
                return 20000u;
            }
        }

        /// <summary>
        /// Limits a value between upper and lower border.
        /// </summary>
        /// <param name="min">The lower border.</param>
        /// <param name="max">The upper border.</param>
        /// <param name="value">The value to be checked.</param>
        /// <returns>Returns the value itself if it is within the range, otherwise range borders are returned.</returns>
        public static T Limit<T>(T min, T max, T value) where T : IComparable
        {
            // The lower bound wins if min is greater than max. Note the argument order: min, max,
            // then value, unlike CorrectValueByMinMax.
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            else if (value.CompareTo(max) > 0)
            {
                return max;
            }

            return value;
        }
        #endregion

        #region Bit Handling Methods
        /// <summary>
        /// Sets the value of the bit at the specified position to the given value and returns the
        /// complete byte.
        /// </summary>
        /// <param name="value">The value to set the bit at the specified position.</param>
        /// <param name="bitPosition">The position of the bit (0 - 7).</param>
        /// <param name="bitValue">The value of the bit to be set.</param>
        /// <returns>Returns the complete modified byte.</returns>
        public static int SetBit(int value, int bitPosition, bool bitValue)
        {
            // The shift is on int, so positions 0 to 31 are meaningful. Setting the flag ORs the
            // bit in, and clearing it ANDs with the inverted mask, leaving all other bits
            // unchanged.
            return bitValue ? (value | (1 << bitPosition)) : (value & ~(1 << bitPosition));
        }

        /// <summary>
        /// Checks whether the specified bit is set too true or not.
        /// </summary>
        /// <param name="value">The value to be checked.</param>
        /// <param name="bitPosition">The bit position to be checked.</param>
        /// <returns>Returns true if the selected bit is set too true, otherwise false.</returns>
        public static bool IsBitSet(int value, int bitPosition)
        {
            // The test uses greater than 0, so at position 31 the sign bit makes the masked result
            // negative and the check reports false.
            return (value & (1 << bitPosition)) > 0;
        }

        /// <summary>
        /// Checks whether the selected bit is set too equal or not.
        /// </summary>
        /// <param name="valueA">The first value.</param>
        /// <param name="valueB">The second value.</param>
        /// <param name="bitPosition">The bit masking position.</param>
        /// <returns>Returns true if the selected bit of both values are true, otherwise false.</returns>
        public static bool IsBitEqual(int valueA, int valueB, int bitPosition)
        {
            return (IsBitSet(valueA, bitPosition) == IsBitSet(valueB, bitPosition));
        }

        /// <summary>
        /// Checks whether the bit is set by the given value.
        /// </summary>
        /// <param name="valueA">The first value.</param>
        /// <param name="valueB">The second value to be checked.</param>
        /// <param name="bitPosition">The bit masking position.</param>
        /// <returns>Returns true if the selected bit of valueA is set too bitValueB, otherwise false.</returns>
        public static bool IsBitEqual(int valueA, bool valueB, int bitPosition)
        {
            return (IsBitSet(valueA, bitPosition) == valueB);
        }
        #endregion

        #region Convert Event Values
        /// <summary>
        /// Converts the occupation event value into their flag parts.
        /// </summary>
        /// <param name="eventValue">The instance event value.</param>
        /// <param name="isMovement">Indicates whether the instance is MovementEvent or not.</param>
        /// <param name="isVacant">Indicates whether the instance is MovementChanged_ToVacant or not.</param>
        /// <param name="isStillVacant">Indicates whether the instance is MovementChanged_ToStillVacant or not.</param>
        /// <param name="isOccupied">Indicates whether the instance is MovementChanged_ToOccupied or not.</param>
        /// <param name="isStillOccupied">Indicates whether the instance is MovementChanged_ToStillOccupied or not.</param>
        /// <param name="isPresenceSensor">Indicates whether the instance is PresenceSensor or not (always invered value to isMovementSensor).</param>
        /// <param name="isMovementSensor">Indicates whether the instance is MovementSensor or not (always invered value to isPresenceSensor).</param>
        public static void GetInputOccupancyEventValues(
            ushort eventValue,
            out bool isMovement,
            out bool isVacant,
            out bool isStillVacant,
            out bool isOccupied,
            out bool isStillOccupied,
            out bool isPresenceSensor,
            out bool isMovementSensor)
        {
            // check the individual bits
            isMovement = ((eventValue & 0b0000001) == 0b0000001);
            // Bits 1 and 2 together encode one of four states: 00 vacant, 10 still vacant, 01
            // occupied, 11 still occupied. Exactly one of the four flags is true.
            isVacant = ((eventValue & 0b0000110) == 0b0000000);
            isStillVacant = ((eventValue & 0b0000110) == 0b0000100);
            isOccupied = ((eventValue & 0b0000110) == 0b0000010);
            isStillOccupied = ((eventValue & 0b0000110) == 0b0000110);
            // Bit 3 selects the sensor kind: clear means presence sensor and set means movement
            // sensor. The two outputs are always opposite.
            isPresenceSensor = ((eventValue & 0b0001000) == 0b0000000);
            isMovementSensor = ((eventValue & 0b0001000) == 0b0001000);
        }

        /// <summary>
        /// Converts the push button event value into their flag parts.
        /// </summary>
        /// <param name="eventValue">The instance event value.</param>
        /// <param name="isButtonReleased">Indicates whether the instance is ButtonReleased or not.</param>
        /// <param name="isButtonPressed">Indicates whether the instance is ButtonPressed or not.</param>
        /// <param name="isShortPress">Indicated whether the instance is ShortPress or not.</param>
        /// <param name="isDoublePress">Indicated whether the instance is DoublePress or not.</param>
        /// <param name="isLongPressStart">Indicated whether the instance is LongPressStart or not.</param>
        /// <param name="isLongPressRepeat">Indicated whether the instance is LongPressRepeat or not.</param>
        /// <param name="isLongPressStop">Indicated whether the instance is LongPressStop or not.</param>
        /// <param name="isButtonFree">Indicated whether the instance is ButtonIsFree or not.</param>
        /// <param name="isButtonStuck">Indicated whether the instance is ButtonIsStuck or not.</param>
        public static void GetInputPushButtonEventValues(
            ushort eventValue,
            out bool isButtonReleased,
            out bool isButtonPressed,
            out bool isShortPress,
            out bool isDoublePress,
            out bool isLongPressStart,
            out bool isLongPressRepeat,
            out bool isLongPressStop,
            out bool isButtonFree,
            out bool isButtonStuck)
        {
            // check the individual bits
            isButtonReleased = ((eventValue & 0b0001) == 0b0000);
            isButtonPressed = ((eventValue & 0b0001) == 0b0001);
            // The remaining flags compare the whole value, so any extra bit makes them all false.
            // At most one of these is true for a given value.
            isShortPress = (eventValue == 0b0010);
            isDoublePress = (eventValue == 0b0101);
            isLongPressStart = (eventValue == 0b1001);
            isLongPressRepeat = (eventValue == 0b1011);
            isLongPressStop = (eventValue == 0b1100);
            isButtonFree = (eventValue == 0b1110);
            isButtonStuck = (eventValue == 0b1111);
        }
        #endregion

        #region Private Class Methods
        /// <summary>
        /// Checks whther the specified dali device type is supported as torverex device or not.
        /// </summary>
        /// <param name="deviceType">The device type to be checked.</param>
        /// <param name="supportedDeviceType">Returns the supported device type information.</param>
        /// <returns>Returns true whether the device type is supported, otherwise false.</returns>
        internal static bool IsSupportedTORVEREXDeviceType(DaliRealBallastDeviceType deviceType, out SupportedDeviceTypeInfo supportedDeviceType)
        {
            // This is a linear search over the small table. The first entry with a matching device
            // type wins.
            foreach (SupportedDeviceTypeInfo daliRealBallastDeviceType in SupportedTORVEREXDeviceTypes)
            {
                if (daliRealBallastDeviceType.DeviceType == deviceType)
                {
                    supportedDeviceType = daliRealBallastDeviceType;
                    return true;
                }
            }

            // When there is no match, a default struct is returned alongside false, so callers
            // must check the return value before using the info.
            supportedDeviceType = new SupportedDeviceTypeInfo();
            return false;
        }

        /// <summary>
        /// Converts the given numeric value into DaliRealBallastDeviceType.
        /// </summary>
        /// <param name="value">The numeric device type value to be converted.</param>
        /// <returns>Returns the DaliRealBallastDeviceType.</returns>
        internal static DaliRealBallastDeviceType ConvertValueToDaliRealBallastDeviceType(int value)
        {
            // Only numeric types 0 to 9 are cast directly. Anything else, including negative
            // values, becomes None.
            if ((value < 0) || (value >= 10))
            {
                return DaliRealBallastDeviceType.None;
            }
            else
            {
                return (DaliRealBallastDeviceType)value;
            }
        }

        /// <summary>
        /// Gets the corresponding CT value considering the used range value.
        /// </summary>
        /// <param name="rangeValue">The range value.</param>
        /// <returns>Returns the corresponding CT value.</returns>
        internal static uint GetCTValueOfRange(byte rangeValue)
        {
            // Range indexes above 15 are clamped to the last table entry, so the 16-entry table is
            // never overrun.
            if (rangeValue > 15)
            {
                return CtStepWidths[15];
            }
            else
            {
                return CtStepWidths[rangeValue];
            }
        }

        /// <summary>
        /// Gets the corresponding MK value considering the used range value.
        /// </summary>
        /// <param name="rangeValue">The range value.</param>
        /// <returns>Returns the corresponding MK value.</returns>
        internal static double GetMKValueOfRange(byte rangeValue)
        {
            // This uses the same clamping as the CT lookup, so any byte is a valid input.
            if (rangeValue > 15)
            {
                return MkStepWidths[15];
            }
            else
            {
                return MkStepWidths[rangeValue];
            }
        }

        /// <summary>
        /// Calculates the full dali color value considering new or old reference system.
        /// </summary>
        /// <param name="lowByte">The new frame reference system indicates the low byte.</param>
        /// <param name="highByte">The new frame reference system indicates the high byte.</param>
        /// <returns>Returns the calculated color temperature value.</returns>
        internal static uint CalculateColorTemperatureValue(byte lowByte, byte highByte)
        {
            // The high byte is shifted into bits 8 to 15. For example, low 0xFA and high 0x01 give
            // 0x01FA = 506.
            return lowByte + ((uint)highByte << 8);
        }

        /// <summary>
        /// Converts the given value by its low and high byte.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <param name="lowByte">Indicates the low byte.</param>
        /// <param name="highByte">Indicates the high byte.</param>
        internal static void ConvertValueToBytes(uint value, out byte lowByte, out byte highByte)
        {
            // This is the inverse of CalculateColorTemperatureValue. Bits above 15 are dropped, so
            // 0x101FA splits into 0xFA and 0x01.
            lowByte = (byte)(value & 0xff);
            highByte = (byte)((value >> 8) & 0xff);
        }

        /// <summary>
        /// Converts the given value by their floating parts.
        /// </summary>
        /// <param name="colorValue">The color value to be converted into hue, saturation and luminance.</param>
        /// <param name="hue">Indicates the hue value between 0 and 1.</param>
        /// <param name="saturation">Indicates the saturation between 0 and 1.</param>
        /// <param name="luminance">Indicates the luminance between 0 and 1.</param>
        internal static void ConvertValueToFloat(uint colorValue, out double hue, out double saturation, out double luminance)
        {
            // convert rgb value into byte parts
            byte alpha, r, g, b;
            UIntToRgbw(colorValue, out r, out g, out b, out alpha);

            // convert byte value into float values between 0 and 1
            var fiRed = r / 255.0;
            var fiGreen = g / 255.0;
            var fiBlue = b / 255.0;

            // convert float indexed rgb value into hsl value
            IntensityFrom(fiRed, fiGreen, fiBlue, out hue, out saturation, out luminance);
        }

        /// <summary>
        /// Calculates the brightness level of the color.
        /// </summary>
        /// <param name="red">The red value between 0 and 1.</param>
        /// <param name="green">THe green value between 0 and 1.</param>
        /// <param name="blue">The blue value between 0 and 1.</param>
        /// <returns>Returns a value representing the intensity of the given color (0 = black, 1 = white).</returns>
        internal static double IntensityFrom(double red, double green, double blue)
        {
            double hue, saturation, luminance;
            IntensityFrom(red, green, blue, out hue, out saturation, out luminance);
            return luminance;
        }

        /// <summary>
        /// Convert RGB colour model values to HSL colour model.
        /// </summary>
        /// <param name="red">The red value between 0 and 1.</param>
        /// <param name="green">THe green value between 0 and 1.</param>
        /// <param name="blue">The blue value between 0 and 1.</param>
        /// <param name="hue">Indicates the hue value between 0 and 1 realigned to 0° and 360°.</param>
        /// <param name="saturation">Indicates the saturation between 0 (none) and 1 (highly).</param>
        /// <param name="luminance">Indicates the luminance (brightness) between 0 (dark) and 1 (bright).</param>
        internal static void IntensityFrom(double red, double green, double blue, out double hue, out double saturation, out double luminance)
        {
            // correct values to remain between 0 and 1
            red = CorrectValueByMinMax(red, 0, 1);
            green = CorrectValueByMinMax(green, 0, 1);
            blue = CorrectValueByMinMax(blue, 0, 1);

            double maxValue = Math.Max(red, Math.Max(green, blue));
            double minValue = Math.Min(red, Math.Min(green, blue));
            double delta = maxValue - minValue;

            // initialize color parts
            hue = 0;
            saturation = 0;

            if (Math.Abs(delta) < double.Epsilon)
            {
                // For grey values, pure white gives 1. Any other grey uses luma weights that sum
                // to 1, so equal components give roughly that component: 0.5, 0.5, 0.5 gives about
                // 0.5.
                if (Math.Abs(1.0 - maxValue) < double.Epsilon)
                {
                    // if every rgb component is 100% full white is required
                    luminance = 1;
                }
                else
                {
                    // if every rgb component is the same a grey value is required (gray = black + white)
                    luminance = (red * 0.299) + (green * 0.587) + (blue * 0.114);
                }
            }
            else
            {
                // The hue sector follows whichever channel is the maximum. For example, red 1,
                // green 0.5, blue 0 gives 60 * 0.5 = 30°, which is 0.0833 after normalisation.
                if (Math.Abs(red - maxValue) < double.Epsilon)
                {
                    // change hue to a reverenced value between 0 and 360 degree
                    hue = 60.0 * ((green - blue) / delta);
                }
                else if (Math.Abs(green - maxValue) < double.Epsilon)
                {
                    hue = 60.0 * (2.0 + ((blue - red) / delta));
                }
                else if (Math.Abs(blue - maxValue) < double.Epsilon)
                {
                    hue = 60.0 * (4.0 + ((red - green) / delta));
                }

                // A red-dominant colour with blue above green yields a negative angle, which is
                // shifted into 0..360 before normalising.
                if (hue < 0)
                {
                    hue = hue + 360;
                }

                // normalize the hue value to a range between 0 and 1
                hue = hue / 360.0;

                // calculate the saturation
                saturation = delta / maxValue;

                // calculate base luminance
                luminance = maxValue;
            }
        }

        /// <summary>
        /// Gets the corresponding range value to the given MK value.
        /// </summary>
        /// <param name="value">The MK value to get the range value for.</param>
        /// <returns>Returns the found range value.</returns>
        internal static double GetRangeFromArc(int value)
        {
            // check for some min and max values
            if (value < 0)
            {
                return MkStepWidths[0];
            }
            else if (value >= MkStepWidths.Length)
            {
                value = MkStepWidths.Length - 1;
            }

            return MkStepWidths[value];
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Converts the given arc percentage value into byte. The values are corrected to match the torverex specification.
        /// </summary>
        /// <param name="percentValue">The percent value to be converted.</param>
        /// <param name="supportMask">Indicates whether or not the mask is supported.</param>
        /// <returns>Returns the percentage coded torverex value.</returns>
        private static byte ConvertArcPercentToTorverexByte(double percentValue, bool supportMask)
        {
            // Inputs below 0.1 % map to off. Only values at or below -0.5 select the mask, and
            // only when it is supported, so small negative rounding noise still gives 0.
            if (percentValue < 0.1)
            {
                if (supportMask && (percentValue <= -0.5))
                {
                    return 255;
                }
                else
                {
                    return 0;
                }
            }
            else if (percentValue >= 100.0)
            {
                return 254;
            }
            else
            {
                // On the linear curve 100 % equals 254 steps, so 50 % becomes round(127.0) = 127
                // and 0.3 % becomes round(0.762) = 1.
                return (byte)Math.Round(percentValue * 2.54, 0);
            }
        }

        /// <summary>
        /// Converts the given arc value into percentage. The values are corrected to match the torverex specification.
        /// </summary>
        /// <param name="byteValue">Indicates the arc byte value.</param>
        /// <param name="supportMask">Indicates whether or not the mask is supported.</param>
        /// <returns>Returns the percentage coded arc value.</returns>
        private static double ConvertArcTorverexByteToPercent(byte byteValue, bool supportMask)
        {
            if (byteValue <= 0)
            {
                return 0.0;
            }
            else
            {
                if (supportMask && (byteValue == 255))
                {
                    return -1.0;
                }
                else
                {
                    // With the mask unsupported, 255 is treated as 254 so the result never exceeds
                    // 100 %.
                    if (byteValue > 254)
                    {
                        byteValue = 254;
                    }

                    // This is the linear inverse of the conversion above: 127 gives 50.0 % and 254
                    // gives 100.0 %.
                    return byteValue / 2.54;
                }
            }
        }
        #endregion

        #region Structs & Classes
        /// <summary>
        /// The arc value class to to be used in push down list for dimming functionality
        /// </summary>
        internal sealed class ArcValue
        {
            #region Class Members
            /// <summary>
            /// Indicates the arc value of the object.
            /// </summary>
            public byte ArcByte;

            /// <summary>
            /// The percentage value of the object.
            /// </summary>
            public double Percent;
            #endregion

            #region Construction
            /// <summary>
            /// Initializes a new instance of the class <see cref="ArcValue" />..
            /// </summary>
            /// <param name="byteValue">The byte value.</param>
            /// <param name="percentValue">The percentage value.</param>
            public ArcValue(byte byteValue, double percentValue)
            {
                // The byte and its percentage are stored as given. The curve tables rely on the
                // entries being in ascending byte order.
                ArcByte = byteValue;
                Percent = percentValue;
            }
            #endregion
        }

        /// <summary>
        /// Color values to generate a black body.
        /// </summary>
        private struct ColorTemp
        {
            // red contribution
            public double Red;

            // green contribution
            public double Green;

            // blue contribution
            public double Blue;

            // color temperature
            public double Temperature;
        }

        /// <summary>
        /// Supported torverex device type.
        /// </summary>
        internal struct SupportedDeviceTypeInfo
        {
            /// <summary>
            /// The dali device type of this torverex device.
            /// </summary>
            public DaliRealBallastDeviceType DeviceType;

            /// <summary>
            /// The number of channels of this torverex device.
            /// </summary>
            public byte ChannelCount;
        }
        #endregion
    }
}
