/*
 * Serves as an in-process publishing backend: each publish override first runs the base
 * implementation and then applies the same operation straight to the given DistributedRepository
 * through its FromPool methods, so nothing leaves the process. Configuration and method-invocation
 * calls are filtered so that only calls aimed at every instance or at this InstanceId, and at a
 * matching or unspecified instance type, take effect locally. MQTT publishing and additional
 * information are ignored, and the backend reports itself as always connected and synchronized.
 */
using Torverex.DistributedData;
using Torverex.Fundamentals;
using Torverex.Fundamentals.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Torverex.DistributedData.Pooling
{
    /// <summary>
    /// Registered as a singleton service; the attribute's type list also names
    /// InstanceRepositoryPool.
    /// </summary>
    [SingletonService(true, new Type[] { typeof(InstanceRepositoryPool) })]
    internal sealed class InstanceRepositoryPoolBackend : PublishingBackendBase
    {
        private readonly InstanceConfigStore configStore;
        private readonly ILogger logger;
        // Backing store for IsEnabled; it is only stored and read back here.
        private bool isEnabled;

        public override bool IsEnabled { get => isEnabled; set => isEnabled = value; }
        // Both report true unconditionally, because no connection or synchronization state is
        // tracked.
        public override bool IsConnected => true;
        public override bool IsSynchronized => true;
        public override string BackendName => String.Empty;

        public override void PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string[] values)
        {
            // Every override calls the base method first, so base behaviour always runs before the
            // local change.
            base.PublishConfigureInstance(targetInstance, instanceType, optionKey, asList, values);

            // Guid.Empty as target means every instance, and a null or empty instanceType means
            // any type. For example, a call with Guid.Empty and a null type updates this store,
            // while a call naming another instance's Guid is skipped. An empty optionKey is never
            // applied.
            if (configStore != null && !string.IsNullOrEmpty(optionKey) && 
                (targetInstance == Guid.Empty || targetInstance == InstanceId) && 
                (string.IsNullOrEmpty(instanceType) || instanceType == InstanceType))
            {
                // Only runs when a config store is present.
                configStore.UpdateFromPool(optionKey, asList, values);
            }
        }

        public override void PublishResetInstanceConfiguration(Guid targetInstance, string instanceType)
        {
            base.PublishResetInstanceConfiguration(targetInstance, instanceType);

            // Same instance and type filter as PublishConfigureInstance, without the option-key
            // check.
            if (configStore != null && 
                (targetInstance == Guid.Empty || targetInstance == InstanceId) &&
                (string.IsNullOrEmpty(instanceType) || instanceType == InstanceType))
            {
                configStore.ResetFromPool();
            }
        }

        // Additional information and all MQTT operations below are accepted and dropped.
        public override void SetAdditionalInformation(string key, string value)
        {
            // No-op
        }

        public override void PublishUpdateMqttSubscription(IEnumerable<string> topics)
        {
            // No-op
        }

        public override void PublishToMqtt(string topic, byte[] payload)
        {
            // No-op
        }

        public override void PublishToMqttRetain(string topic, byte[] payload, bool retain)
        {
            // No-op
        }

        protected internal override void PublishStartBulkUpdate(DistributedRepository distributedRepository)
        {
            base.PublishStartBulkUpdate(distributedRepository);

            // Opens the bulk update on the target repository; PublishEndBulkUpdate closes it the
            // same way.
            distributedRepository.StartBulkUpdateFromPool();
        }

        protected internal override void PublishCreateObject(DistributedRepository distributedRepository, string objectType, string objectIdentifier)
        {
            base.PublishCreateObject(distributedRepository, objectType, objectIdentifier);

            // Create, change, delete and clear are applied to the repository with no instance
            // filter, unlike method invocations.
            distributedRepository.CreateObjectFromPool(objectType, objectIdentifier, true);
        }

        protected internal override void PublishChangeObjectProperty(DistributedRepository distributedRepository, string objectIdentifier, string changedProperty, byte[] newValue)
        {
            base.PublishChangeObjectProperty(distributedRepository, objectIdentifier, changedProperty, newValue);

            distributedRepository.ChangeObjectPropertyFromPool(objectIdentifier, changedProperty, newValue, true);
        }

        protected internal override void PublishChangeObjectProperties(DistributedRepository distributedRepository, string objectIdentifier, byte[] changedProperties)
        {
            base.PublishChangeObjectProperties(distributedRepository, objectIdentifier, changedProperties);

            distributedRepository.ChangeObjectPropertiesFromPool(objectIdentifier, changedProperties, true);
        }

        protected internal override void PublishInvokeObjectMethod(Guid targetInstance, DistributedRepository distributedRepository, string objectIdentifier, string methodName, byte[] parameters)
        {
            base.PublishInvokeObjectMethod(targetInstance, distributedRepository, objectIdentifier, methodName, parameters);

            // Invocations are only executed when broadcast (Guid.Empty) or aimed at this instance;
            // other targets are passed to the base method alone.
            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
                distributedRepository.InvokeObjectMethodFromPool(objectIdentifier, methodName, parameters);
            }
        }

        protected internal override void PublishInvokeRepositoryMethod(Guid targetInstance, DistributedRepository distributedRepository, string methodName, byte[] parameters)
        {
            base.PublishInvokeRepositoryMethod(targetInstance, distributedRepository, methodName, parameters);

            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
                distributedRepository.InvokeRepositoryMethodFromPool(methodName, parameters);
            }
        }

        protected internal override void PublishDeleteObject(DistributedRepository distributedRepository, string objectIdentifier)
        {
            base.PublishDeleteObject(distributedRepository, objectIdentifier);

            distributedRepository.DeleteObjectFromPool(objectIdentifier, true);
        }

        protected internal override void PublishClearRepository(DistributedRepository distributedRepository)
        {
            base.PublishClearRepository(distributedRepository);

            distributedRepository.ClearRepositoryFromPool(true);
        }

        protected internal override void PublishEndBulkUpdate(DistributedRepository distributedRepository)
        {
            base.PublishEndBulkUpdate(distributedRepository);

            distributedRepository.EndBulkUpdateFromPool();
        }

        protected internal override void PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp, string categoryName, string threadInfo, string message)
        {
            base.PublishLogMessage(instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message);

            // Re-raises the message as a remote log message event, carrying everything except the
            // timestamp.
            OnRemoteLogMessageReceived(instanceId, instanceType, logLevel, categoryName, threadInfo, message);
        }

        protected internal override void NotifyRepositoryInconsistency(string message)
        {
            // Does not call the base method; the inconsistency is only written to the logger as an
            // error.
            logger.LogError(message);
        }
    }
}
