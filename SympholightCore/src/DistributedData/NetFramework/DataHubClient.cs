using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Scripting.Compatibility;

namespace Torverex.DistributedData.NetFramework
{
    /// <summary>
    /// The core's pool of distributed repositories. Every change is applied to the local
    /// repositories and, while a remote DataHub is connected (configuration value DataHubServer,
    /// e.g. "http://127.0.0.1:5080/datahub", with DataHubUsername/DataHubPassword for its
    /// /api/auth/login), handed on to the hub, which sends the changes of the other instances
    /// back. A local change is applied at once, since the core's callers use the object that
    /// CreateObject returns; the hub's echo of it finds it in place. Method invocations go through
    /// the hub while it is connected, so they run once. It is also the editable model of the
    /// repositories that are saved with the show (PersistentDistributedDataWriter/Reader), so a
    /// local change of one of them marks it dirty.
    /// </summary>
    public sealed class DataHubClient : InstanceRepositoryPool, IEditableModel
    {
        public const string SympholightInstanceType = "Sympholight";

        /// <summary>
        /// Delay before a lost or failed connection is tried again.
        /// </summary>
        private const int ReconnectDelay = 5000;

        private readonly ISympholightConfigurationInternal _configuration;
        private readonly Dictionary<string, string> _additionalInformation = new Dictionary<string, string>();
        private readonly ILog _log = LogManager.GetLogger("Log", "DataHub");
        private HubConnection _connection;
        private volatile bool _isSynchronized;
        private bool _isEnabled;
        private bool _isDirty;
        private int _loadDepth;

        /// <summary>
        /// The repositories saved with the show (PersistentDistributedDataWriter writes these); only
        /// their changes mark the model dirty.
        /// </summary>
        internal static readonly HashSet<string> ShowRepositories = new HashSet<string> { "SchedulerEvents", "AutomationActions", "Locations", "Devices" };

        public DataHubClient(ISympholightConfigurationInternal configuration)
            : base(configuration.InstanceId, SympholightInstanceType)
        {
            _configuration = configuration;
        }

