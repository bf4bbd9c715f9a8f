using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Description;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using log4net;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    ///     Handler for SymplTrace sensor bus communication.
    /// </summary>
    /// <remarks>
    ///     This type encapsulates the sensor bus communication of a SymplTrace device, mainly polling sensor data
    ///     from the device and generating appropriate sensor change notifications.
    /// </remarks>
    /// <remarks>
    ///     This type is thread safe.
    /// </remarks>
    internal sealed class SymplTraceSensorHandler: IDisposable
    {
        private readonly ILog _log = LogManager.GetLogger("Log", "SymplTrace");
        private readonly SymplTraceConnection _connection;
        private readonly LiveSymplTraceController _controller;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly object _lockObject = new object();
        private readonly List<SensorBoxDeviceInfo> _sensorBoxes = new List<SensorBoxDeviceInfo>();
        /// <summary>
        /// Gates all value handling. It is set only after a box list has been stored, and it is
        /// cleared together with that list. It is volatile because it is also read outside the
        /// lock.
        /// </summary>
        private volatile bool _sensorDescriptionReceived;
        private Timer _clockUpdateTimer;
        private bool _isDisposed;

        /// <summary>
        ///     Create a new sensor handler instance.
        /// </summary>
        /// <param name="connection">
        ///     The SymplTrace connection instance that may be used to communicate with all SymplTrace peers.
        /// </param>
        /// <param name="controller">
        ///     The virtual device controller that provides the bus interface of this device.
        /// </param>
        /// <param name="dateTimeProvider">
        ///     The date time provider instance for querying the current time.
        /// </param>
        public SymplTraceSensorHandler(SymplTraceConnection connection, LiveSymplTraceController controller,
                                       IDateTimeProvider dateTimeProvider)
        {
            _connection = connection;
            _controller = controller;
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        ///     Release all resources used by the SymplTrace sensor handling.
        /// </summary>
        public void Dispose()
        {
            DoDispose();
        }

        /// <summary>
        /// A second call does nothing. Only the clock timer is stopped; the box list and the event
        /// subscribers are left as they are.
        /// </summary>
        private void DoDispose()
        {
            if( !_isDisposed )
            {
                _isDisposed = true;

                _clockUpdateTimer?.Dispose();
                _clockUpdateTimer = null;
            }
        }

        /// <summary>
        ///     Event raised periodically when data from a sensor has been transmitted.
        /// </summary>
        public event EventHandler<ValueEventArgs<SymplTraceSensorData>> SensorDataTransmitted;

        /// <summary>
        ///     Event raised when the topology of sensor boxes has changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<IReadOnlyCollection<SensorBoxDeviceInfo>>> SensorBusTopologyChanged;

        /// <summary>
        ///     Event raised when an up dated list of detected tracking tags has been received from the SymplTrace.
        /// </summary>
        /// <remarks>
        ///     The JSON object transmitted with this event is a copy of the received data and may be held onto.
        ///     The caller must not modify the object, however.
        /// </remarks>
        public event EventHandler<ValueEventArgs<JObject>> TrackingTagDetectionTransmitted;

        /// <summary>
        ///     Set whether the controller managed by this handler is active.
        /// </summary>
        /// <param name="isAvailable">
        ///     Whether to notify the device that it is available for communication.
        /// </param>
        public void SetAvailable( bool isAvailable )
        {
            if( isAvailable )
            {
                // The description request must come first. Its response triggers the first full
                // data request, so values are only asked for once the boxes are known.
                _connection.SendMessage( SymplTraceMessageType.GetSensorDescRequest, null );
                // A due time of 0 sends the clock at once. After that it is sent every 60 * 30 *
                // 1000 = 1,800,000 ms, which is 30 minutes.
                _clockUpdateTimer = new Timer( UpdateClock, null, 0, 60 * 30 * 1000 );
            }
            else
            {
                _clockUpdateTimer?.Dispose();
                _clockUpdateTimer = null;

                // The flag and the list are cleared together under the lock. Value messages that
                // arrive after this are dropped until a new description has been processed.
                lock( _lockObject )
                {
                    _sensorDescriptionReceived = false;
                    _sensorBoxes.Clear();
                }
                // Subscribers get an empty collection while the device is unavailable. AsReadOnly
                // wraps the list itself, so the view reflects later changes to it.
                SensorBusTopologyChanged?.Invoke( this,
                                                  new ValueEventArgs<IReadOnlyCollection<SensorBoxDeviceInfo>>(
                                                      _sensorBoxes.AsReadOnly() ) );
            }
        }

        /// <summary>
        ///     Handle a sensor-related message received from the device through the sensor socket.
        /// </summary>
        /// <remarks>
        ///     The caller will typically directly forward commands received in the SymplTrace sensor socket.
        /// </remarks>
        /// <param name="messageType">
        ///     The command identifier of the message.
        /// </param>
        /// <param name="payload">
        ///     The JSON payload of the message. The payload may be <c>null</c>.
        /// </param>
        public void HandleSensorMessage( SymplTraceMessageType messageType, JObject payload )
        {
            switch( messageType )
            {
                case SymplTraceMessageType.GetSensorDescResponse:
                {
                    // The device has sent a list of all available sensors
                    if( payload == null )
                    {
                        break;
                    }
                    // The descriptions must be stored before the data request goes out, because
                    // HandleSensorValue drops values while no description is known.
                    UpdateSensorDescriptions( payload );
                    _connection.SendMessage( SymplTraceMessageType.CurrentSensorDataRequest, null );
                    break;
                }
                case SymplTraceMessageType.CurrentSensorDataResponse:
                {
                    // The device has sent current sensor data.
                    if( !_sensorDescriptionReceived || payload == null )
                    {
                        break;
                    }
                    var values = payload["values"];
                    foreach( var currentValue in values )
                    {
                        HandleSensorValue( currentValue );
                    }
                    break;
                }
                case SymplTraceMessageType.SensorValueUpdateNotify:
                {
                    if( !_sensorDescriptionReceived || payload == null )
                    {
                        break;
                    }
                    HandleSensorValue( payload );
                    // only confirm the new value if it was transmitted independently by a box; updates caused by config
                    // changes do not need to be confirmed
                    if( payload["source"]?.ToString() != "Info" )
                    {
                        _connection.SendMessage( SymplTraceMessageType.SensorValueUpdateConfirm, null );
                    }
                    break;
                }
                case SymplTraceMessageType.SensorDescUpdateNotify:
                {
                    // The device has sent an update notification about a changed sensor topology.
                    // Mark the current box list invalid and send a request for a new description.
                    lock( _lockObject )
                    {
                        _sensorDescriptionReceived = false;
                        _sensorBoxes.Clear();
                    }
                    SensorBusTopologyChanged?.Invoke( this,
                                                      new ValueEventArgs<IReadOnlyCollection<SensorBoxDeviceInfo>>(
                                                          _sensorBoxes.AsReadOnly() ) );
                    // The reply is handled as GetSensorDescResponse, which rebuilds the list and
                    // raises the topology event again.
                    _connection.SendMessage( SymplTraceMessageType.GetSensorDescRequest, null );
                    break;
                }
                case SymplTraceMessageType.TrackingTagFoundNotify:
                {
                    if( payload != null )
                    {
                        TrackingTagDetectionTransmitted?.Invoke( this, new ValueEventArgs<JObject>( payload ) );
                    }
                    // The confirmation is sent even when the payload is null.
                    _connection.SendMessage( SymplTraceMessageType.TrackingTagFoundConfirm, null );
                    break;
                }
            }
        }

        /// <summary>
        ///     Request an update of all available sensor values.
        /// </summary>
        /// <remarks>
        ///     This initiates a value update that will be reported via the <see cref="SensorDataTransmitted" />.
        ///     The request prompts a report of all sensors, including sensors that have not changed their values
        ///     since the last update.
        /// </remarks>
        public void UpdateAllSensorData()
        {
            // Without a known description the request is skipped, since any response would be
            // discarded anyway.
            if( _sensorDescriptionReceived )
            {
                _connection.SendMessage( SymplTraceMessageType.CurrentSensorDataRequest, null );
            }
        }

        /// <summary>
        ///     Fire the <see cref="SensorBusTopologyChanged" /> event.
        /// </summary>
        public void RefreshSensorBusTopology()
        {
            SensorBusTopologyChanged?.Invoke( this,
                                              new ValueEventArgs<IReadOnlyCollection<SensorBoxDeviceInfo>>(
                                                  _sensorBoxes.AsReadOnly() ) );
        }

        /// <summary>
        /// Builds a new box list from "devices". If parsing fails, the boxes read so far are kept,
        /// and the list is still replaced and marked as received.
        /// </summary>
        private void UpdateSensorDescriptions( JObject data )
        {
            var boxes = new Dictionary<int, Tuple<SensorBoxDeviceInfo, List<SensorDeviceInfo>>>();
            try
            {
                var devices = data["devices"];
                if( devices != null )
                {
                    foreach( var device in devices )
                    {
                        var boxIndex = device["index"].Value<int>();
                        var boxUid = device["uid"].Value<string>();
                        var boxType = device["type"].Value<int>();
                        var sensorsPreprocessed = new List<SensorDeviceInfo>();
                        // The box holds a read-only view of sensorsPreprocessed, so sensors added
                        // later through Item2, including the virtual ones, appear in the box.
                        var box = Tuple.Create( new SensorBoxDeviceInfo( _controller, boxType, boxIndex, boxUid,
                                                                         sensorsPreprocessed.AsReadOnly() ),
                                                sensorsPreprocessed );
                        // A repeated "index" makes Add throw, so parsing ends at that device
                        // through the catch below.
                        boxes.Add( boxIndex, box );

                        foreach( var sensor in device["sensors"] )
                        {
                            var sensorIndex = sensor["sensor"].Value<int>();
                            var sensorType = sensor["type"].Value<int>();
                            var sensorDescription = sensor["description"].Value<string>();
                            box.Item2.Add( new SensorDeviceInfo( box.Item1, sensorIndex,
                                                                 (TorverexSensorType)sensorType, sensorDescription ) );
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                _log.Warn(
                          "Error reading the information about connected sensor boxes of device " +
                          _controller.Identifier + ".", ex );
            }

            // add virtual sensors of the SymplTrace in device 0 (if available!)
            if( boxes.TryGetValue( 0, out var symplTrace ) )
            {
                var maxIndex = 0;
                foreach( var existingSensor in symplTrace.Item2 )
                {
                    if( existingSensor.Index > maxIndex )
                    {
                        maxIndex = existingSensor.Index;
                    }
                }

                symplTrace.Item2.Add( new SensorDeviceInfo( symplTrace.Item1, maxIndex + 1,
                                                            TorverexSensorType.RelayState, "Relay State" ) );
                symplTrace.Item2.Add( new SensorDeviceInfo( symplTrace.Item1, maxIndex + 2,
                                                            TorverexSensorType.SymplLightLevel, "Light Level" ) );
            }

            // The flag is set last, inside the lock, so value handling only starts once the
            // complete list is in place.
            lock( _lockObject )
            {
                _sensorBoxes.Clear();
                _sensorBoxes.AddRange( boxes.Values.Select( t => t.Item1 ) );
                _sensorDescriptionReceived = true;
            }

            SensorBusTopologyChanged?.Invoke( this,
                                              new ValueEventArgs<IReadOnlyCollection<SensorBoxDeviceInfo>>(
                                                  _sensorBoxes.AsReadOnly() ) );
        }

        /// <summary>
        /// Any missing field, bad timestamp or unknown source makes the value get logged and
        /// dropped.
        /// </summary>
        private void HandleSensorValue( JToken data )
        {
            if( !_sensorDescriptionReceived )
            {
                return;
            }
            try
            {
                var device = data["device"].Value<int>();
                var sensor = data["sensor"].Value<int>();
                var timestampString = data["timestamp"].Value<string>();
                var value = data["value"].Value<double>();
                var source = data["source"].Value<string>();

                SensorDeviceInfo info = null;
                // The "device" number is matched against the box index; an unknown one throws and
                // is logged below. If several sensors share an index, the last one wins.
                foreach( var t in _sensorBoxes.First( b => b.SensorBoxIndex == device ).Sensors )
                {
                    if( t.Index == sensor )
                    {
                        info = t;
                    }
                }
                // Values for sensors that are not in the description are dropped without a log
                // entry.
                if( info == null )
                {
                    return;
                }
                // FFF accepts up to three fractional digits. The parsed time has an unspecified
                // DateTimeKind.
                var timestamp = DateTime.ParseExact( timestampString, "yyyy/MM/dd HH:mm:ss.FFF",
                                                     CultureInfo.InvariantCulture );

                SensorDataTransmitted?.Invoke( this,
                                               new ValueEventArgs<SymplTraceSensorData>(
                                                   new SymplTraceSensorData( sensor, info.Type, timestamp, value,
                                                                             (SensorDataClassification)Enum.Parse(
                                                                                 typeof(SensorDataClassification),
                                                                                 source ),
                                                                             info ) ) );
            }
            catch( Exception ex )
            {
                _log.Warn( "Ignoring sensor data of invalid format.", ex );
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer. The time is written in the invariant
        /// culture without fractional seconds.
        /// </summary>
        private void UpdateClock( object state )
        {
            _connection.SendMessage( SymplTraceMessageType.SetSystemTimeRequest,
                                     new JObject
                                     {
                                         ["SYS_TIME"] =
                                             _dateTimeProvider.Now.ToString( "yyyy/MM/dd HH:mm:ss",
                                                                             CultureInfo.InvariantCulture )
                                     } );
        }
    }
}
