/*
 * Collects temperature readers and answers per-location queries from them. Registering a reader
 * stores it once in a flat list, which is later used for disposal, and files it under every
 * location it reports at that moment. GetMaximumTemperature walks the readers for one location and
 * keeps the highest reading, returning NaN when there is none. A fixed table gives a lower and
 * upper bound per hardware base and location. Dispose or the finalizer clears the index, disposes
 * the readers that implement IDisposable and empties the list.
 */
using log4net;
using System;
using System.Collections.Generic;
using Autofac;

using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;

namespace SympholightCore.Controllers.Temperature
{
    /// <summary>
    /// Provides access to temperature sensors.
    ///</summary>
    internal sealed class ControllerTemperatureProvider : IDisposable, IControllerTemperatureProvider
    {
        /// <summary>
        /// Runs the same cleanup as Dispose when an instance is collected without having been
        /// disposed.
        /// </summary>
        ~ControllerTemperatureProvider()
        {
            DoDispose();
        }

        public void Dispose()
        {
            DoDispose();
            // Stops the finalizer from repeating the cleanup that just ran.
            GC.SuppressFinalize(this);
        }

        private void DoDispose()
        {
            // The per-location lists only hold references that are also in _temperatureReaders, so
            // disposal goes through the flat list and reaches each reader once.
            _temperatureReadersByLocation.Clear();

            // Readers that do not implement IDisposable give null from the cast and are skipped.
            for (int index = 0; index < _temperatureReaders.Count; index++)
            {
                (_temperatureReaders[index] as IDisposable)?.Dispose();
            }
            _temperatureReaders.Clear();
        }

        /// <summary>
        /// Each registered reader once, in registration order; this list, not the location index,
        /// decides what gets disposed.
        /// </summary>
        private readonly List<ITemperatureReader> _temperatureReaders = new List<ITemperatureReader>();
        /// <summary>
        /// Built only at registration: a reader that starts reporting a new location later is not
        /// added under it.
        /// </summary>
        private readonly Dictionary<TemperatureSensorLocation, List<ITemperatureReader>> _temperatureReadersByLocation = new Dictionary<TemperatureSensorLocation, List<ITemperatureReader>>();
        /// <summary>
        /// Item1 is the lower bound and Item2 the upper, e.g. SymplCoreS with LedBoard gives (0,
        /// 110).
        /// </summary>
        private readonly Dictionary<Tuple<SympholightHardwareBase,TemperatureSensorLocation>, Tuple<double,double>> _temperatureRangesByDeviceType = new Dictionary<Tuple<SympholightHardwareBase, TemperatureSensorLocation>, Tuple<double, double>>() 
        {
            { new Tuple<SympholightHardwareBase, TemperatureSensorLocation>(SympholightHardwareBase.SymplCoreM, TemperatureSensorLocation.LedBoard), new Tuple<double, double>(0, 80) },
            { new Tuple<SympholightHardwareBase, TemperatureSensorLocation>(SympholightHardwareBase.SymplCoreM, TemperatureSensorLocation.PowerSupply), new Tuple<double, double>(0, 55) },
            { new Tuple<SympholightHardwareBase, TemperatureSensorLocation>(SympholightHardwareBase.SymplCoreS, TemperatureSensorLocation.LedBoard), new Tuple<double, double>(0, 110) },
            { new Tuple<SympholightHardwareBase, TemperatureSensorLocation>(SympholightHardwareBase.SymplCoreS, TemperatureSensorLocation.PowerSupply), new Tuple<double, double>(0, 60) },
        };

        /// <summary>
        /// Scans the four entries for a match on both key parts; any other pair returns null, so
        /// callers must check before using the bounds.
        /// </summary>
        public Tuple<double, double> GetTemperatureRange(SympholightHardwareBase targetDevice, TemperatureSensorLocation location)
        {
            foreach (KeyValuePair<Tuple<SympholightHardwareBase, TemperatureSensorLocation>, Tuple<double, double>> entry in _temperatureRangesByDeviceType)
            {
                if (entry.Key.Item1 == targetDevice && entry.Key.Item2 == location)
                {
                    return entry.Value;
                }
            }
            return null;
        }

        public double GetMaximumTemperature(TemperatureSensorLocation location)
        {
            // NaN means no reading yet, and it is also the result when no reader is registered for
            // the location.
            double temperature = double.NaN;

            List<ITemperatureReader> sensors;
            if (_temperatureReadersByLocation.TryGetValue(location, out sensors))
            {
                for (int index = 0; index < sensors.Count; index++)
                {
                    double sensorTemperature = sensors[index].ReadTemperature(location);
                    // The first sensor's value is always taken, even NaN; after that only a larger
                    // non-NaN value replaces it. Example: readings NaN, 42, 37 give NaN, then 42
                    // (current is NaN), and 37 is ignored, so the result is 42.
                    if (double.IsNaN(temperature) || (!double.IsNaN(sensorTemperature) && sensorTemperature > temperature))
                    {
                        temperature = sensorTemperature;
                    }
                }
            }

            return temperature;
        }

        public void RegisterTemperatureReader(ITemperatureReader reader)
        {
            // A null reader is rejected before any state changes.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Registering an instance a second time does nothing, so it never appears twice in a
            // location's list.
            if (!_temperatureReaders.Contains(reader))
            {
                _temperatureReaders.Add(reader);

                // Add this reader to the lookup for each reader location it supports.
                IList<TemperatureSensorLocation> availableLocations = reader.GetAvailableSensorLocations();
                // A location list that reports the same location twice would add the reader twice
                // to that location's list.
                for (int locationIndex = 0; locationIndex < availableLocations.Count; locationIndex++)
                {
                    TemperatureSensorLocation location = availableLocations[locationIndex];
                    List<ITemperatureReader> readersForLocation;
                    // The list for a location is created when the first reader reporting it is
                    // registered.
                    if (!_temperatureReadersByLocation.TryGetValue(location, out readersForLocation))
                    {
                        readersForLocation = new List<ITemperatureReader>();
                        _temperatureReadersByLocation.Add(location, readersForLocation);
                    }
                    readersForLocation.Add(reader);
                }
            }
        }
    }
}