        #region InstanceRepositoryPool
        /// <summary>
        /// Enabled (the core enables it at start), the pool connects to the configured DataHub, if
        /// one is configured; disabled, it closes the connection and works locally only.
        /// </summary>
        public override bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }
                _isEnabled = value;
                UpdateConnection();
            }
        }

        public override bool IsConnected => _connection?.State == HubConnectionState.Connected;

        public override bool IsSynchronized => !IsEnabled || (IsConnected && _isSynchronized);

        public override string BackendName => _configuration.DataHubServer ?? string.Empty;

        public override void PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string[] values)
        {
            Invoke("PublishConfigureInstance", targetInstance, instanceType, optionKey, asList, values);
        }

        public override void PublishResetInstanceConfiguration(Guid targetInstance, string instanceType)
        {
            Invoke("PublishResetInstanceConfiguration", targetInstance, instanceType);
        }

        public override void SetAdditionalInformation(string key, string value)
        {
            lock (_additionalInformation)
            {
                _additionalInformation[key] = value;
            }
        }

        protected internal override void PublishRequestSynchronizeRepository(DistributedRepository distributedRepository)
        {
            Invoke("RequestResynchronizeSingleRepository", distributedRepository.Name, distributedRepository.Version);
        }

        protected internal override void PublishStartBulkUpdate(DistributedRepository distributedRepository)
        {
            distributedRepository.StartBulkUpdateFromPool();
            Invoke("PublishStartBulkUpdate", distributedRepository.Name, distributedRepository.Version);
        }

        protected internal override void PublishRepositoryUpdated(DistributedRepository distributedRepository, int oldVersion, int newVersion)
        {
            Invoke("PublishRepositoryUpdated", distributedRepository.Name, oldVersion, newVersion);
        }

        protected internal override void PublishCreateObject(DistributedRepository distributedRepository, string objectType, string objectIdentifier)
        {
            distributedRepository.CreateObjectFromPool(objectType, objectIdentifier, true);
            MarkDirty(distributedRepository);
            Invoke("PublishCreateObject", distributedRepository.Name, distributedRepository.Version, objectType, objectIdentifier);
        }

        protected internal override void PublishChangeObjectProperty(DistributedRepository distributedRepository, string objectIdentifier, string changedProperty, byte[] newValue)
        {
            distributedRepository.ChangeObjectPropertyFromPool(objectIdentifier, changedProperty, newValue, true);
            MarkDirty(distributedRepository);
            Invoke("PublishChangeObjectProperty", distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperty, newValue);
        }

        protected internal override void PublishChangeObjectProperties(DistributedRepository distributedRepository, string objectIdentifier, byte[] changedProperties)
        {
            distributedRepository.ChangeObjectPropertiesFromPool(objectIdentifier, changedProperties, true);
            MarkDirty(distributedRepository);
            Invoke("PublishChangeObjectProperties", distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperties);
        }

        protected internal override void PublishInvokeObjectMethod(Guid targetInstance, DistributedRepository distributedRepository, string objectIdentifier, string methodName, byte[] parameters)
        {
            if (!IsConnected && (targetInstance == Guid.Empty || targetInstance == InstanceId))
            {
                distributedRepository.InvokeObjectMethodFromPool(objectIdentifier, methodName, parameters);
            }
            else
            {
                Invoke("PublishInvokeObjectMethod", targetInstance, distributedRepository.Name, distributedRepository.Version, objectIdentifier, methodName, parameters);
            }
        }

        protected internal override void PublishInvokeRepositoryMethod(Guid targetInstance, DistributedRepository distributedRepository, string methodName, byte[] parameters)
        {
            if (!IsConnected && (targetInstance == Guid.Empty || targetInstance == InstanceId))
            {
                distributedRepository.InvokeRepositoryMethodFromPool(methodName, parameters);
            }
            else
            {
                Invoke("PublishInvokeRepositoryMethod", targetInstance, distributedRepository.Name, distributedRepository.Version, methodName, parameters);
            }
        }

        protected internal override void PublishDeleteObject(DistributedRepository distributedRepository, string objectIdentifier)
        {
            distributedRepository.DeleteObjectFromPool(objectIdentifier, true);
            MarkDirty(distributedRepository);
            Invoke("PublishDeleteObject", distributedRepository.Name, distributedRepository.Version, objectIdentifier);
        }

        protected internal override void PublishClearRepository(DistributedRepository distributedRepository)
        {
            distributedRepository.ClearRepositoryFromPool(true);
            MarkDirty(distributedRepository);
            Invoke("PublishClearRepository", distributedRepository.Name, distributedRepository.Version);
        }

        protected internal override void PublishEndBulkUpdate(DistributedRepository distributedRepository)
        {
            distributedRepository.EndBulkUpdateFromPool();
            Invoke("PublishEndBulkUpdate", distributedRepository.Name, distributedRepository.Version);
        }

        protected internal override void PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message)
        {
        }

        protected internal override void NotifyRepositoryInconsistency(string details)
        {
            _log.Warn("Distributed data inconsistency: " + details);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isEnabled = false;
                UpdateConnection();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region DataHub connection
        /// <summary>
        /// Hands a change on to the hub while connected; a change made while not connected is
        /// sent with the whole repositories when the connection is (re)established.
        /// </summary>
        private void Invoke(string method, params object[] arguments)
        {
            HubConnection connection = _connection;
            if (connection != null && connection.State == HubConnectionState.Connected)
            {
                connection.InvokeCoreAsync(method, arguments).ContinueWith(
                    task => _log.Debug("DataHub call " + method + " failed: " + task.Exception?.GetBaseException().Message),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        private void UpdateConnection()
        {
            HubConnection connection = _connection;
            if (connection != null)
            {
                _connection = null;
                _isSynchronized = false;
                _log.Info("Closing the connection to the DataHub " + BackendName + ".");
                connection.DisposeAsync().AsTask().Wait(5000);
            }

            string url = _configuration.DataHubServer;
            if (!_isEnabled || string.IsNullOrEmpty(url))
            {
                return;
            }

            connection = new HubConnectionBuilder()
                .WithUrl(url, options =>
                {
                    if (!string.IsNullOrEmpty(_configuration.DataHubUsername) && !string.IsNullOrEmpty(_configuration.DataHubPassword))
                    {
                        var uri = new Uri(url, UriKind.Absolute);
                        string scheme = uri.Scheme.Replace("ws", "http", StringComparison.OrdinalIgnoreCase);
                        options.AccessTokenProvider = () => GetBearerToken(scheme + "://" + uri.Authority + "/api/auth/login");
                    }
                })
                .AddMessagePackProtocol()
                .Build();

            connection.On<string, int>("NotifyStartBulkUpdate", (name, version) => FromHub(name, version, r => { if (!r.EnforceLocalObjectLifetime) r.StartBulkUpdateFromPool(); }));
            connection.On<string, int, int>("NotifyRepositoryUpdated", (name, oldVersion, newVersion) => FromHub(name, oldVersion, r =>
            {
                if (!r.AcceptRepositoryUpdate(oldVersion, newVersion))
                {
                    NotifyRepositoryInconsistency("version mismatch of repository " + name);
                }
            }));
            connection.On<string, int, string, string>("NotifyCreateObject", (name, version, type, id) => FromHub(name, version, r => r.CreateObjectFromPool(type, id, false)));
            connection.On<string, int, bool, string[], string[], byte[][]>("NotifyResynchronizeObjectList", (name, version, removeExcess, types, ids, properties) => FromHub(name, version, r =>
            {
                if (!r.EnforceLocalObjectLifetime)
                {
                    r.SynchronizeObjectListWithPool(removeExcess, types, ids, version, properties);
                }
            }));
            connection.On("NotifyResynchronizeCompleted", () =>
            {
                _isSynchronized = true;
                _log.Info("Distributed data synchronized with the DataHub " + BackendName + ".");
            });
            connection.On<string, int, string, string, byte[]>("NotifyChangeObjectProperty", (name, version, id, property, value) => FromHub(name, version, r => r.ChangeObjectPropertyFromPool(id, property, value, false)));
            connection.On<string, int, string, byte[]>("NotifyChangeObjectProperties", (name, version, id, properties) => FromHub(name, version, r => r.ChangeObjectPropertiesFromPool(id, properties, false)));
            connection.On<Guid, string, int, string, string, byte[]>("NotifyInvokeObjectMethod", (target, name, version, id, method, parameters) =>
            {
                if (target == Guid.Empty || target == InstanceId)
                {
                    Task.Run(() => FromHub(name, version, r => r.InvokeObjectMethodFromPool(id, method, parameters)));
                }
            });
            connection.On<Guid, string, int, string, byte[]>("NotifyInvokeRepositoryMethod", (target, name, version, method, parameters) =>
            {
                if (target == Guid.Empty || target == InstanceId)
                {
                    Task.Run(() => FromHub(name, version, r => r.InvokeRepositoryMethodFromPool(method, parameters)));
                }
            });
            connection.On<string, int, string>("NotifyDeleteObject", (name, version, id) => FromHub(name, version, r => r.DeleteObjectFromPool(id, false)));
            connection.On<string, int>("NotifyClearRepository", (name, version) => FromHub(name, version, r => r.ClearRepositoryFromPool(false)));
            connection.On<string, int>("NotifyEndBulkUpdate", (name, version) => FromHub(name, version, r => { if (!r.EnforceLocalObjectLifetime) r.EndBulkUpdateFromPool(); }));
            connection.On<string, int>("RequestEnumerateObjectList", (name, version) => FromHub(name, version, r =>
            {
                if (r.EnforceLocalObjectLifetime)
                {
                    r.EnumerateObjects(out string[] types, out string[] ids, out byte[][] properties);
                    Invoke("PublishExistingObjects", r.Name, r.Version, types, ids, properties);
                }
            }));
            connection.Closed += exception =>
            {
                _isSynchronized = false;
                if (_isEnabled && _connection == connection)
                {
                    _log.Warn("Connection to the DataHub " + url + " lost." + (exception != null ? " " + exception.Message : string.Empty));
                    Task.Run(() => Connect(connection, url));
                }
                return Task.CompletedTask;
            };

            _connection = connection;
            _log.Info("Connecting to the DataHub " + url + ".");
            Task.Run(() => Connect(connection, url));
        }

        /// <summary>
        /// Starts the connection, retrying every few seconds, then publishes the repositories whose
        /// objects this instance owns and asks the hub for all the others.
        /// </summary>
        private async Task Connect(HubConnection connection, string url)
        {
            while (_isEnabled && _connection == connection)
            {
                try
                {
                    if (connection.State == HubConnectionState.Disconnected)
                    {
                        await connection.StartAsync().ConfigureAwait(false);
                    }
                    foreach (DistributedRepository repository in RegisteredRepositories.Values)
                    {
                        if (repository.EnforceLocalObjectLifetime)
                        {
                            repository.EnumerateObjects(out string[] types, out string[] ids, out byte[][] properties);
                            await connection.InvokeAsync("PublishExistingObjects", repository.Name, repository.Version, types, ids, properties).ConfigureAwait(false);
                        }
                    }
                    await connection.InvokeAsync("RequestResynchronize").ConfigureAwait(false);
                    _log.Info("Connected to the DataHub " + url + ".");
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    _log.Debug("Connection to the DataHub " + url + " failed: " + ex.Message);
                }
                await Task.Delay(ReconnectDelay).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies a change that the hub sends to the local repository it names.
        /// </summary>
        private void FromHub(string repositoryName, int version, Action<DistributedRepository> apply)
        {
            try
            {
                apply(GetRepository(repositoryName, version));
            }
            catch (Exception ex)
            {
                _log.Debug("DataHub change of repository " + repositoryName + " not applied: " + ex.Message);
            }
        }

        /// <summary>
        /// Logs in at the hub's host with the configured user and returns its bearer token, or null.
        /// </summary>
        private async Task<string> GetBearerToken(string loginUrl)
        {
            try
            {
                using (var client = new HttpClient())
                using (var content = new StringContent(JsonConvert.SerializeObject(new { username = _configuration.DataHubUsername, password = _configuration.DataHubPassword }), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await client.PostAsync(loginUrl, content).ConfigureAwait(false))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false))["token"]?.Value<string>();
                    }
                    _log.Warn("Login at " + loginUrl + " failed: " + (int)response.StatusCode + " " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                _log.Debug("Login at " + loginUrl + " failed: " + ex.Message);
            }
            return null;
        }
        #endregion

        #region Show persistence
        /// <summary>
        /// Replaces the objects of a repository with the given parallel lists (type, identifier and
        /// serialized properties of each object), as a show load does. Loading does not mark the
        /// model dirty.
        /// </summary>
        public void DistributeObjectListSync(string repositoryName, int version, bool removeExcessObjects, string[] objectTypes, string[] objectIdentifiers, byte[][] objectProperties)
        {
            DistributedRepository repository = GetRepository(repositoryName, version);
            _loadDepth++;
            try
            {
                repository.StartBulkUpdateFromPool();
                try
                {
                    repository.SynchronizeObjectListWithPool(removeExcessObjects, objectTypes, objectIdentifiers, version, objectProperties);
                }
                finally
                {
                    repository.EndBulkUpdateFromPool();
                }
            }
            finally
            {
                _loadDepth--;
            }
        }

        /// <summary>
        /// Lists the objects of a local repository as parallel lists, as a show save needs them.
        /// </summary>
        public void EnumerateObjectListLocally(DistributedRepository repository, out string[] objectTypes, out string[] objectIdentifiers, out byte[][] objectProperties)
        {
            repository.EnumerateObjects(out objectTypes, out objectIdentifiers, out objectProperties);
        }
        #endregion

        #region IEditableModel
        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty == value)
                {
                    return;
                }
                _isDirty = value;
                IsDirtyChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public long LastChange { get; set; }

        public bool ModifiedDuringLoad { get; set; }

        /// <summary>
        /// Empties the repositories and clears the dirty state, as for a new show.
        /// </summary>
        public void Reset()
        {
            Clear();
            IsDirty = false;
            ModifiedDuringLoad = false;
        }

        /// <summary>
        /// Empties the repositories.
        /// </summary>
        public void Clear()
        {
            foreach (DistributedRepository repository in Repositories.Values)
            {
                repository.ClearRepositoryFromPool(true);
            }
        }

        private void MarkDirty(DistributedRepository distributedRepository)
        {
            if (_loadDepth > 0 || !ShowRepositories.Contains(distributedRepository.Name))
            {
                return;
            }
            LastChange = HighResolutionCounter.ClockMicroseconds;
            IsDirty = true;
        }
        #endregion
    }
}
