/*
 * Runs the distributed-data pool inside one server process, with no external backend. Every
 * publish call first lets the ServerSideInstanceRepositoryPool base broadcast the message to the
 * SignalR hub clients. It then applies the same operation directly to the local
 * DistributedRepository, or to the configuration provider, because no backend exists to send the
 * message back to this instance. Configuration and method-invocation messages are filtered by
 * target instance and instance type before they are applied locally. Object and repository changes
 * are applied without any filter.
 */
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;

using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Torverex.DistributedData.NetCore
{
   [SingletonService(true, new[] { typeof(InstanceRepositoryPool) })]
   internal sealed class InMemoryPool : ServerSideInstanceRepositoryPool
   {
      // This is null when the configuration is not an IConfigurationRoot or holds no
      // DistributedDataConfigurationProvider. In that case the configuration publish methods only
      // broadcast and skip the local update.
      private readonly DistributedDataConfigurationProvider _configurationProvider;
      private readonly ILogger _logger;

      // The instance id and type come from the information provider and become InstanceId and
      // InstanceType in the base, which the target filters below compare against. An empty
      // hubContext sequence leaves the base with no hub, so broadcasts do nothing.
      public InMemoryPool(ILoggerFactory loggerFactory, IInstanceInformationProvider instanceInformationProvider,
         IConfiguration configuration,
         IEnumerable<IHubContext<DataHub, IDataHubClient>> hubContext)
         : base(instanceInformationProvider.InstanceId, instanceInformationProvider.InstanceType, hubContext)
      {
         // If several matching providers are registered, only the first one is used.
         _configurationProvider = (configuration as IConfigurationRoot)?.Providers.OfType<DistributedDataConfigurationProvider>().FirstOrDefault();

         _logger = loggerFactory.CreateLogger(Properties.Resources.InMemoryPool_Logger);
         _logger.LogInformation(Properties.Resources.InMemoryPool_Description);
      }

      #region Public properties

      public override bool IsEnabled { get; set; }

      // Both IsConnected and IsSynchronized are fixed at true, because no remote side exists that
      // this instance could lose contact with or fall out of step with.
      public override bool IsConnected => true;

      public override bool IsSynchronized => true;

      public override string BackendName => string.Empty;

      #endregion

      #region Configuration Management

      public override void PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string[] values)
      {
         // The broadcast happens first, so hub clients are notified even when the local provider
         // is missing or the filters below reject this instance.
         base.PublishConfigureInstance(targetInstance, instanceType, optionKey, asList, values);

         // A null or empty optionKey is broadcast but never reaches the local provider.
         if (_configurationProvider != null && !string.IsNullOrEmpty(optionKey))
         {
            // Guid.Empty addresses every instance; any other id must equal InstanceId. For
            // example, targetInstance Guid.Empty with a null instanceType updates this instance,
            // but a non-empty instanceType that differs from InstanceType skips it.
            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
               if (string.IsNullOrEmpty(instanceType) || instanceType == InstanceType)
               {
                  _configurationProvider.UpdateFromPool(optionKey, asList, values);
               }
            }
         }
      }

      public override void PublishResetInstanceConfiguration(Guid targetInstance, string instanceType)
      {
         base.PublishResetInstanceConfiguration(targetInstance, instanceType);

         // The same target and type rules apply as in PublishConfigureInstance, but there is no
         // option key check, so any matching reset clears the pooled values.
         if (_configurationProvider != null)
         {
            if (targetInstance == Guid.Empty || targetInstance == InstanceId)
            {
               if (string.IsNullOrEmpty(instanceType) || instanceType == InstanceType)
               {
                  _configurationProvider.ResetFromPool();
               }
            }
         }
      }

      #endregion

      public override void SetAdditionalInformation(string key, string value)
      {
      }

      #region Synchronization handling

      protected internal override void PublishStartBulkUpdate(DistributedRepository distributedRepository)
      {
         // Each synchronization override below follows the same order: the base broadcasts to hub
         // clients, then the matching FromPool method applies the change to this process's
         // repository.
         base.PublishStartBulkUpdate(distributedRepository);

         distributedRepository.StartBulkUpdateFromPool();
      }

      protected internal override void PublishCreateObject(DistributedRepository distributedRepository, string objectType, string objectIdentifier)
      {
         base.PublishCreateObject(distributedRepository, objectType, objectIdentifier);

         // Create, property change, delete and clear calls pass true as the final flag to their
         // FromPool method; the bulk start and end calls take no flag.
         distributedRepository.CreateObjectFromPool(objectType, objectIdentifier, true);
      }

      protected internal override void PublishChangeObjectProperty(DistributedRepository distributedRepository, string objectIdentifier,
         string changedProperty, byte[] newValue)
      {
         base.PublishChangeObjectProperty(distributedRepository, objectIdentifier, changedProperty, newValue);

         distributedRepository.ChangeObjectPropertyFromPool(objectIdentifier, changedProperty, newValue, true);
      }

      protected internal override void PublishChangeObjectProperties(DistributedRepository distributedRepository, string objectIdentifier,
         byte[] changedProperties)
      {
         base.PublishChangeObjectProperties(distributedRepository, objectIdentifier, changedProperties);

         distributedRepository.ChangeObjectPropertiesFromPool(objectIdentifier, changedProperties, true);
      }

      protected internal override void PublishInvokeObjectMethod(Guid targetInstance, DistributedRepository distributedRepository, string objectIdentifier,
         string methodName, byte[] parameters)
      {
         base.PublishInvokeObjectMethod(targetInstance, distributedRepository, objectIdentifier, methodName, parameters);

         // Method invocations honour the target: Guid.Empty or a matching InstanceId runs the
         // method here, while any other id is only broadcast.
         if (targetInstance == Guid.Empty || targetInstance == InstanceId)
         {
            distributedRepository.InvokeObjectMethodFromPool(objectIdentifier, methodName, parameters);
         }
      }

      protected internal override void PublishInvokeRepositoryMethod(Guid targetInstance, DistributedRepository distributedRepository, string methodName,
         byte[] parameters)
      {
         base.PublishInvokeRepositoryMethod(targetInstance, distributedRepository, methodName, parameters);

         if (targetInstance == Guid.Empty || targetInstance == InstanceId)
         {
            // Repository method calls use the same target rule as object method calls.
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

      protected internal override void PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp,
         string categoryName, string threadInfo, string message)
      {
         base.PublishLogMessage(instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message);

         // Raises the local remote-log event so that subscribers in this process see the message
         // too. The timestamp argument is not passed on to that event.
         OnRemoteLogMessageReceived(instanceId, instanceType, logLevel, categoryName, threadInfo, message);
      }

      protected internal override void NotifyRepositoryInconsistency(string details)
      {
         // Inconsistency details are only written to the error log here.
         _logger.LogError(details);
      }

      #endregion
   }
}
