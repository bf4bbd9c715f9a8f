/*
 * Drives one Symplicity Trace sensor bus through its masterbox interface. SetConnected(true)
 * requests the sensor layout and starts a clock-sync timer. ProcessMessage dispatches incoming
 * messages: a sensor-info message rebuilds the group list and the ID map under a lock and marks
 * them valid, and value messages are matched against that map and raised as SensorDataTransmitted.
 * Values are ignored until the layout has arrived. A disconnect or a Reset message clears the list
 * and invalidates it, and a Reset also requests the layout again. The valid flag is volatile
 * because the message path reads it without taking the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Description;
using log4net;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Represents a sensor bus that is based on the Symplicity Trace protocol.
    /// </summary>
    internal sealed class SymplTraceSensorBusHandler : IDisposable
    {
        /// <summary>
        /// Entries go to the logger named after this namespace plus SymplTraceCommunicationManager,
        /// not after this class.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(SymplTraceCommunicationManager), $"{MethodBase.GetCurrentMethod().DeclaringType.Namespace}.{nameof(SymplTraceCommunicationManager)}");
        /// <summary>
        /// Guards the group list, the ID map and the valid flag together while they are rebuilt or
        /// cleared.
        /// </summary>
        private readonly object _sensorInfosLock = new object();
        private readonly SymplTraceMasterBoxInterface _masterBoxInterface;
        private readonly SymplTraceController _parent;
        private readonly IDateTimeProvider _dateTimeProvider;
        /// <summary>
        /// The read-only collections handed out in SensorInfosUpdated wrap this same list, so a
        /// later clear or rebuild shows through them.
        /// </summary>
        private readonly List<SensorInfo> _deviceInfos = new List<SensorInfo>();
        /// <summary>
        /// Same groups keyed by group ID; incoming values are routed through this map.
        /// </summary>
        private readonly Dictionary<int, SensorInfo> _deviceInfosById = new Dictionary<int, SensorInfo>();

        /// <summary>
        /// Set to true only after both collections are filled, and read without the lock on the
        /// message path.
        /// </summary>
        private volatile bool _areSensorInfosValid;
        private Timer _refreshInterval;
        private bool _isDisposed;

        /// <summary>
        /// Occurs when the list of sensor infos of this bus has been updated.
        /// </summary>
        public event EventHandler<ValueEventArgs<IReadOnlyCollection<SensorInfo>>> SensorInfosUpdated;

        /// <summary>
        /// Occurs when the device generates some sensor data.
        /// </summary>
        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        /// <summary>
        /// Occurs when the bus responded to a custom command.
        /// </summary>
        public event EventHandler<ValueEventArgs<JObject>> CustomCommandResponded;

        /// <summary>
        /// Initializes an instance of the <see cref="SymplTraceSensorBusHandler"/> class.
        /// </summary>
        public SymplTraceSensorBusHandler(SymplTraceMasterBoxInterface masterBoxInterface, SymplTraceController parent, IDateTimeProvider dateTimeProvider)
        {
            _masterBoxInterface = masterBoxInterface;
            _parent = parent;
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// Disposes of all retained resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // The flag is set first, so a second call releases nothing.
                _isDisposed = true;

                // Disposing of resources.
                _refreshInterval?.Dispose();
                _refreshInterval = null;
            }
        }

        public void SetConnected(bool isConnected)
        {

            if (isConnected)
            {
                // Until the layout answer arrives the valid flag stays false, so any values sent
                // before then are ignored.
                _masterBoxInterface.SendMessage(SymplTraceMessageType.GetSensorInfo, null);
                // The callback runs at once (due time 0) and then every 30 × 60 × 1000 = 1,800,000
                // ms, which is 30 minutes, on a thread-pool thread.
                _refreshInterval = new Timer(OnSynchronizeTime, null, 0, 30 * 60 * 1000);
            }
            else
            {
                _refreshInterval?.Dispose();
                _refreshInterval = null;

                // Subscribers notified below receive the now-empty list.
                lock (_sensorInfosLock)
                {
                    _areSensorInfosValid = false;
                    _deviceInfos.Clear();
                }

                SensorInfosUpdated?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<SensorInfo>>(_deviceInfos.AsReadOnly()));
            }
        }

        public void ProcessMessage(SymplTraceMessageType messageType, JObject content)
        {
            switch (messageType)
            {
                case SymplTraceMessageType.RequestGetCalibration:
                    // The content is forwarded only when present, but the acknowledgement is sent
                    // in every case.
                    if (content != null)
                    {
                        CustomCommandResponded?.Invoke(this, new ValueEventArgs<JObject>(content));
                    }

                    _masterBoxInterface.SendMessage(SymplTraceMessageType.AcknowledgeGetCalibration, null);
                    break;

                case SymplTraceMessageType.UpdatedItemTransmitted:

                    if (_areSensorInfosValid && content != null)
                    {
                        ProcessSensorValue(content);

                        // A missing objectType yields null, which differs from "Value", so the
                        // notification is sent in that case as well.
                        if (content["objectType"]?.ToString() != "Value")
                        {
                            _masterBoxInterface.SendMessage(SymplTraceMessageType.NotifyInfoUpdated, null);
                        }
                    }

                    break;

                case SymplTraceMessageType.TransmitMultipleUpdatedItems:

                    if (_areSensorInfosValid && content != null)
                    {
                        // Each item is processed on its own, and ProcessSensorValue logs its own
                        // failures, so one bad item does not stop the rest.
                        foreach (JToken item in content["items"])
                        {
                            ProcessSensorValue(item);
                        }
                    }

                    break;

                case SymplTraceMessageType.SensorInfoTransmitted:

                    if (content != null)
                    {
                        ProcessSensorInfos(content);
                        // The acknowledgement is sent only after the new layout is installed and
                        // announced.
                        _masterBoxInterface.SendMessage(SymplTraceMessageType.NotifySensorValueReceived, null);
                    }

                    break;

                case SymplTraceMessageType.Reset:
                    // Same invalidation as a disconnect, but the timer keeps running and the
                    // layout is requested again below.
                    lock (_sensorInfosLock)
                    {
                        _areSensorInfosValid = false;
                        _deviceInfos.Clear();
                    }

                    SensorInfosUpdated?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<SensorInfo>>(_deviceInfos.AsReadOnly()));
                    _masterBoxInterface.SendMessage(SymplTraceMessageType.GetSensorInfo, null);
                    break;

                default:
                    break;
            }
        }

        public void RequestSensorValues()
        {
            // Requests values only once the layout is known.
            if (_areSensorInfosValid)
            {
                _masterBoxInterface.SendMessage(SymplTraceMessageType.NotifySensorValueReceived, null);
            }
        }

        public void RaiseSensorInfosUpdated()
        {
            // Re-announces the current list without taking the lock.
            SensorInfosUpdated?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<SensorInfo>>(_deviceInfos.AsReadOnly()));
        }

        private void ProcessSensorInfos(JObject content)
        {
            // Groups are collected here and swapped in under the lock only after parsing, so
            // readers never see a half-built layout.
            Dictionary<int, Tuple<SensorInfo, List<SensorData>>> newSensorInfos = new Dictionary<int, Tuple<SensorInfo, List<SensorData>>>();
            // A missing field or a duplicate group ID throws and is logged; groups and items read
            // before the failure are kept and still installed as valid.
            try
            {
                JToken globalItem = content["globalItems"];

                if (globalItem != null)
                {
                    foreach (JToken group in globalItem)
                    {
                        int groupID = group["ID"].Value<int>();
                        string groupName = group["name"].Value<string>();
                        int groupType = group["type"].Value<int>();
                        List<SensorData> sensorDatas = new List<SensorData>();
                        // The SensorInfo gets a read-only view of the sensorDatas list, so sensors
                        // added to the list afterwards appear through it.
                        Tuple<SensorInfo, List<SensorData>> newSensorInfo = new Tuple<SensorInfo, List<SensorData>>(new SensorInfo(_parent, groupType, groupID, groupName, sensorDatas.AsReadOnly()), sensorDatas);

                        newSensorInfos.Add(groupID, newSensorInfo);

                        foreach (JToken info in group["items"])
                        {
                            int id = info["ID"].Value<int>();
                            int type = info["type"].Value<int>();
                            string name = info["name"].Value<string>();

                            newSensorInfo.Item2.Add(new SensorData(newSensorInfo.Item1, id, (TorverexSensorType)type, name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._log.Warn($"Could not process the sensor informations of the Symplicity Trace Masterbox '{this._parent.Identifier}'!", ex);
            }

            // Add the masterbox input and status descriptions.
            if (newSensorInfos.TryGetValue(0, out Tuple<SensorInfo, List<SensorData>> zeroGroup))
            {
                int maxIndex = 0;
                foreach (SensorData sensorInfo in zeroGroup.Item2)
                {
                    if (sensorInfo.Index > maxIndex)
                    {
                        maxIndex = sensorInfo.Index;
                    }
                }

                zeroGroup.Item2.Add(new SensorData(zeroGroup.Item1, maxIndex + 1, TorverexSensorType.Battery, "Battery"));
                zeroGroup.Item2.Add(new SensorData(zeroGroup.Item1, maxIndex + 2, TorverexSensorType.ErrorStatus, "Internal Status"));
            }

            lock (_sensorInfosLock)
            {
                _deviceInfos.Clear();
                _deviceInfos.AddRange(newSensorInfos.Values.Select(x => x.Item1));
                _deviceInfosById.Clear();
                foreach (KeyValuePair<int, Tuple<SensorInfo, List<SensorData>>> pair in newSensorInfos)
                {
                    _deviceInfosById.Add(pair.Key, pair.Value.Item1);
                }

                // Set even when parsing failed or found no groups.
                _areSensorInfosValid = true;
            }

            // Raised outside the lock, so handlers may call back into this class without
            // deadlocking on it.
            SensorInfosUpdated?.Invoke(this, new ValueEventArgs<IReadOnlyCollection<SensorInfo>>(_deviceInfos.AsReadOnly()));
        }

        private void ProcessSensorValue(JToken jSON)
        {
            if (!_areSensorInfosValid)
            {
                return;
            }

            try
            {
                int groupId = jSON["groupID"].Value<int>();
                int id = jSON["ID"].Value<int>();
                string dateString = jSON["Datimx"].Value<string>();
                double value = jSON["value"].Value<double>();
                string classificationString = jSON["objectType"].Value<string>();
                SensorData creator = null;

                // The group is looked up by its ID; unknown IDs throw and are logged below.
                foreach (SensorData sensor in _deviceInfosById[groupId].Sensors)
                {
                    // If several sensors share an index, the last match is used.
                    if (sensor.Index == id)
                    {
                        creator = sensor;
                    }
                }

                if (creator == null)
                {
                    // An unknown index inside a known group is dropped without logging.
                    return;
                }

                // The date must be day.month.year with a 24-hour time in the invariant culture;
                // any other form throws and is logged.
                DateTime time = DateTime.ParseExact(dateString, "dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                // objectType must name a SensorDataClassification member exactly, or be a numeric
                // string; otherwise the parse throws and the value is logged and dropped.
                SensorDataClassification classification = (SensorDataClassification)Enum.Parse(typeof(SensorDataClassification), classificationString);
                SensorDataTransmitted?.Invoke(this, new ValueEventArgs<SymplTraceSensorData>(new SymplTraceSensorData(id, creator.Type, time, value, classification, creator)));
            }
            catch (Exception ex)
            {
                _log.Warn($"Could not process the sensor value!", ex);
            }
        }

        private void OnSynchronizeTime(object state)
        {
            // The "u" format writes Now as given, ending in Z, without converting it to UTC.
            _masterBoxInterface.SendMessage(SymplTraceMessageType.ChangeDateTime, new JObject() { ["time"] = _dateTimeProvider.Now.ToString("u", System.Globalization.CultureInfo.InvariantCulture) });
        }
    }
}
