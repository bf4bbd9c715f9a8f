/*
 * Tracks the sensor-box layout reported by a controller and turns its JSON notifications into .NET
 * events. H(true) sends BMA.FV through controllerService and starts a keep-alive timer; H(false)
 * stops it and empties the bus. Notifications arrive through H(BMA, JObject). A configuration
 * summary rebuilds busMembers and sets isConfigured. Sensor readings are handled only while
 * isConfigured is true and are raised as SensorDataTransmitted. busMembers and isConfigured are
 * reset and rebuilt together under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Description;
using Torverex.Devices.Interfaces.SymplTrace;
using log4net;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;

namespace A
{
    /// <summary>
    ///     Handles the notifications of a SymplTrace controller and its sensor boxes.
    /// </summary>
    internal sealed class CMA : IDisposable
    {
        // Private Fields

        private readonly log4net.ILog logger = LogManager.GetLogger(KAE.H(7980), KAE.H(39308));
        /// <summary>
        /// Held whenever busMembers and isConfigured are cleared or rebuilt together, so both
        /// change as one step.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Cleanup does not dispose controllerService, and the attribute silences the analyzer rule
        /// about that.
        /// </summary>
        [SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Disposed through leave")]
        private readonly NQA controllerService;
        /// <summary>
        /// Passed to each KMA built from a configuration summary; its Identifier appears in the
        /// warning logged when that summary fails to parse.
        /// </summary>
        private readonly IMA master;
        /// <summary>
        /// Supplies the current time stamped into each keep-alive command.
        /// </summary>
        private readonly IDateTimeProvider dateTimeProvider;

        /// <summary>
        /// ParseSensorData looks boxes up by list position, using the box index taken from each
        /// reading.
        /// </summary>
        private readonly List<KMA> busMembers = new List<KMA>();
        /// <summary>
        /// Volatile so the notification paths can test it without taking syncRoot; it becomes true
        /// only once a configuration summary has been parsed.
        /// </summary>
        private volatile bool isConfigured;
        /// <summary>
        /// Created by H(true); null while polling is stopped or after Cleanup.
        /// </summary>
        private Timer keepAliveTimer;
        private bool isDisposed;

        // Public Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="CMA" /> class.
        /// </summary>
        public CMA(NQA controllerService, IMA master, IDateTimeProvider dateTimeProvider)
        {
            this.controllerService = controllerService;
            this.master = master;
            this.dateTimeProvider = dateTimeProvider;
        }

        // Implementation of IDisposable

        public void Dispose()
        {
            // Cleanup returns early once isDisposed is set, so repeated Dispose calls do nothing.
            Cleanup();
        }
        
        // Public Events

        public event EventHandler<ValueEventArgs<IReadOnlyCollection<KMA>>> BusMemberChanged;

        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        public event EventHandler<ValueEventArgs<JObject>> UnknownDeviceNotificationReceived;
        
        // Private methods

        /// <summary>
        ///     Cleans up resources of this object.
        /// </summary>
        private void Cleanup()
        {
            if (isDisposed) return;

            isDisposed = true;

            keepAliveTimer?.Dispose();
            keepAliveTimer = null;
        }
        
        // Internal Interface

        /// <summary>
        ///     Starts or stops status polling.
        /// </summary>
        public void H(bool start)
        {
            if (start)
            {
                controllerService.H(BMA.FV, null);

                // A due time of 0 sends the first keep-alive at once; the 1,800,000 ms period
                // repeats it every 30 minutes.
                keepAliveTimer = new Timer(SendKeepAlive, null, 0, 1800000);
            }
            else
            {
                keepAliveTimer?.Dispose();
                keepAliveTimer = null;

                // Clearing happens inside the lock so a concurrent ParseConfigurationSummary
                // cannot leave isConfigured true over an empty list.
                lock (syncRoot)
                {
                    isConfigured = false;
                    busMembers.Clear();
                }

                // Subscribers receive a read-only view of the now empty list.
                BusMemberChanged?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<KMA>>(busMembers.AsReadOnly()));
            }
        }

        /// <summary>
        ///     Called when a notification is received for this device.
        /// </summary>
        public void H(BMA type, JObject status)
        {
            // Notification types not listed here are ignored.
            switch (type)
            {
                case BMA.D:
                    // The raw status is forwarded only when present, but BMA.PA is requested in
                    // either case.
                    if (status != null)
                    {
                        UnknownDeviceNotificationReceived?.Invoke(this, new ValueEventArgs<JObject>(status));
                    }

                    controllerService.H(BMA.PA, null);
                    break;

                case BMA.L:
                    // Readings that arrive before a configuration exists are dropped, because they
                    // could not be mapped to a box.
                    if (!isConfigured || status == null) return;

                    ParseSensorData(status);

                    // BMA.QA is sent unless the classification equals one specific value; a
                    // missing field gives null, which also differs, so the request goes out.
                    if ((status[KAE.H(976)])?.ToString() != KAE.H(44821))
                    {
                        controllerService.H(BMA.QA, null);
                    }
                    break;

                case BMA.O:
                    if (!isConfigured || status == null) return;

                    // Each element is parsed on its own, and a bad entry is logged inside
                    // ParseSensorData without stopping the rest.
                    foreach (var entry in status[KAE.H(44830)])
                    {
                        ParseSensorData(entry);
                    }
                    break;

                case BMA.HA:
                    if (status == null)
                        break;

                    ParseConfigurationSummary(status);
                    // After parsing, BMA.BA is requested, which is the same request E sends.
                    controllerService.H(BMA.BA, null);

                    break;

                case BMA.AA:
                    // This is the same reset as stopping, but BMA.FV is sent right away so a new
                    // configuration can follow.
                    lock (syncRoot)
                    {
                        isConfigured = false;
                        busMembers.Clear();
                    }

                    BusMemberChanged?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<KMA>>(busMembers.AsReadOnly()));
                    controllerService.H(BMA.FV, null);

                    break;
            }
        }


        /// <summary>
        ///     Re-reads the bus configuration.
        /// </summary>
        public void E()
        {
            // Ignored until a configuration has been parsed.
            if (isConfigured)
            {
                controllerService.H(BMA.BA, null);
            }
        }

        /// <summary>
        ///     Forces a bus member update event notification.
        /// </summary>
        public void I()
        {
            BusMemberChanged?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<KMA>>(busMembers.AsReadOnly()));
        }
        
        // Private Methods
        
        private void ParseConfigurationSummary(JObject configurationSummary)
        {
            // Keyed by box index; Add throws on a duplicate index, and the catch below handles it.
            var sensorBoxes = new Dictionary<int, Tuple<KMA, List<FMA>>>();

            // If parsing fails part way, the boxes already added are kept and still published as
            // configured.
            try
            {
                var sensorPools = configurationSummary[KAE.H(855)];
                if (sensorPools != null)
                {
                    foreach (var sensorPool in sensorPools)
                    {
                        var index = sensorPool[KAE.H(44843)].Value<int>();
                        var sensorBoxName = sensorPool[KAE.H(9234)].Value<string>();
                        var sensorBoxUuid = sensorPool[KAE.H(795)].Value<int>();

                        var sensors = new List<FMA>();
                        // KMA holds a read-only view of sensors. Sensors added later through
                        // Item2, including the two main-bus extras, are therefore visible through
                        // it.
                        var tuple = new Tuple<KMA, List<FMA>>(new KMA(master, sensorBoxUuid, index, sensorBoxName, sensors.AsReadOnly()), sensors);
                        sensorBoxes.Add(index, tuple);

                        foreach (var sensor in sensorPool[KAE.H(44854)])
                        {
                            var sensorIndex = sensor[KAE.H(44869)].Value<int>();
                            var sensorType = sensor[KAE.H(795)].Value<int>();
                            var sensorTypeName = sensor[KAE.H(44882)].Value<string>();
                            
                            // The numeric type value is cast straight to TorverexSensorType
                            // without a range check.
                            tuple.Item2.Add(new FMA(tuple.Item1, sensorIndex, (TorverexSensorType)sensorType, sensorTypeName));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.logger.Warn(KAE.H(44905) + this.master.Identifier + KAE.H(40057), exception);
            }

            // Create main bus sensors
            if (sensorBoxes.TryGetValue(0, out var mainBus))
            {
                // Box 0 gets two extra sensors numbered after its highest index. With indices 1, 2
                // and 5 they become 6 (Switch) and 7 (LightValue); with no sensors they become 1
                // and 2.
                var largestIndex = 0;
                foreach (var sensor in mainBus.Item2)
                {
                    if (sensor.Index > largestIndex)
                    {
                        largestIndex = sensor.Index;
                    }
                }

                mainBus.Item2.Add(new FMA(mainBus.Item1, largestIndex + 1, TorverexSensorType.Switch, KAE.H(45045)));
                mainBus.Item2.Add(new FMA(mainBus.Item1, largestIndex + 2, TorverexSensorType.LightValue, KAE.H(45068)));
            }

            lock (this.syncRoot)
            {
                this.busMembers.Clear();
                this.busMembers.AddRange(sensorBoxes.Values.Select(l => l.Item1));
                this.isConfigured = true;
            }

            // Raised after the lock is released.
            this.BusMemberChanged?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<KMA>>(busMembers.AsReadOnly()));
        }

        private void ParseSensorData(JToken sensorSummary)
        {
            // Checked again because a reset can clear the configuration after the caller's check.
            if (!isConfigured) return;

            KMA sensorBox;
            FMA sensor;

            try
            {
                var sensorBoxIndex = sensorSummary[KAE.H(39746)].Value<int>();
                var sensorIndex = sensorSummary[KAE.H(44869)].Value<int>();
                var timestamp = sensorSummary[KAE.H(1033)].Value<string>();
                var value = sensorSummary[KAE.H(1052)].Value<double>();
                var classification = sensorSummary[KAE.H(976)].Value<string>();

                // An index outside the list throws, and the catch logs it.
                sensorBox = busMembers[sensorBoxIndex];
                sensor = null;

                // The loop has no break, so when two sensors share an index the last one wins.
                foreach (var curSensor in sensorBox.Sensors)
                {
                    if (curSensor.Index == sensorIndex)
                    {
                        sensor = curSensor;
                    }
                }

                // Readings for sensor indices absent from the configuration are dropped without
                // logging.
                if (sensor == null)
                {
                    // New sensors not currently supported
                    return;
                }

                // A timestamp that does not match the fixed format throws FormatException; the
                // catch logs it and no event is raised.
                var timeStamp = DateTime.ParseExact(timestamp, KAE.H(44704), CultureInfo.InvariantCulture);

                // Enum.Parse is case-sensitive and throws for an unknown classification name,
                // which is also caught below.
                this.SensorDataTransmitted?.Invoke(this, new ValueEventArgs<SymplTraceSensorData>(new SymplTraceSensorData(sensorIndex, sensor.Type, timeStamp, value, (SensorDataClassification)Enum.Parse(typeof(SensorDataClassification), classification), sensor)));
            }
            catch (Exception exception)
            {
                this.logger.Warn(KAE.H(45091), exception);
            }
        }
        
        /// <summary>
        ///     Send a keep alive command.
        /// </summary>
        private void SendKeepAlive(object state)
        {
            // Runs on a timer thread-pool callback; the timestamp is formatted with the invariant
            // culture from dateTimeProvider.Now.
            this.controllerService.H(BMA.ED, new JObject
            {
                { KAE.H(40551), this.dateTimeProvider.Now.ToString(KAE.H(45170), CultureInfo.InvariantCulture) }
            });
        }
    }
}
