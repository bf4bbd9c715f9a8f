/*
 * Builds one StackExchange.Redis connection multiplexer from the configuration and hands out a
 * database client and a publish/subscribe client that share it. Each of the two interface Connect
 * methods first calls CreateConnectionMultiplexerIfNeeded, which resolves the host, fills the
 * connection options and connects; it then stores its own client and raises its connected event
 * with the endpoints. Failure and restore notifications from the multiplexer are passed on as the
 * disconnecting and connected events of both services. Close raises both disconnecting events
 * before it closes the connection, and Dispose closes, detaches the multiplexer handlers and
 * disposes the multiplexer.
 */
using System;
using System.Net;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;
using StackExchange.Redis;
using StackExchange.Redis.KeyspaceIsolation;

namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <summary>
    /// Represents the configuration to establish a connection to Redis
    /// </summary>
    internal class RedisDataStoreConnector : IDataStoreConnector, IDisposable, IPublishSubscribeConnector
    {
        #region Fields
        /// <summary>
        /// Represents the connection to Redis.
        /// </summary>
        private ConnectionMultiplexer _connection;

        /// <summary>
        /// Supplies the password, SSL flag, address and port, which are read again each time a new
        /// multiplexer is created.
        /// </summary>
        private readonly ISympholightConfigurationInternal _configuration;

        private readonly ILog _logger;

        /// <summary>
        /// Rebuilt on every new multiplexer creation and holds one endpoint; the Connect methods
        /// pass it to their connected events.
        /// </summary>
        private IConnectorEndpoint[] _endpoints;

        /// <summary>
        /// Represents the database cache.
        /// </summary>
        private IDatabase _database;

        /// <summary>
        /// Publish/Subscribe service for Redis.
        /// </summary>
        private ISubscriber _subscriber;

        /// <summary>
        /// The four handler fields back the events below; they are null while nobody is subscribed,
        /// so every raise uses the null-conditional call.
        /// </summary>
        private EventHandler<ConnectionEventArgs> _dataStoreConnected;

        private EventHandler<ConnectionEventArgs> _dataStoreDisconnecting;

        private EventHandler<ConnectionEventArgs> _publishSubscribeConnected;

        private EventHandler<ConnectionEventArgs> _publishSubscribeDisconnecting;

        /// <summary>
        /// Set once by Dispose so a second Dispose call does nothing.
        /// </summary>
        private bool _isDisposed;
        #endregion

        /// <summary>
        /// The constructor does not connect; Database and Subscriber stay null until the matching
        /// Connect succeeds.
        /// </summary>
        public RedisDataStoreConnector(ISympholightConfigurationInternal configuration, ILog logger)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Handles the multiplexer's InternalError event, which carries an exception, the
        /// connection type and the operation that failed.
        /// </summary>
        private void Server_ErrorReceived(object sender, InternalErrorEventArgs e)
        {
            _logger.Error($"Exception occurred in the {e.ConnectionType} connection on {e.EndPoint}, during this operation: {e.Origin}", e.Exception);
        }

        /// <summary>
        /// Handles the multiplexer's ErrorMessage event, which carries only the error text the
        /// server replied with and the endpoint it came from.
        /// </summary>
        private void Server_ServerErrorMessageReceived(object sender, RedisErrorEventArgs e)
        {
            _logger.Error($"Error value: {e.Message}, for the host {e.EndPoint}");
        }

        private void Connection_ConnectionFailed(object sender, ConnectionFailedEventArgs e)
        {
            // Both services are told they are disconnecting, with an empty endpoint array rather
            // than _endpoints.
            _dataStoreDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
            _publishSubscribeDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
        }

        private void Connection_ConnectionRestored(object sender, ConnectionFailedEventArgs e)
        {
            // Raising DataStoreConnected lets RedisDataStore's handler take the Database again
            // when its client is missing or its multiplexer is not connected; the IDatabase
            // returned is the one stored at connect time.
            _dataStoreConnected?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
            _publishSubscribeConnected?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
        }

        /// <summary>
        /// Gets the Redis data store client.
        /// </summary>
        internal IDatabase Database
        {
            // Null until IDataStoreConnector.Connect succeeds.
            get { return _database; }
            private set { _database = value; }
        }

        /// <summary>
        /// Gets the Redis publish/subscribe client service.
        /// </summary>
        internal ISubscriber Subscriber
        {
            // Null until IPublishSubscribeConnector.Connect succeeds.
            get { return _subscriber; }
            private set { _subscriber = value; }
        }

        /// <summary>
        /// Closes a connection to Redis.
        /// </summary>
        public void Close()
        {
            // Check if the connection already exists.
            if (_connection != null)
            {
                // Check if the connection has not already been closed.
                if (_connection.IsConnected)
                {
                    // Force disconnection.
                    _dataStoreDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
                    // Both events are raised while the connection is still open, so listeners can
                    // act before the close.
                    _publishSubscribeDisconnecting?.Invoke(this, new ConnectionEventArgs(new IConnectorEndpoint[0]));
                    // Passing allowCommandsToComplete as true lets commands already sent finish
                    // before the connection closes.
                    _connection.Close(allowCommandsToComplete: true);

                    // Log that the connection to the data store is closed.
                    _logger.Info(Resource.ConnectionClosingSuccessful);

                    // Log that the publish/subscribe service is closed.
                    _logger.Info(Resource.PublishSubscribingClosedMessage);
                }
            }
        }

        public bool IsPublishSubscribeServiceConnected
        {
            // Needs the multiplexer to be connected and a subscriber to exist, and then asks the
            // subscriber whether it is connected for the default channel.
            get
            { return _connection != null && _connection.IsConnected && Subscriber != null && Subscriber.IsConnected(default(RedisChannel)); }
        }

        public bool IsDataStoreClientConnected
        {
            get
            {
                // Looks only at the multiplexer, not at whether Database has been set;
                // RedisDataStore checks this before it reads Database.
                if (this._connection != null)
                {
                    return this._connection.IsConnected;
                }
                return false;
            }
        }

        public event EventHandler<ConnectionEventArgs> DataStoreConnected
        {
            add
            {
                // Adding is lock-free: read the current delegate, combine it with the new handler,
                // and store the result only if the field still holds the delegate that was read.
                // If another thread changed the field in between, CompareExchange returns that
                // newer value and the loop retries with it, so concurrent subscribers are not
                // lost.
                EventHandler<ConnectionEventArgs> handler,
                    temp = _dataStoreConnected;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Combine(handler, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref _dataStoreConnected, newHandler, handler);
                } while (temp != handler);
            }
            remove
            {
                EventHandler<ConnectionEventArgs> handler,
                    temp = _dataStoreConnected;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Remove(handler, value);
                    // Removal uses the same retry loop with Delegate.Remove; removing a handler
                    // that is not subscribed leaves the list as it was.
                    temp = System.Threading.Interlocked.CompareExchange(ref _dataStoreConnected, newHandler, handler);
                } while (temp != handler);
            }
        }

        public event EventHandler<ConnectionEventArgs> DataStoreDisconnecting
        {
            add
            {
                // Same compare-exchange loop as DataStoreConnected, applied to the disconnecting
                // handlers.
                EventHandler<ConnectionEventArgs> handler,
                    temp = _dataStoreDisconnecting;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Combine(handler, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref _dataStoreDisconnecting, newHandler, handler);
                } while (temp != handler);
            }
            remove
            {
                EventHandler<ConnectionEventArgs> handler,
                    temp = _dataStoreDisconnecting;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Remove(handler, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref _dataStoreDisconnecting, newHandler, handler);
                } while (temp != handler);
            }
        }

        /// <summary>
        /// Explicit interface implementation, callable only through IDataStoreConnector. A call
        /// made while already connected still takes the database again, raises DataStoreConnected
        /// again and logs again.
        /// </summary>
        bool IDataStoreConnector.Connect()
        {
            // Check to see if we need to create the connection multiplxer. (Idempotency Check).
            if (!CreateConnectionMultiplexerIfNeeded())
            {
                // The multiplexer could not be set up, so no database client is taken and no event
                // is raised.
                return false;
            }
            // Create a data store in which we can add, delete, and manipulate key-value pairs.
            this.Database = _connection.GetDatabase();

            // Dispatch the event so that listeners can take action on the new connection.
            this._dataStoreConnected?.Invoke(this, new ConnectionEventArgs(_endpoints));

            // Log that the Redis data store connected successfully.
            _logger.Info(Resource.NewConnectionMadeSuccessfullyMessage);

            return true;
        }

        /// <summary>
        /// Shares the same multiplexer as the data store Connect, so whichever runs first creates
        /// the connection and the second one reuses it.
        /// </summary>
        bool IPublishSubscribeConnector.Connect()
        {
            // Check to see if we need to create the connection multiplexer. (Idempotency Check).
            if (!CreateConnectionMultiplexerIfNeeded())
            {
                return false;
            }

            // Store the Subscriber service in the field.
            Subscriber = _connection.GetSubscriber();

            // Dispatch the event so that listeners can take action on the new connection.
            _publishSubscribeConnected?.Invoke(this, new ConnectionEventArgs(_endpoints));

            // Log that the Publish/Subscribe connected successfully.
            _logger.Info(Resource.PublishSubscribingConnectedSuccessfully);

            return true;
        }

        public event EventHandler<ConnectionEventArgs> PublishSubscribeServiceConnected
        {
            add
            {
                // Same compare-exchange subscription loop as the data store events.
                EventHandler<ConnectionEventArgs> handler,
                    temp = _publishSubscribeConnected;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Combine(handler, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeConnected, newHandler, handler);
                } while (temp != handler);
            }
            remove
            {
                EventHandler<ConnectionEventArgs> handler,
                    temp = _publishSubscribeConnected;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Remove(handler, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeConnected, newHandler, handler);
                } while (temp != handler);
            }
        }

        public event EventHandler<ConnectionEventArgs> PublishSubscribeServiceDisconnecting
        {
            add
            {
                // Same compare-exchange subscription loop as the other events.
                EventHandler<ConnectionEventArgs> handler,
                    temp = _publishSubscribeDisconnecting;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Combine(handler, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeDisconnecting, newHandler, handler);
                } while (temp != handler);
            }
            remove
            {
                EventHandler<ConnectionEventArgs> handler,
                    temp = _publishSubscribeDisconnecting;
                do
                {
                    handler = temp;
                    EventHandler<ConnectionEventArgs> newHandler =
                        (EventHandler<ConnectionEventArgs>)Delegate.Remove(handler, value);
                    temp = System.Threading.Interlocked.CompareExchange(ref _publishSubscribeDisconnecting, newHandler, handler);
                } while (temp != handler);
            }
        }

        private bool CreateConnectionMultiplexerIfNeeded()
        {
            // Check to see if a connection already exists.
            if (_connection != null && _connection.IsConnected)
            {
                // The connection already exists and should still be valid.
                return true;
            }

            // Create the connection object that will connect to Redis.
            var password = _configuration.GetDatabasePassword();
            var useSsl = _configuration.DatabaseUseSsl;

            // Determine the IP address of the host.
            IPAddress address;
            if (string.IsNullOrEmpty(_configuration.DatabaseAddress))
            {
                address = IPAddress.Loopback;
            }
            else if (!IPAddress.TryParse(_configuration.DatabaseAddress, out address))
            {
                var addresses = Dns.GetHostAddresses(_configuration.DatabaseAddress);
                if (addresses.Length == 0)
                {
                    address = IPAddress.Loopback;
                }
                else
                {
                    address = addresses[0];
                }
            }

            // Builds a single endpoint from the resolved address and the configured port.
            _endpoints = new IConnectorEndpoint[]
            {
                new RedisConnectorEndPoint(address, _configuration.DatabasePort)
            };

            if (_endpoints.Length == 0)
            {
                _logger.Error(Resource.AtLeastOneEndpointRequired);
                return false;
            }

            var options = new ConfigurationOptions()
            {
                Ssl = useSsl,
                Password = password,
                SslHost = string.IsNullOrEmpty(_configuration.DatabaseAddress) ? null : _configuration.DatabaseAddress,
            };

            foreach (var endpoint in _endpoints)
            {
                // UseIp decides whether the option gets the endpoint's Ip or its Host.
                if (endpoint.UseIp)
                {
                    options.EndPoints.Add(endpoint.Ip, endpoint.Port);
                }
                else
                {
                    options.EndPoints.Add(endpoint.Host, endpoint.Port);
                }
            }

            // Connect is synchronous; with the library's default options it throws when no server
            // can be reached, and that exception propagates out of both Connect methods.
            _connection = ConnectionMultiplexer.Connect(options);

            // Configure the connection.
            _connection.ConnectionFailed += this.Connection_ConnectionFailed;
            // Handlers are attached only after the connect returns, so notifications raised during
            // the first connect are not passed on.
            _connection.ConnectionRestored += this.Connection_ConnectionRestored;
            _connection.ErrorMessage += this.Server_ServerErrorMessageReceived;
            _connection.InternalError += this.Server_ErrorReceived;

            return true;
        }
        #region Idisposable

        /// <summary>
        /// Disposes the database cache.
        /// </summary>
        /// <param name="disposing">If true, the database cache is being disposed from calling code; otherwise, if false, the database cache is being disposed from the GC.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if the database cache has already been disposed.
            if (!this._isDisposed)
            {
                // Managed cleanup happens only when called from Dispose(); the flag is still set
                // otherwise.
                if (disposing)
                {
                    // Close the connection in which to publish/subscribe and set/get.
                    Close();
                    // Handlers are detached before disposal so this object is no longer referenced
                    // by the multiplexer's events.
                    if (_connection != null)
                    {
                        // Clean up the set of handlers.
                        _connection.ConnectionFailed -= this.Connection_ConnectionFailed;
                        _connection.ConnectionRestored -= this.Connection_ConnectionRestored;
                        _connection.ErrorMessage -= this.Server_ServerErrorMessageReceived;
                        _connection.InternalError -= this.Server_ErrorReceived;

                        _connection.Dispose();
                    }
                }

                // Marked disposed even when no connection was ever created.
                this._isDisposed = true;
            }
        }

        /// <summary>
        /// Releases managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose resources.
            this.Dispose(true);
        }
        #endregion
    }
}
