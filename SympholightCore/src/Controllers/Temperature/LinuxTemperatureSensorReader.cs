/*
 * Reads temperatures through libsensors by P/Invoke. On Unix the constructor initializes the
 * library, walks the detected chips, maps two chip prefixes to locations and records every
 * temperature-input subfeature of their temperature features. ReadTemperature queries each
 * recorded subfeature for a location and keeps the maximum. The stored chip pointers come from the
 * library and are used only while _isInitialized is true; DoDispose clears them before calling
 * sensors_cleanup and then marks the reader uninitialized, so later reads return NaN.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Torverex.Contracts.Internal.Controllers.Temperature;

namespace SympholightCore.Controllers.Temperature
{
    internal sealed class LinuxTemperatureSensorReader : ITemperatureReader, IDisposable
    {
        #region Inner Types
        /// <summary>
        /// Read from library memory with PtrToStructure, so field order and sizes must match the
        /// native record; only Prefix is used here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SensorChipName
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Prefix;
            public short Type;
            public short Number;
            public Int32 Address;
            [MarshalAs(UnmanagedType.LPStr)]
            public string Path;
        }

        /// <summary>
        /// Only Type is read, to keep temperature features.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SensorFeature
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Name;
            public Int32 Number;
            public SensorFeatureType Type;
            public Int32 FirstSubfeature;
            public Int32 Padding1;
        }

        /// <summary>
        /// Type selects the input subfeature and Number is what sensors_get_value is later called
        /// with.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SensorSubfeature
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Name;
            public Int32 Number;
            public SensorSubfeatureType Type;
            public Int32 Mapping;
            public SensorMode Mode;
        }

        // A structure for passing around chip name, feature number, and subfeature number as one entity.
        internal struct SensorInfo
        {
            /// <summary>
            /// Pointer into library-owned data, used only while the library is initialized.
            /// </summary>
            public IntPtr ChipPointer;
            /// <summary>
            /// The library's own subfeature number, passed back unchanged to sensors_get_value.
            /// </summary>
            public int SubfeatureNumber;
            public TemperatureSensorLocation Location;
        }

        /// <summary>
        /// Compared with marshaled native values, so each member must keep its numeric code.
        /// </summary>
        internal enum SensorFeatureType
        {
            In = 0x00,
            Fan = 0x01,
            Temp = 0x02,
            Power = 0x03,
            Energy = 0x04,
            Curr = 0x05,
            Humidity = 0x06,

            Vid = 0x10,
            Intrusion = 0x11,

            BeepEnable = 0x18,
        }

        /// <summary>
        /// Codes are grouped by feature type shifted left by 8, with alarm-style members adding
        /// 0x80: Temp is 0x02, so TempInput is 0x200 and TempAlarm 0x280; Vid 0x10 gives 0x1000.
        /// </summary>
        internal enum SensorSubfeatureType
        {
            InInput = 0,
            InMin = 1,
            InMax = 2,
            InLcrit = 3,
            InCrit = 4,
            InAverage = 5,
            InLowest = 6,
            InHighest = 7,
            InAlarm = 0x80,
            InMinAlarm = 0x81,
            InMaxAlarm = 0x82,
            InBeep = 0x83,
            InLcritAlarm = 0x84,
            InCritAlarm = 0x85,

            FanInput = 0x100,
            FanMin = 0x101,
            FanMax = 0x102,
            FanAlarm = 0x180,
            FanFault = 0x181,
            FanDiv = 0x182,
            FanBeep = 0x183,
            FanPulses = 0x184,
            FanMinAlarm = 0x185,
            FanMaxAlarm = 0x186,

            TempInput = 0x200,
            TempMax = 0x201,
            TempMaxHyst = 0x202,
            TempMin = 0x203,
            TempCrit = 0x204,
            TempCritHyst = 0x205,
            TempLcrit = 0x206,
            TempEmergency = 0x207,
            TempEmergencyHyst = 0x208,
            TempLowest = 0x209,
            TempHighest = 0x20a,
            TempMinHyst = 0x20b,
            TempLcritHyst = 0x20c,
            TempAlarm = 0x280,
            TempMaxAlarm = 0x281,
            TempMinAlarm = 0x282,
            TempCritAlarm = 0x283,
            TempFault = 0x284,
            TempType = 0x285,
            TempOffset = 0x286,
            TempBeep = 0x287,
            TempEmergencyAlarm = 0x288,
            TempLcritAlarm = 0x289,

            PowerAverage = 0x300,
            PowerAverageHighest = 0x301,
            PowerAverageLowest = 0x302,
            PowerInput = 0x303,
            PowerInputHighest = 0x304,
            PowerInputLowest = 0x305,
            PowerCap = 0x306,
            PowerCapHyst = 0x307,
            PowerMax = 0x308,
            PowerCrit = 0x309,
            PowerAverageInterval = 0x380,
            PowerAlarm = 0x381,
            PowerCapAlarm = 0x382,
            PowerMaxAlarm = 0x383,
            PowerCritAlarm = 0x384,

            EnergyInput = 0x400,

            CurrInput = 0x500,
            CurrMin = 0x501,
            CurrMax = 0x502,
            CurrLcrit = 0x503,
            CurrCrit = 0x504,
            CurrAverage = 0x505,
            CurrLowest = 0x506,
            CurrHighest = 0x507,
            CurrAlarm = 0x580,
            CurrMinAlarm = 0x581,
            CurrMaxAlarm = 0x582,
            CurrBeep = 0x583,
            CurrLcritAlarm = 0x584,
            CurrCritAlarm = 0x585,

            HumidityInput = 0x600,

            Vid = 0x1000,
            IntrusionAlarm = 0x1100,
            IntrusionBeep = 0x1101,

            BeepEnable = 0x1800,
        }

        /// <summary>
        /// Flags combine bitwise, e.g. Read | Write is 3.
        /// </summary>
        [Flags]
        internal enum SensorMode
        {
            None = 0,
            Read = 1,
            Write = 2,
            ComputeMapping = 4,
        }
        #endregion

        #region Imports
        /// <summary>
        /// Resolved by name at the first call, so a system without libsensors fails there and not
        /// when the type loads. The versioned name is the one Debian's libsensors5 installs.
        /// </summary>
        [DllImport("libsensors.so.5")]
        static extern int sensors_init(IntPtr input);

        /// <summary>
        /// Called only from DoDispose, after the stored sensors are cleared.
        /// </summary>
        [DllImport("libsensors.so.5")]
        static extern void sensors_cleanup();

        /// <summary>
        /// The ref counter is a cursor the library advances; each loop starts its own at 0 and
        /// stops at a null return.
        /// </summary>
        [DllImport("libsensors.so.5")]
        static extern IntPtr sensors_get_detected_chips(IntPtr match, [In, Out] ref int number);

        [DllImport("libsensors.so.5")]
        static extern IntPtr sensors_get_features(IntPtr name, [In, Out] ref int number);

        [DllImport("libsensors.so.5")]
        static extern IntPtr sensors_get_all_subfeatures(IntPtr name, IntPtr feature, [In, Out] ref int number);

        /// <summary>
        /// A negative return means failure; ReadTemperature counts only results of 0 or more.
        /// </summary>
        [DllImport("libsensors.so.5")]
        static extern int sensors_get_value(IntPtr name, int subfeatureNumber, out double value);
        #endregion

        #region Constructors

        public LinuxTemperatureSensorReader()
        {
            // On other platforms _isInitialized stays false, so no sensors are recorded and every
            // read returns NaN.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // A null input asks the library to load its default configuration; any non-zero
                // return leaves the reader empty.
                _isInitialized = (sensors_init(IntPtr.Zero) == 0);
            }
            if (_isInitialized)
            {
                // Enumerate detected chips.
                int i = 0;
                IntPtr chipPointer;
                // Separate cursors i, f and j keep the nested walks independent, and f and j
                // restart at 0 for each chip and feature.
                while((chipPointer = sensors_get_detected_chips(IntPtr.Zero, ref i)) != IntPtr.Zero)
                {
                    // Map our chips to known location human names.
                    SensorChipName chipName = (SensorChipName)Marshal.PtrToStructure(chipPointer, typeof(SensorChipName));
                    TemperatureSensorLocation? chipHumanLocation = null;
                    // Chips with any other prefix are skipped entirely; several chips with the
                    // same prefix all map to the same location.
                    switch (chipName.Prefix)
                    {
                        case "coretemp":
                            chipHumanLocation = TemperatureSensorLocation.LedBoard;
                            break;
                        case "jc42":
                            chipHumanLocation = TemperatureSensorLocation.PowerSupply;
                            break;
                    }

                    if(chipHumanLocation.HasValue)
                    {
                        // Enumerate chip features.
                        int f = 0;
                        IntPtr featurePointer;
                        while((featurePointer = sensors_get_features(chipPointer, ref f)) != IntPtr.Zero)
                        {
                            SensorFeature feature = (SensorFeature)Marshal.PtrToStructure(featurePointer, typeof(SensorFeature));
                            // Fan, voltage and other non-temperature features are skipped.
                            if (feature.Type == SensorFeatureType.Temp)
                            {
                                // Enumerate feature subfeatures.
                                int j = 0;
                                IntPtr subfeaturePointer;
                                while ((subfeaturePointer = sensors_get_all_subfeatures(chipPointer, featurePointer, ref j)) != IntPtr.Zero)
                                {
                                    // Track temperature input subfeatures.
                                    SensorSubfeature subfeature = (SensorSubfeature)Marshal.PtrToStructure(subfeaturePointer, typeof(SensorSubfeature));
                                    // Limits, alarms and other temperature subfeatures are
                                    // ignored. A chip with several temperature features adds one
                                    // entry per input, all with the same location, so reads take
                                    // the maximum across them.
                                    if (subfeature.Type == SensorSubfeatureType.TempInput)
                                    {
                                        SensorInfo info = new SensorInfo() { ChipPointer = chipPointer, SubfeatureNumber = subfeature.Number, Location = chipHumanLocation.Value };
                                        _availableSensors.Add(info);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the library when an instance is collected without having been disposed.
        /// </summary>
        ~LinuxTemperatureSensorReader()
        {
            DoDispose();
        }
        #endregion

        #region Implementation Details

        /// <summary>
        /// Filled only by the constructor and emptied by DoDispose.
        /// </summary>
        private readonly List<SensorInfo> _availableSensors = new List<SensorInfo>();

        /// <summary>
        /// True only between a successful sensors_init and DoDispose; it guards both reads and
        /// cleanup.
        /// </summary>
        private bool _isInitialized;

        // Cleanup.
        public void Dispose()
        {
            DoDispose();
            GC.SuppressFinalize(this);
        }

        private void DoDispose()
        {
            // The guard keeps sensors_cleanup to one call however often DoDispose runs.
            if (_isInitialized)
            {
                // Cleared first so no chip pointer remains stored once the library releases its
                // data.
                _availableSensors.Clear();
                sensors_cleanup();
                _isInitialized = false;
            }
        }
        #endregion

        #region ITemperatureReader Implementation

        public IList<TemperatureSensorLocation> GetAvailableSensorLocations()
        {
            // Several sensors can share a location, e.g. three coretemp inputs give a single
            // LedBoard entry; the result order is not defined.
            HashSet<TemperatureSensorLocation> locations = new HashSet<TemperatureSensorLocation>();
            for (int index = 0; index < _availableSensors.Count; index++)
            {
                locations.Add(_availableSensors[index].Location);
            }
            return new List<TemperatureSensorLocation>(locations);
        }

        public double ReadTemperature(TemperatureSensorLocation location)
        {
            // After Dispose or a failed init, no call is made into the library.
            if (!_isInitialized)
            {
                return double.NaN;
            }

            double temperature = double.NaN;
            for (int index = 0; index < _availableSensors.Count; index++)
            {
                SensorInfo sensor = _availableSensors[index];
                if (sensor.Location == location)
                {
                    double sensorTemperature;
                    // Sensors whose read fails are skipped. Example: 51, a failure, then 63 give
                    // 63; if all fail the result stays NaN.
                    if (sensors_get_value(sensor.ChipPointer, sensor.SubfeatureNumber, out sensorTemperature) >= 0)
                    {
                        // The first success replaces NaN directly, because Math.Max with a NaN
                        // argument would return NaN.
                        temperature = double.IsNaN(temperature) ? sensorTemperature : Math.Max(temperature, sensorTemperature);
                    }
                }
            }

            return temperature;
        }
        #endregion
    }
}
