/*
 * Coordinates the database, render engine, key-value store and publish-subscribe connections for a
 * distributed lighting setup. Database status events drive the connections: Running connects the
 * key-value store and publish-subscribe, and Stopped closes both. A data-store connect
 * resynchronizes every cached engine configuration, and a disconnect first saves the key-value
 * store. Live render engines get one configuration per engine id, built on first sight and cached,
 * and error resets are broadcast on publish-subscribe channels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace SympholightCore
{
    public class DistributedLightingSystem : IDistributedLightingSystem, IDisposable
    {
        /// <summary>
        /// The global reset is published with an empty payload, while the per-instance reset
        /// carries the engine id as text.
        /// </summary>
        private const string ErrorStateResetChannelGlobal = "log:reset_g.";
        private const string ErrorStateResetChannelInstance = "log:reset_i:";

        private readonly IPublishSubscribe _publishSubscribe;
        private readonly IDatabaseManagement _databaseManagement;
        private readonly IRenderEngineManagement _renderEngineManagement;
        private readonly IDataStoreConnector _dataStoreConnector;
        private readonly IPublishSubscribeConnector _pubSubConnector;
        private readonly IEngineConfigurationBuilder _configBuilder;
        private readonly IKeyValueStoreAccessor<string> _keyValueStoreAccessor;
        private readonly ILog _logger;
        /// <summary>
        /// Filled only by AddLiveRenderEngine; each entry is resynchronized whenever the data store
        /// connects.
        /// </summary>
        private readonly Dictionary<IEngineInstanceId, IEngineConfiguration> _engineConfigurations = new Dictionary<IEngineInstanceId, IEngineConfiguration>();
        /// <summary>
        /// Lets Dispose run its cleanup once even if called repeatedly.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Each argument is required and throws ArgumentNullException when null; the event
        /// subscriptions made here are removed again by Dispose(true).
        /// </summary>
        public DistributedLightingSystem(IRepositoryContainer repositoryContainer,
                                         IDatabaseManagement databaseManagement,
                                         IRenderEngineManagement renderEngineManagement,
                                         IDataStoreConnector dataStoreConnector,
                                         IPublishSubscribeConnector pubSubConnector,
                                         IEngineConfigurationBuilder configBuilder,
                                         IKeyValueStoreAccessor<string> keyValueStoreAccessor,
                                         IPublishSubscribe publishSubscribe,
                                         ILog logger)
        {
            if (repositoryContainer == null)
            {
                throw new ArgumentNullException("repositoryContainer");
            }

            if (databaseManagement == null)
            {
                throw new ArgumentNullException("databaseManagement");
            }

            if (renderEngineManagement == null)
            {
                throw new ArgumentNullException("renderEngineManagement");
            }

            if (dataStoreConnector == null)
            {
                throw new ArgumentNullException("dataStoreConnector");
            }

            if (pubSubConnector == null)
            {
                throw new ArgumentNullException("pubSubConnector");
            }

            if (configBuilder == null)
            {
                throw new ArgumentNullException("configBuilder");
            }

            if (keyValueStoreAccessor == null)
            {
                throw new ArgumentNullException("keyValueStoreAccessor");
            }

            if (publishSubscribe == null)
            {
                throw new ArgumentNullException("publishSubscribe");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            _databaseManagement = databaseManagement;
            _renderEngineManagement = renderEngineManagement;
            _dataStoreConnector = dataStoreConnector;
            _pubSubConnector = pubSubConnector;
            _configBuilder = configBuilder;
            _keyValueStoreAccessor = keyValueStoreAccessor;
            _publishSubscribe = publishSubscribe;
            _logger = logger;

            _databaseManagement.ServiceStatusChanged += OnDatabaseServiceStatusChanged;
            _dataStoreConnector.DataStoreConnected += OnDataStoreConnected;
            _dataStoreConnector.DataStoreDisconnecting += OnDataStoreDisconnecting;
            _pubSubConnector.PublishSubscribeServiceConnected += OnPublishSubscribeServiceConnected;
            _pubSubConnector.PublishSubscribeServiceDisconnecting += OnPublishSubscribeServiceDisconnecting;

            EngineInstances = new List<IEngineInstanceId>();
        }

        private static void OnPublishSubscribeServiceDisconnecting(object sender, ConnectionEventArgs e)
        {
        }

        private static void OnPublishSubscribeServiceConnected(object sender, ConnectionEventArgs e)
        {
        }

        /// <summary>
        /// Saves the key-value store while the connection is still open, before the data store goes
        /// away.
        /// </summary>
        private void OnDataStoreDisconnecting(object sender, ConnectionEventArgs e)
        {
            _keyValueStoreAccessor.Save();
        }

        /// <summary>
        /// Configurations built before the store was connected are brought up to date here, since
        /// each one was synchronized once at creation.
        /// </summary>
        private void OnDataStoreConnected(object sender, ConnectionEventArgs e)
        {
            foreach (var entry in _engineConfigurations.Values)
            {
                entry.Synchronize();
            }
        }

        /// <summary>
        /// StartPending and StopPending do nothing, so connections change only on the settled
        /// Running and Stopped states.
        /// </summary>
        private void OnDatabaseServiceStatusChanged(object sender, ValueEventArgs<ServiceStatus> e)
        {
            switch (e.Value)
            {
                case ServiceStatus.NotInstalled:
                    _logger.Fatal("Database service not installed.");
                    break;
                case ServiceStatus.StartPending:
                    break;
                case ServiceStatus.Running:
                    {
                        _logger.Info("Database service started.");

                        // A failed key-value store connection is only logged as fatal; the
                        // publish-subscribe connection is still attempted.
                        if (_dataStoreConnector.Connect())
                        {
                            _logger.Info("Connection to Key-Value-Store established.");
                        }
                        else
                        {
                            _logger.Fatal("Connection to Key-Value-Store could not be established.");
                        }

                        if (_pubSubConnector.Connect())
                        {
                            _logger.Info("Connection to Publish-Subscribe established.");
                        }
                        else
                        {
                            _logger.Fatal("Connection to Publish-Subscribe could not be established.");
                        }

                        break;
                    }

                case ServiceStatus.StopPending:
                    break;
                case ServiceStatus.Stopped:
                    // Both connections are closed once the database has stopped, with the data
                    // store closed before publish-subscribe.
                    _dataStoreConnector.Close();
                    _pubSubConnector.Close();

                    _logger.Info("Connection to Publish-Subscribe closed.");
                    _logger.Info("Connection to  Key-Value-Store closed.");
                    break;
                default:
                    // Any status outside the listed values throws instead of being ignored.
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Returns the management layer's result directly; connections are opened later by the
        /// status handler when the database reports Running, not here.
        /// </summary>
        public bool StartDatabase()
        {
            return _databaseManagement.StartDatabase();
        }

        public bool StopDatabase()
        {
            return _databaseManagement.StopDatabase();
        }

        public bool StartRenderEngine()
        {
            return _renderEngineManagement.StartRenderEngine();
        }

        public bool StopRenderEngine()
        {
            return _renderEngineManagement.StopRenderEngine();
        }

        /// <summary>
        /// Publishes to the global reset channel, so every listener receives it regardless of
        /// instance.
        /// </summary>
        public void ResetErrorState()
        {
            _publishSubscribe.Publish(ErrorStateResetChannelGlobal, string.Empty);
        }

        /// <summary>
        /// Targets one engine by publishing its id string on the instance reset channel.
        /// </summary>
        public void ResetErrorState(IEngineInstanceId engineInstanceId)
        {
            _publishSubscribe.Publish(ErrorStateResetChannelInstance, engineInstanceId.ToString());
        }

        /// <summary>
        /// Returns null for an id that has not gone through AddLiveRenderEngine.
        /// </summary>
        public IEngineConfiguration GetEngineConfiguration(IEngineInstanceId engineInstanceId)
        {
            IEngineConfiguration engineConfiguration;

            return _engineConfigurations.TryGetValue(engineInstanceId, out engineConfiguration) ? engineConfiguration : null;
        }

        /// <summary>
        /// The getter exposes the list itself, so callers can modify it; AddLiveRenderEngine
        /// appends ids but never removes them.
        /// </summary>
        public IList<IEngineInstanceId> EngineInstances { get; }

        /// <summary>
        /// On the first call for an id, the id is recorded, a configuration is built and cached,
        /// and then it is synchronized. A second call with the same id skips building and only
        /// resynchronizes the cached configuration.
        /// </summary>
        public void AddLiveRenderEngine(ILiveEngineENetInterface liveRenderEngine)
        {
            IEngineConfiguration engineConfiguration;

            if (!_engineConfigurations.TryGetValue(liveRenderEngine.EngineId, out engineConfiguration))
            {
                // The list is public and can already hold the id, so it is checked before adding
                // to avoid a duplicate.
                if (!EngineInstances.Contains(liveRenderEngine.EngineId))
                {
                    EngineInstances.Add(liveRenderEngine.EngineId);
                }

                engineConfiguration = _configBuilder.BuildConfiguration(liveRenderEngine.EngineId);
                _engineConfigurations.Add(liveRenderEngine.EngineId, engineConfiguration);
            }

            engineConfiguration.Synchronize();
        }

        public void RemoveLiveRenderEngine(ILiveEngineENetInterface liveRenderEngine)
        {
        }

        /// <summary>
        /// With disposing false the event handlers stay attached, but the flag is still set, so a
        /// later Dispose(true) does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing && _databaseManagement != null)
                {
                    _databaseManagement.ServiceStatusChanged -= OnDatabaseServiceStatusChanged;
                    _dataStoreConnector.DataStoreConnected -= OnDataStoreConnected;
                    _dataStoreConnector.DataStoreDisconnecting -= OnDataStoreDisconnecting;
                    _pubSubConnector.PublishSubscribeServiceConnected -= OnPublishSubscribeServiceConnected;
                    _pubSubConnector.PublishSubscribeServiceDisconnecting -= OnPublishSubscribeServiceDisconnecting;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
