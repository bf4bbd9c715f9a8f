using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.DistributedData.Properties;

namespace Torverex.DistributedData
{
    /// <summary>
    /// The pool of all distributed repositories of one instance. Subclasses decide where changes go: to a hub, to connected clients, or straight back
    /// to the local repositories. Each repository registers itself here when it is constructed.
    /// </summary>
    public abstract class InstanceRepositoryPool : IDisposable
    {
        #region Private class UnknownRepository
        /// <summary>
        /// Holds the objects of a repository that another instance publishes but that no local class provides.
        /// </summary>
        private sealed class UnknownRepository : DistributedRepository<DistributedObject>
        {
            public UnknownRepository(InstanceRepositoryPool instanceRepositoryPool, string name, int version)
                : base(instanceRepositoryPool, name, null, false, version)
            {
            }

            protected override DistributedObject Construct(string type, string identifier) => new DistributedObject(this, type, identifier);
        }
        #endregion

        #region Fields
        private readonly object _syncRoot = new object();
        private readonly Dictionary<string, DistributedRepository> _repositories = new Dictionary<string, DistributedRepository>();
        private readonly Dictionary<(Guid, string), DataHubClientOnlineInfo> _knownClients = new Dictionary<(Guid, string), DataHubClientOnlineInfo>();
        private readonly Dictionary<(Guid, string), IReadOnlyDictionary<string, string>> _clientConfigurations = new Dictionary<(Guid, string), IReadOnlyDictionary<string, string>>();
        private readonly DistributedLoggingInformation _loggingInformation = new DistributedLoggingInformation();
        private readonly Action<RemoteLogMessage> _issueLocalLogMessage;
        private bool _isDisposed;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new pool.
        /// </summary>
        /// <param name="instanceId">The identifier of this instance</param>
        /// <param name="instanceType">The type of this instance</param>
        protected InstanceRepositoryPool(Guid instanceId, string instanceType)
        {
            InstanceId = instanceId;
            InstanceType = instanceType;

            // log messages of the distributed logger are issued through the latest pool
            _issueLocalLogMessage = message => PublishLogMessage(InstanceId, InstanceType, message.LogLevel, message.Timestamp, message.CategoryName, message.ThreadInfo, message.Message);
            IssueLocalLogMessage = _issueLocalLogMessage;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when an instance announces that it is online.
        /// </summary>
        public event EventHandler<DataHubClientOnlineEventArgs> ClientOnlineInformationReceived;

        /// <summary>
        /// Raised when a log message of any instance is received.
        /// </summary>
        public event EventHandler<RemoteLogMessage> RemoteLogMessageReceived;

        /// <summary>
        /// Raised when a message arrives on one of the subscribed MQTT topics.
        /// </summary>
        public event EventHandler<NetFramework.MqttMessageReceivedEventArgs> MqttMessageReceived;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the handler that the distributed logger hands its messages to, or null while no pool exists.
        /// </summary>
        public static Action<RemoteLogMessage> IssueLocalLogMessage { get; private set; }

        /// <summary>
        /// Gets the identifier of this instance.
        /// </summary>
        public Guid InstanceId { get; }

        /// <summary>
        /// Gets the type of this instance.
        /// </summary>
        public string InstanceType { get; }

        /// <summary>
        /// Gets or sets whether the pool exchanges data with other instances.
        /// </summary>
        public abstract bool IsEnabled { get; set; }

        /// <summary>
        /// Gets whether the pool is connected to its backend.
        /// </summary>
        public abstract bool IsConnected { get; }

        /// <summary>
        /// Gets whether the pool has received the full state of its backend.
        /// </summary>
        public abstract bool IsSynchronized { get; }

        /// <summary>
        /// Gets the name of the backend (for example the hub address).
        /// </summary>
        public abstract string BackendName { get; }

        /// <summary>
        /// Gets a snapshot of the registered repositories by name.
        /// </summary>
        public IReadOnlyDictionary<string, DistributedRepository> Repositories
        {
            get
            {
                lock (_syncRoot)
                {
                    return new Dictionary<string, DistributedRepository>(_repositories);
                }
            }
        }

        /// <summary>
        /// Gets a snapshot of the registered repositories by name.
        /// </summary>
        protected IReadOnlyDictionary<string, DistributedRepository> RegisteredRepositories => Repositories;

        /// <summary>
        /// Gets the log messages received from all instances and their statistics.
        /// </summary>
        public IDistributedLoggingInformationProvider LoggingInformationProvider => _loggingInformation;
        #endregion

        #region Repository management
        /// <summary>
        /// Gets the first registered repository of the given type.
        /// </summary>
        /// <typeparam name="TRepository">The type of the repository</typeparam>
        /// <param name="name">The name the repository must have, or null for any</param>
        /// <returns>The repository or null when none is registered</returns>
        public TRepository GetRepository<TRepository>(string name = null) where TRepository : DistributedRepository
        {
            lock (_syncRoot)
            {
                foreach (var repository in _repositories.Values)
                {
                    if (repository is TRepository typedRepository && (name == null || repository.Name == name))
                    {
                        return typedRepository;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the repository of the given name. A repository that no local class provides is created to hold the objects of the other instances.
        /// </summary>
        /// <param name="name">The name of the repository</param>
        /// <param name="version">The version of the repository</param>
        /// <returns>The repository</returns>
        public DistributedRepository GetRepository(string name, int version)
        {
            lock (_syncRoot)
            {
                if (_repositories.TryGetValue(name, out var repository))
                {
                    return repository;
                }
            }

            // registers itself in the constructor
            return new UnknownRepository(this, name, version);
        }

        internal void RegisterRepository(DistributedRepository distributedRepository)
        {
            lock (_syncRoot)
            {
                _repositories[distributedRepository.Name] = distributedRepository;
            }

            if (!(distributedRepository is UnknownRepository))
            {
                PublishRequestSynchronizeRepository(distributedRepository);
            }
        }
        #endregion

        #region Instance management
        /// <summary>
        /// Gets the instances that announced themselves online.
        /// </summary>
        public IEnumerable<DataHubClientOnlineInfo> GetKnownClients()
        {
            lock (_syncRoot)
            {
                return new List<DataHubClientOnlineInfo>(_knownClients.Values);
            }
        }

        /// <summary>
        /// Gets the configuration that an instance reported last.
        /// </summary>
        /// <param name="instanceId">The identifier of the instance</param>
        /// <param name="instanceType">The type of the instance</param>
        /// <returns>The configuration as key/value pairs, or null if the instance reported none</returns>
        public IReadOnlyDictionary<string, string> GetCurrentClientConfiguration(Guid instanceId, string instanceType)
        {
            lock (_syncRoot)
            {
                return _clientConfigurations.TryGetValue((instanceId, instanceType), out var configuration) ? configuration : null;
            }
        }

        /// <summary>
        /// Stores and announces the online information of an instance.
        /// </summary>
        protected internal void OnClientOnlineInformationReceived(DataHubClientOnlineEventArgs e)
        {
            lock (_syncRoot)
            {
                _knownClients[(e.InstanceId, e.InstanceType)] = new DataHubClientOnlineInfo(e, DateTime.UtcNow);
            }
            ClientOnlineInformationReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Stores a received log message and announces it.
        /// </summary>
        protected void OnRemoteLogMessageReceived(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, string categoryName, string threadInfo, string message)
        {
            var logMessage = new RemoteLogMessage(instanceId, instanceType, logLevel, DateTime.UtcNow, categoryName, threadInfo, message);
            _loggingInformation.AddLogMessage(logMessage);
            RemoteLogMessageReceived?.Invoke(this, logMessage);
        }

        /// <summary>
        /// Stores the configuration that an instance reported.
        /// </summary>
        protected internal virtual void ReportCurrentConfiguration(Guid sourceInstance, string instanceType, Dictionary<string, string> configuration)
        {
            lock (_syncRoot)
            {
                _clientConfigurations[(sourceInstance, instanceType)] = configuration != null ? new Dictionary<string, string>(configuration) : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Sets a configuration option at one instance (or all with <see cref="Guid.Empty"/>).
        /// </summary>
        public abstract void PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string[] values);

        /// <summary>
        /// Resets the remote configuration of one instance (or all with <see cref="Guid.Empty"/>).
        /// </summary>
        public abstract void PublishResetInstanceConfiguration(Guid targetInstance, string instanceType);

        /// <summary>
        /// Sets additional information announced with the online notification of this instance.
        /// </summary>
        public abstract void SetAdditionalInformation(string key, string value);
        #endregion

        #region MQTT
        /// <summary>
        /// Replaces the MQTT topics this instance is subscribed to. A pool that reaches no broker
        /// does nothing.
        /// </summary>
        public virtual void PublishUpdateMqttSubscription(IEnumerable<string> topics)
        {
        }

        /// <summary>
        /// Publishes a payload to an MQTT topic, retained at the broker when <paramref name="retain"/>
        /// is set (an empty retained payload clears the retained message). A pool that reaches no
        /// broker does nothing.
        /// </summary>
        public virtual void PublishToMqttRetain(string topic, byte[] payload, bool retain)
        {
        }

        /// <summary>
        /// Hands a message that arrived on a subscribed topic to the <see cref="MqttMessageReceived"/> subscribers.
        /// </summary>
        public virtual System.Threading.Tasks.Task NotifyMqttMessageReceived(string topic, byte[] payload, string senderId)
        {
            MqttMessageReceived?.Invoke(this, new NetFramework.MqttMessageReceivedEventArgs(topic, payload, senderId));
            return System.Threading.Tasks.Task.CompletedTask;
        }
        #endregion

        #region Synchronization handling
        protected internal abstract void PublishRequestSynchronizeRepository(DistributedRepository distributedRepository);

        protected internal abstract void PublishStartBulkUpdate(DistributedRepository distributedRepository);

        protected internal abstract void PublishRepositoryUpdated(DistributedRepository distributedRepository, int oldVersion, int newVersion);

        protected internal abstract void PublishCreateObject(DistributedRepository distributedRepository, string objectType, string objectIdentifier);

        protected internal abstract void PublishChangeObjectProperty(DistributedRepository distributedRepository, string objectIdentifier, string changedProperty, byte[] newValue);

        protected internal abstract void PublishChangeObjectProperties(DistributedRepository distributedRepository, string objectIdentifier, byte[] changedProperties);

        protected internal abstract void PublishInvokeObjectMethod(Guid targetInstance, DistributedRepository distributedRepository, string objectIdentifier, string methodName, byte[] parameters);

        protected internal abstract void PublishInvokeRepositoryMethod(Guid targetInstance, DistributedRepository distributedRepository, string methodName, byte[] parameters);

        protected internal abstract void PublishDeleteObject(DistributedRepository distributedRepository, string objectIdentifier);

        protected internal abstract void PublishClearRepository(DistributedRepository distributedRepository);

        protected internal abstract void PublishEndBulkUpdate(DistributedRepository distributedRepository);

        protected internal abstract void PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message);

        /// <summary>
        /// Reports that a repository received data it cannot apply.
        /// </summary>
        protected internal abstract void NotifyRepositoryInconsistency(string details);
        #endregion

        #region IDisposable
        /// <summary>
        /// Releases the pool.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the pool; subclasses release their connections.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            if (IssueLocalLogMessage == _issueLocalLogMessage)
            {
                IssueLocalLogMessage = null;
            }
        }
        #endregion
    }
}
