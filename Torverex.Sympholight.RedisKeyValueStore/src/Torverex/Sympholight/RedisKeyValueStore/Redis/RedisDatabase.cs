using System;
using System.Net;
using Torverex.Contracts.Internal;
using StackExchange.Redis;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
    /// <summary>
    /// One multiplexer is shared by the data store and the publish/subscribe connectors. Whichever
    /// Connect runs first creates it, and the other reuses it.
    /// </summary>
    internal sealed class RedisDatabase: IDataStoreConnector, IDisposable, IPublishSubscribeConnector
    {
        private ConnectionMultiplexer _multiplexer;
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly ILog _log;


        #region Constructors & Destructors

        public RedisDatabase(ISympholightConfigurationInternal configuration, ILog log)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            _configuration = configuration;
            _log = log;
        }

        #endregion

        #region Member Declarations
        private IConnectorEndpoint[] _endpoints;
        #endregion

        #region Event Handlers

        /// <summary>
        /// Only logs. Internal multiplexer errors are not surfaced to subscribers of the connection
        /// events.
        /// </summary>
        private void Multiplexer_InternalError(object sender, InternalErrorEventArgs e)
        {
            _log.Error(string.Format(Properties.Resources.LogMultiplexerInternalException, e.ConnectionType, e.EndPoint, e.Origin), e.Exception);
        }

        private void Multiplexer_ErrorMessage(object sender, RedisErrorEventArgs e)
        {
            _log.Error(string.Format(Properties.Resources.LogMultiplexerErrorMessage, e.Message, e.EndPoint));
        }

        /// <summary>
        /// The events carry an empty endpoint array, not the configured endpoints.
        /// </summary>
        private void Multiplexer_ConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            _dataStoreConnected?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
            _publishSubscribeConnected?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
        }
        private void Multiplexer_ConnectionRestored(object sender, ConnectionFailedEventArgs e)
        {
            _dataStoreDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
            _publishSubscribeDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
        }
        #endregion

        #region Properties
        internal IDatabase Database { get; private set; }

        internal ISubscriber Subscriber { get; private set; }
        #endregion

        #region Implementation of IDataStoreConnector

        /// <summary>
        /// Requests that the implementing connector close any open connections.
        /// </summary>
        public void Close()
        {
            // Disconnecting events fire before the multiplexer closes, so handlers can still use
            // the connection. When not connected, nothing is raised or logged.
            if (_multiplexer != null && _multiplexer.IsConnected)
            {
                _dataStoreDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
                _publishSubscribeDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
                
                _multiplexer.Close();
                _log.Info(Properties.Resources.LogDBClosing);

                _log.Info(Properties.Resources.LogDBClosed);
            }
        }

        /// <summary>
        /// Port of StackExchange.Redis ConnectionMultiplexer.IsConnected. This value can be used as a "light weight"
        /// indicator that the multiplexer is connected. This is used by the health check because calling
        /// the Ping method has proven to take more than a second when the multiplexer is not connected.
        /// 
        /// The SubscriberConnected is also checked. In the current version of the library, if the multiplexer
        /// connection association to Out-of-The-Box Redis instance containing the queue is closed,
        /// the SubscriberConnected reports false even if the subscription changes to another instance
        /// so this doesn't change the current functionality, but will if the issue is addressed in the future.
        /// </summary>
        public bool IsPublishSubscribeServiceConnected
        {
            get
            {
                // All four checks are cheap property reads, so the health check avoids a network
                // round trip.
                return _multiplexer != null && _multiplexer.IsConnected && Subscriber != null && Subscriber.IsConnected();
            }
        }

        /// <summary>
        /// Port of StackExchange.Redis ConnectionMultiplexer.IsConnected. This value can be used as a "light weight"
        /// indicator that the multiplexer is connected. This is used by the health check because calling
        /// the Ping method has proven to take more than a second when the multiplexer is not connected.
        /// </summary>
        public bool IsDataStoreClientConnected
        {
            get { return _multiplexer != null && _multiplexer.IsConnected; }
        }


        private EventHandler<ConnectionEventArgs> _dataStoreConnected;
        private EventHandler<ConnectionEventArgs> _dataStoreDisconnecting;
        private EventHandler<ConnectionEventArgs> _publishSubscribeConnected;
        private EventHandler<ConnectionEventArgs> _publishSubscribeDisconnecting;

        /// <summary>
        /// Fires when the data store client connection succeeeds.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> DataStoreConnected
        {
            add
            {
                // Lock-free subscribe. The loop retries until no other thread changed the delegate
                // between the read and the swap, so concurrent add or remove calls do not lose
                // handlers.
                var toCombine = _dataStoreConnected;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toCombine;
                    var combined = (EventHandler<ConnectionEventArgs>)Delegate.Combine(original, value);
                    toCombine = System.Threading.Interlocked.CompareExchange(ref _dataStoreConnected, combined,
                        original);
                } while (toCombine != original);
            }
            remove
            {
                // Same compare-and-swap retry as add. Removing a handler that was never added
                // leaves the delegate unchanged and ends the loop after one pass.
                var toRemove = _dataStoreConnected;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toRemove;
                    var removed = (EventHandler<ConnectionEventArgs>) Delegate.Remove(original, value);
                    toRemove = System.Threading.Interlocked.CompareExchange(ref _dataStoreConnected, removed, original);
                } while (toRemove != original);
            }
        }


        /// <summary>
        /// Fires when the data store disconnect request has been initiated.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> DataStoreDisconnecting
        {
            add
            {
                var toCombine = _dataStoreDisconnecting;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toCombine;
                    var combined =
                        (EventHandler<ConnectionEventArgs>)Delegate.Combine(original, value);
                    toCombine = System.Threading.Interlocked.CompareExchange(ref _dataStoreDisconnecting, combined,
                        original);
                } while (toCombine != original);
            }
            remove
            {
                var toRemove = _dataStoreDisconnecting;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toRemove;
                    var removed = (EventHandler<ConnectionEventArgs>)Delegate.Remove(original, value);
                    toRemove = System.Threading.Interlocked.CompareExchange(ref _dataStoreDisconnecting, removed,
                        original);
                } while (toRemove != original);
            }
        }

        /// <summary>
        /// Requests the implementing class establish any necessary connections.
        /// </summary>
        bool IDataStoreConnector.Connect()
        {
            // The multiplexer creation code serves as make sure create exactly one multiplexer by establishing it in 
            // either the data store or publish subscribe connect.
            if (!Connect())
            {
                return false;
            }

            // Database is set only after a successful shared connect. Before that it stays null.
            Database = this._multiplexer.GetDatabase();

            // Connected subscribers receive the endpoints resolved by the shared Connect.
            _dataStoreConnected?.Invoke(this, new ConnectionEventArgs(_endpoints));
            _log.Info(Properties.Resources.LogDBOpenedDBClient);
            return true;
        }


        #endregion

        #region Implementation of IPublishSubscribe


        /// <summary>
        /// Requests the implementing class establish any necessary connections.
        /// </summary>
        Boolean IPublishSubscribeConnector.Connect()
        {
            // The multiplexer creation code serves as make sure create exactly one multiplexer by establishing it in 
            // either the data store or publish subscribe connect.
            if (!Connect())
            {
                return false;
            }
            
            // Subscriber stays null until this succeeds, which keeps
            // IsPublishSubscribeServiceConnected false.
            Subscriber = this._multiplexer.GetSubscriber();

            _publishSubscribeConnected?.Invoke(this, new ConnectionEventArgs(_endpoints));
            _log.Info(Properties.Resources.LogDBOpenedPubSubClient);
            return true;
        }


        /// <summary>
        /// Fires when the publish subscribe client connection succeeds.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> PublishSubscribeServiceConnected
        {
            add
            {
                var toCombine = _publishSubscribeConnected;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toCombine;
                    var combined = (EventHandler<ConnectionEventArgs>)Delegate.Combine(original, value);
                    toCombine = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeConnected, combined,
                        original);
                } while (toCombine != original);
            }
            remove
            {
                var toRemove = _publishSubscribeConnected;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toRemove;
                    var removed = (EventHandler<ConnectionEventArgs>)Delegate.Remove(original, value);
                    toRemove = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeConnected, removed,
                        original);
                } while (toRemove != original);
            }
        }


        /// <summary>
        /// Fires when the data publish subscribe disconnect request has been initiated.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> PublishSubscribeServiceDisconnecting
        {
            add
            {
                var toCombine = _publishSubscribeDisconnecting;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toCombine;
                    var combined = (EventHandler<ConnectionEventArgs>)Delegate.Combine(original, value);
                    toCombine = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeDisconnecting,
                        combined, original);
                } while (toCombine != original);
            }
            remove
            {
                var toRemove = _publishSubscribeDisconnecting;
                EventHandler<ConnectionEventArgs> original;
                do
                {
                    original = toRemove;
                    var removed = (EventHandler<ConnectionEventArgs>)Delegate.Remove(original, value);
                    toRemove = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeDisconnecting, removed,
                        original);
                } while (toRemove != original);
            }
        }
        #endregion

        /// <summary>
        /// Called by the publish subscribe and data store connect methods to ensure only one multiplexer client is established.
        /// </summary>
        private Boolean Connect()
        {
            // An existing connected multiplexer is reused. A disconnected one is replaced, and the
            // old instance is detached and disposed once the new one is connected.
            if (_multiplexer != null && _multiplexer.IsConnected)
            {
                return true;
            }

            var password = _configuration.GetDatabasePassword();
            var useSsl = _configuration.DatabaseUseSsl;

            // Resolve DNS to an IP Address. This is the preferred mechanism because it is better supported by StackExchange.Redis
            IPAddress ipAddress;
            // An empty address falls back to loopback, as does a host name that resolves to no
            // addresses.
            if (string.IsNullOrEmpty(_configuration.DatabaseAddress))
            {
                ipAddress = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(_configuration.DatabaseAddress, out ipAddress))
            {
                var addresses = Dns.GetHostAddresses(_configuration.DatabaseAddress);
                if (addresses.Length == 0)
                {
                    ipAddress = IPAddress.Loopback;
                }
                else
                {
                    // Only the first resolved address is used. Other addresses of the host are not
                    // tried.
                    ipAddress = addresses[0];
                }
            }

            // This code allows for future scenarios in which there multiple endpoints to access. 
            // Currently Redis does not support multiple connections in this model.
            _endpoints = new IConnectorEndpoint[]{new ConnectorEndpoint(ipAddress, _configuration.DatabasePort)};

            // The array is built just above with one element, so this branch does not run as the
            // code stands.
            if (_endpoints.Length == 0)
            {
                _log.Error(Properties.Resources.AtLeastOneEndpointRequired);
                return false;
            }
            
            var config = new ConfigurationOptions
            {
                Ssl = useSsl,
                Password = password,
                SslHost = string.IsNullOrEmpty(_configuration.DatabaseAddress) ? null : _configuration.DatabaseAddress
            };

            foreach (var endpoint in _endpoints)
            {
                if (endpoint.UseIp)
                {
                    // Endpoints built from an IP address use the IP. Others use the host name.
                    config.EndPoints.Add(endpoint.Ip, endpoint.Port);
                }
                else
                {
                    config.EndPoints.Add(endpoint.Host, endpoint.Port);
                }
            }

            // Blocks until the connection attempt finishes. Failures raised by the library
            // propagate to the caller of Connect.
            var previous = _multiplexer;
            _multiplexer = ConnectionMultiplexer.Connect(config);
            if (previous != null)
            {
                previous.ConnectionFailed -= Multiplexer_ConnectionRestored;
                previous.ConnectionRestored -= Multiplexer_ConnectionFailed;
                previous.ErrorMessage -= Multiplexer_ErrorMessage;
                previous.InternalError -= Multiplexer_InternalError;
                previous.Dispose();
            }

            _multiplexer.ConnectionFailed += Multiplexer_ConnectionRestored;
            _multiplexer.ConnectionRestored += Multiplexer_ConnectionFailed;
            _multiplexer.ErrorMessage += Multiplexer_ErrorMessage;
            _multiplexer.InternalError += Multiplexer_InternalError;
            return true;
        }
        #region IDisposable implementation

        private Boolean _disposedValue;

        /// <summary>
        /// Standard pattern called by the <see cref="Dispose()" /> method.
        /// </summary>
        /// <param name="disposing">True if dispose is being called by the <see cref="Dispose()"/> method.</param>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Close runs first so disconnecting events fire before the handlers are
                    // detached and the multiplexer is disposed.
                    Close();
                    if (_multiplexer != null)
                    {
                        _multiplexer.ConnectionFailed -= this.Multiplexer_ConnectionRestored;
                        _multiplexer.ConnectionRestored -= this.Multiplexer_ConnectionFailed;
                        _multiplexer.ErrorMessage -= this.Multiplexer_ErrorMessage;
                        _multiplexer.InternalError -= this.Multiplexer_InternalError;
                        _multiplexer.Dispose();
                    }
                }

                // Set even when called from a finalizer path, so a second Dispose does nothing.
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
