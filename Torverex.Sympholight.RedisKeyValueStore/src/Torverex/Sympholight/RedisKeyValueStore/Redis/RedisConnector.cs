using System;
using System.Net.Sockets;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using log4net;
using StackExchange.Redis;
using Torverex.Sympholight.RedisKeyValueStore.Properties;
using System.Net;
using Torverex.Contracts.Internal.PublishSubscribe;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
	/// <summary>
	/// A class that can create the infrastructure necessary for using Redis in the proper manner, producing database and
	/// subscriber instances as required.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Implements the PIMPL idiom, as this provider exposes the Redis .NET client.
	/// </para>
	/// <para>
	/// It is highly recommended you use Redis only through this type: the accessors for the database and subscriber are
	/// internal and are thus intended to be used only by the libraries within this solution.
	/// </para>
	/// </remarks>
	internal class RedisConnector : IDataStoreConnector, IDisposable, IPublishSubscribeConnector
	{
		private readonly ISympholightConfigurationInternal _configuration;

		/// <summary>
		/// This stays null until the first successful Connect. Close and both IsConnected
		/// properties treat null as not connected.
		/// </summary>
		private ConnectionMultiplexer _connectionMultiplexer;

		/// <summary>
		/// Gets the central Redis database instance.
		/// </summary>
		internal IDatabase Database { get; private set; }

		/// <summary>
		/// Gets the Redis subscriber instance.
		/// </summary>
		internal ISubscriber Subscriber { get; private set; }

		private readonly ILog _logger;

		private IConnectorEndpoint[] _endpoints;

		/// <summary>
		/// Initializes a new instance of <see cref="RedisConnector"/>.
		/// </summary>
		/// <param name="configuration">Config provider to determine details for how Sympholight is configured.</param>
		/// <param name="logger">Logger instance.</param>
		public RedisConnector( ISympholightConfigurationInternal configuration, ILog logger )
		{
			if ( null == configuration )
			{
				throw new ArgumentNullException( "configuration" );
			}

			if ( null == logger )
			{
				throw new ArgumentNullException( "logger" );
			}

			_configuration = configuration;

			_logger = logger;
		}

		private void OnInternalError( object sender, InternalErrorEventArgs e )
		{
			_logger.Error(
				string.Format( "Redis reported internal error for connection of type {0}. Suspect: {1} ({2}).",
					e.ConnectionType, e.EndPoint, e.Origin ), e.Exception );
		}

		private void OnErrorMessage( object sender, RedisErrorEventArgs e )
		{
			_logger.Error( string.Format( "Redis reported error message: \"{0}\". Suspect: {1}.", e.Message, e.EndPoint ) );
		}

		private void OnConnectionRestored( object sender, ConnectionFailedEventArgs e )
		{
			// A restored connection raises both "connected" events with an empty endpoint array
			// rather than the configured endpoints.
			DataStoreConnected?.Invoke( this, new ConnectionEventArgs( new IConnectorEndpoint[0] ) );
			PublishSubscribeServiceConnected?.Invoke( this, new ConnectionEventArgs( new IConnectorEndpoint[0] ) );
		}

		private void OnConnectionFailed( object sender, ConnectionFailedEventArgs e )
		{
			// Any connection failure raises both "disconnecting" events, even if only one of the
			// two roles had been connected.
			DataStoreDisconnecting?.Invoke( this, new ConnectionEventArgs( new IConnectorEndpoint[0] ) );
			PublishSubscribeServiceDisconnecting?.Invoke( this, new ConnectionEventArgs( new IConnectorEndpoint[0] ) );
		}

		/// <summary>
		/// Closes the connection to the Redis, the Publish-and-Subscribe service, and removes all associated
		/// subscriptions.
		/// </summary>
		public void Close()
		{
			// Close does nothing when the connection was never made or has already dropped, so the
			// disconnecting events are not raised twice.
			if ( null == _connectionMultiplexer || !_connectionMultiplexer.IsConnected )
			{
				return;
			}

			DataStoreDisconnecting?.Invoke( this, new ConnectionEventArgs( new IConnectorEndpoint[0] ) );
			PublishSubscribeServiceDisconnecting?.Invoke( this, new ConnectionEventArgs( new IConnectorEndpoint[0] ) );

			_connectionMultiplexer.Close();

			_logger.Info( "Connection to database closed as requested." );

			_logger.Info( "Removed all subscriptions as requested." );
		}

		/// <inheritdoc />
		public bool IsPublishSubscribeServiceConnected =>
			null != _connectionMultiplexer && _connectionMultiplexer.IsConnected && null != Subscriber &&
			Subscriber.IsConnected();

		/// <inheritdoc />
		public bool IsDataStoreClientConnected =>
			null != _connectionMultiplexer && _connectionMultiplexer.IsConnected;

		#region Disposing
		private bool _disposedValue;

		/// <summary>
		/// Disposes of this object by closing the connection, and performing appropriate tidying up.
		/// </summary>
		/// <param name="disposing">True if explicitly disposing, false if automatically.</param>
		protected virtual void Dispose( bool disposing )
		{
			if ( !_disposedValue )
			{
				if ( disposing )
				{
					// Close runs before the handlers are detached, so listeners still receive the
					// disconnecting events during disposal.
					Close();

					if ( _connectionMultiplexer != null )
					{
						_connectionMultiplexer.ConnectionFailed -= OnConnectionFailed;

						_connectionMultiplexer.ConnectionRestored -= OnConnectionRestored;

						_connectionMultiplexer.ErrorMessage -= OnErrorMessage;

						_connectionMultiplexer.InternalError -= OnInternalError;

						// The multiplexer is disposed but the field is not cleared, so the
						// IsConnected checks still read it afterwards.
						_connectionMultiplexer.Dispose();
					}
				}

				_disposedValue = true;
			}
		}

		/// <summary>
		/// Performs a full <see cref="Dispose()">disposal</see>.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
		}
		#endregion

		/// <inheritdoc />
		public event EventHandler<ConnectionEventArgs> DataStoreConnected;

		/// <inheritdoc />
		public event EventHandler<ConnectionEventArgs> DataStoreDisconnecting;

		/// <summary>
		/// Both interfaces share one multiplexer. Whichever Connect runs first opens it, and the
		/// other reuses it.
		/// </summary>
		bool IDataStoreConnector.Connect()
		{
			if ( !Connect() )
			{
				return false;
			}

			// Database is assigned before DataStoreConnected is raised, so handlers such as
			// RedisDataStore's can read it.
			Database = _connectionMultiplexer.GetDatabase();

			DataStoreConnected?.Invoke( this, new ConnectionEventArgs( _endpoints ) );

			_logger.Info( "Connection to database established." );

			return true;
		}

		bool IPublishSubscribeConnector.Connect()
		{
			if ( !Connect() )
			{
				return false;
			}

			Subscriber = _connectionMultiplexer.GetSubscriber();

			PublishSubscribeServiceConnected?.Invoke( this, new ConnectionEventArgs( _endpoints ) );

			_logger.Info( "Subscriber-Connection established." );

			return true;
		}

		/// <inheritdoc />
		public event EventHandler<ConnectionEventArgs> PublishSubscribeServiceConnected;

		/// <inheritdoc />
		public event EventHandler<ConnectionEventArgs> PublishSubscribeServiceDisconnecting;

		private bool Connect()
		{
			// When the connection is already open, this returns before the endpoints are rebuilt,
			// so _endpoints keeps its earlier value.
			if ( null != _connectionMultiplexer && _connectionMultiplexer.IsConnected )
			{
				return true;
			}

			string password = _configuration.GetDatabasePassword();

			bool useSsl = _configuration.DatabaseUseSsl;

			IPAddress address;

			bool isHostName = false;

			// An empty or missing address falls back to the loopback address.
			if ( string.IsNullOrEmpty( _configuration.DatabaseAddress ) )
			{
				address = IPAddress.Loopback;
			}
			else
			{
				if ( !IPAddress.TryParse( _configuration.DatabaseAddress, out address ) )
				{
					isHostName = true;

					// A host name is resolved to the first address DNS returns. A name that
					// resolves to nothing falls back to loopback, and a lookup failure throws from
					// here.
					IPAddress[] hostAddresses = System.Net.Dns.GetHostAddresses( _configuration.DatabaseAddress );

					if ( hostAddresses.Length == 0 )
					{
						address = IPAddress.Loopback;
					}
					else
					{
						address = hostAddresses[0];
					}
				}
			}

			_endpoints = new IConnectorEndpoint[]
			{
				new ConnectorEndpoint( address, _configuration.DatabasePort )
			};

			// This check can never succeed, because the array was just built with one element.
			if ( _endpoints.Length == 0 )
			{
				_logger.Error( Resources.AtLeastOneEndpointRequired );

				return false;
			}

			ConfigurationOptions configurationOptions = new ConfigurationOptions()
			{
				Ssl = useSsl,
				SslHost = isHostName ? _configuration.DatabaseAddress : null,
				Password = password
			};

			foreach ( IConnectorEndpoint endpoint in _endpoints )
			{
				if ( endpoint.UseIp )
				{
					configurationOptions.EndPoints.Add( endpoint.Ip, endpoint.Port );
				}
				else
				{
					configurationOptions.EndPoints.Add( endpoint.Host, endpoint.Port );
				}
			}

			// A server that cannot be reached is reported to the caller as a failed connect, and
			// the handlers below are attached only after a successful connection.
			try
			{
				_connectionMultiplexer = ConnectionMultiplexer.Connect( configurationOptions );
			}
			catch ( RedisConnectionException exception )
			{
				_logger.Error( string.Format( Resources.InvalidOperationExceptionRedisConnectionFailed, exception.FailureType ), exception );

				return false;
			}

			_connectionMultiplexer.ConnectionFailed += OnConnectionFailed;

			_connectionMultiplexer.ConnectionRestored += OnConnectionRestored;

			_connectionMultiplexer.ErrorMessage += OnErrorMessage;

			_connectionMultiplexer.InternalError += OnInternalError;

			return true;
		}
	}
}
