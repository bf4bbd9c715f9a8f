using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Scripting.Compatibility;

namespace Torverex.DistributedData.NetFramework
{
    /// <summary>
    /// The core's pool of distributed repositories. Every change is applied straight back to the
    /// local repositories (as 016's in-memory pool does); it is also the editable model of the
    /// repositories that are saved with the show (PersistentDistributedDataWriter/Reader), so a
    /// local change marks it dirty.
    /// </summary>
    /// <remarks>
    /// The connection to a remote DataHub (configuration value DataHubServer) is not made by this
    /// class: IsConnected stays false and BackendName names the configured server.
    /// </remarks>
    public sealed class DataHubClient : InstanceRepositoryPool, IEditableModel
    {
        public const string SympholightInstanceType = "Sympholight";

        private readonly ISympholightConfigurationInternal _configuration;
        private readonly Dictionary<string, string> _additionalInformation = new Dictionary<string, string>();
        private bool _isDirty;
        private int _loadDepth;

        public DataHubClient(ISympholightConfigurationInternal configuration)
            : base(configuration.InstanceId, SympholightInstanceType)
        {
            _configuration = configuration;
        }

        #region InstanceRepositoryPool
        public override bool IsEnabled { get; set; }

        public override bool IsConnected => false;

        public override bool IsSynchronized => true;

        public override string BackendName => _configuration.DataHubServer ?? string.Empty;

        public override void PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string[] values)
        {
        }

        public override void PublishResetInstanceConfiguration(Guid targetInstance, string instanceType)
        {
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
        }

        protected internal override void PublishStartBulkUpdate(DistributedRepository distributedRepository)
        {
            distributedRepository.StartBulkUpdateFromPool();
        }

        protected internal override void PublishRepositoryUpdated(DistributedRepository distributedRepository, int oldVersion, int newVersion)
        {
        }

        protected internal override void PublishCreateObject(DistributedRepository distributedRepository, string objectType, string objectIdentifier)
        {
            distributedRepository.CreateObjectFromPool(objectType, objectIdentifier, true);
            MarkDirty();
        }

        protected internal override void PublishChangeObjectProperty(DistributedRepository distributedRepository, string objectIdentifier, string changedProperty, byte[] newValue)
        {
            distributedRepository.ChangeObjectPropertyFromPool(objectIdentifier, changedProperty, newValue, true);
            MarkDirty();
        }

        protected internal override void PublishChangeObjectProperties(DistributedRepository distributedRepository, string objectIdentifier, byte[] changedProperties)
        {
            distributedRepository.ChangeObjectPropertiesFromPool(objectIdentifier, changedProperties, true);
            MarkDirty();
        }

        protected internal override void PublishInvokeObjectMethod(Guid targetInstance, DistributedRepository distributedRepository, string objectIdentifier, string methodName, byte[] parameters)
        {
            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
                distributedRepository.InvokeObjectMethodFromPool(objectIdentifier, methodName, parameters);
            }
        }

        protected internal override void PublishInvokeRepositoryMethod(Guid targetInstance, DistributedRepository distributedRepository, string methodName, byte[] parameters)
        {
            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
                distributedRepository.InvokeRepositoryMethodFromPool(methodName, parameters);
            }
        }

        protected internal override void PublishDeleteObject(DistributedRepository distributedRepository, string objectIdentifier)
        {
            distributedRepository.DeleteObjectFromPool(objectIdentifier, true);
            MarkDirty();
        }

        protected internal override void PublishClearRepository(DistributedRepository distributedRepository)
        {
            distributedRepository.ClearRepositoryFromPool(true);
            MarkDirty();
        }

        protected internal override void PublishEndBulkUpdate(DistributedRepository distributedRepository)
        {
            distributedRepository.EndBulkUpdateFromPool();
        }

        protected internal override void PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message)
        {
        }

        protected internal override void NotifyRepositoryInconsistency(string details)
        {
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

        private void MarkDirty()
        {
            if (_loadDepth > 0)
            {
                return;
            }
            LastChange = HighResolutionCounter.ClockMicroseconds;
            IsDirty = true;
        }
        #endregion
    }
}
