/*
 * Forwards distributed-repository traffic from the server process to every connected SignalR
 * client of DataHub, through one IHubContext. The class has two roles. Its Publish overrides of
 * InstanceRepositoryPool turn local repository and configuration changes into broadcast messages.
 * Its IDataHubClient members relay each incoming call on to all hub clients unchanged. Every
 * Publish method is skipped while DataHub.IsHubMethodRunning is true, but the relay members send
 * regardless of that flag. When no hub context was supplied, every send is skipped through the
 * null-conditional call.
 */
using Microsoft.AspNetCore.SignalR;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Torverex.DistributedData.NetCore
{
   /// <summary>
   /// Derived pools such as InMemoryPool call these Publish overrides first and then add their own
   /// local handling.
   /// </summary>
   internal abstract class ServerSideInstanceRepositoryPool : InstanceRepositoryPool, IDataHubClient
   {
      /// <summary>
      /// This is null when the injected sequence is empty. Every use goes through ?., so nothing is
      /// sent in that case.
      /// </summary>
      private readonly IHubContext<DataHub, IDataHubClient> _hubContext;

      #region Constructor

      protected ServerSideInstanceRepositoryPool(Guid instanceId, string instanceType,
         IEnumerable<IHubContext<DataHub, IDataHubClient>> hubContext)
         : base(instanceId, instanceType)
      {
         // Only the first hub context is kept and any further ones are ignored. An empty sequence
         // yields null.
         _hubContext = hubContext.FirstOrDefault();
      }

      #endregion

      #region Configuration management

      public override void PublishConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string[] values)
      {
         // This check guards every Publish method in this class. While it fails, the broadcast is
         // dropped, but a derived override that calls base still does its own local work
         // afterwards.
         if (DataHub.IsHubMethodRunning == false)
         {
            // The returned Task is not awaited, so the send runs fire-and-forget and the caller
            // never sees its failures.
            _hubContext?.Clients.All.NotifyConfigureInstance(targetInstance, instanceType, optionKey, asList, values);
         }
      }

      public override void PublishResetInstanceConfiguration(Guid targetInstance, string instanceType)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            _hubContext?.Clients.All.NotifyResetInstanceConfiguration(targetInstance, instanceType);
         }
      }

      #endregion

      #region Synchronization handling

      protected internal override void PublishRequestSynchronizeRepository(
         DistributedRepository distributedRepository)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            // Unlike the other Publish methods, this sends a request message,
            // RequestEnumerateObjectList, and carries only the repository Name and its current
            // Version.
            _hubContext?.Clients.All.RequestEnumerateObjectList(
               distributedRepository.Name, distributedRepository.Version);
         }
      }

      protected internal override void PublishStartBulkUpdate(DistributedRepository distributedRepository)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            _hubContext?.Clients.All.NotifyStartBulkUpdate(
               distributedRepository.Name, distributedRepository.Version);
         }
      }

      protected internal override void PublishRepositoryUpdated(DistributedRepository distributedRepository,
         int oldVersion, int newVersion)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            // This sends the oldVersion and newVersion passed in rather than
            // distributedRepository.Version, so clients receive both ends of the change, for
            // example 4 and 5.
            _hubContext?.Clients.All.NotifyRepositoryUpdated(
               distributedRepository.Name, oldVersion, newVersion);
         }
      }

      protected internal override void PublishCreateObject(DistributedRepository distributedRepository, string objectType, string objectIdentifier)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            // Object-level messages carry the repository Name and its Version at the moment of
            // publishing, followed by the object data.
            _hubContext?.Clients.All.NotifyCreateObject(
               distributedRepository.Name, distributedRepository.Version, objectType, objectIdentifier);
         }
      }

      protected internal override void PublishChangeObjectProperty(
         DistributedRepository distributedRepository, string objectIdentifier, string changedProperty, byte[] newValue)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            _hubContext?.Clients.All.NotifyChangeObjectProperty(
               distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperty, newValue);
         }
      }

      protected internal override void PublishChangeObjectProperties(
         DistributedRepository distributedRepository, string objectIdentifier, byte[] changedProperties)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            _hubContext?.Clients.All.NotifyChangeObjectProperties(
               distributedRepository.Name, distributedRepository.Version, objectIdentifier, changedProperties);
         }
      }

      protected internal override void PublishInvokeObjectMethod(Guid targetInstance, DistributedRepository distributedRepository, string objectIdentifier,
         string methodName, byte[] parameters)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            // targetInstance is forwarded unchanged to every client; this class does no target
            // filtering of its own.
            _hubContext?.Clients.All.NotifyInvokeObjectMethod(targetInstance,
               distributedRepository.Name, distributedRepository.Version, objectIdentifier, methodName, parameters);
         }
      }

      protected internal override void PublishInvokeRepositoryMethod(Guid targetInstance, DistributedRepository distributedRepository,
         string methodName, byte[] parameters)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            _hubContext?.Clients.All.NotifyInvokeRepositoryMethod(targetInstance,
               distributedRepository.Name, distributedRepository.Version, methodName, parameters);
         }
      }

      protected internal override void PublishDeleteObject(DistributedRepository distributedRepository, string objectIdentifier)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            // Delete, clear and end-bulk messages also include the current repository Version.
            _hubContext?.Clients.All.NotifyDeleteObject(distributedRepository.Name, distributedRepository.Version, objectIdentifier);
         }
      }

      protected internal override void PublishClearRepository(DistributedRepository distributedRepository)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            _hubContext?.Clients.All.NotifyClearRepository(distributedRepository.Name, distributedRepository.Version);
         }
      }

      protected internal override void PublishEndBulkUpdate(DistributedRepository distributedRepository)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            _hubContext?.Clients.All.NotifyEndBulkUpdate(distributedRepository.Name, distributedRepository.Version);
         }
      }

      protected internal override void PublishLogMessage(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp,
         string categoryName, string threadInfo, string message)
      {
         if (DataHub.IsHubMethodRunning == false)
         {
            // The log entry goes out through NotifyInstanceLogEntry, the same client method that
            // the relay below uses, with the caller's timestamp kept.
            _hubContext?.Clients.All.NotifyInstanceLogEntry(instanceId, instanceType,
               logLevel, timestamp, categoryName, threadInfo, message);
         }
      }

      #endregion

      #region IDataHubClient interface members

      #region Instance Management members

      /// <summary>
      /// Each IDataHubClient member relays the call with the same arguments to all hub clients and
      /// returns the send Task. It returns null when no hub context exists, so a caller awaiting
      /// the result must expect null.
      /// </summary>
      public virtual Task NotifyInstanceOnline(bool isNewlyConnected,
         Guid instanceId, string instanceName, string ipAddress, string instanceType, string environmentName, Version version,
         Dictionary<string, string> additionalInformation)
      {
         return _hubContext?.Clients.All.NotifyInstanceOnline(isNewlyConnected, instanceId, instanceName, ipAddress, instanceType, environmentName, version, additionalInformation);
      }

      public virtual Task NotifyInstanceLogEntry(Guid instanceId, string instanceType, DistributedDataLogLevel logLevel, DateTime timestamp,
         string categoryName, string threadInfo, string message)
      {
         return _hubContext?.Clients.All.NotifyInstanceLogEntry(instanceId, instanceType, logLevel, timestamp, categoryName, threadInfo, message);
      }

      public virtual Task NotifyTimeSync(int sequenceNumber, long requestClientTimestamp, long requestServerTimestamp)
      {
         // Time sync messages are not relayed. A completed task is returned, so awaiting callers
         // continue at once.
         return Task.CompletedTask;
      }

      public virtual Task NotifyConfigureInstance(Guid targetInstance, string instanceType, string optionKey, bool asList, string[] values)
      {
         return _hubContext?.Clients.All.NotifyConfigureInstance(targetInstance, instanceType, optionKey, asList, values);
      }

      public virtual Task NotifyResetInstanceConfiguration(Guid targetInstance, string instanceType)
      {
         return _hubContext?.Clients.All.NotifyResetInstanceConfiguration(targetInstance, instanceType);
      }

      #endregion

      #region Distributed objects member

      public virtual Task NotifyStartBulkUpdate(string repositoryName, int version)
      {
         return _hubContext?.Clients.All.NotifyStartBulkUpdate(repositoryName, version);
      }

      public virtual Task NotifyRepositoryUpdated(string repositoryName, int oldVersion, int newVersion)
      {
         return _hubContext?.Clients.All.NotifyRepositoryUpdated(repositoryName, oldVersion, newVersion);
      }

      public virtual Task NotifyCreateObject(string repositoryName, int version, string objectType, string objectIdentifier)
      {
         return _hubContext?.Clients.All.NotifyCreateObject(repositoryName, version, objectType, objectIdentifier);
      }

      public virtual Task NotifyResynchronizeObjectList(string repositoryName, int version, bool removeExcessObjects,
         string[] objectTypes, string[] objectIdentifiers, byte[][] objectProperties)
      {
         // removeExcessObjects is always sent as false, whatever value the caller passed; the
         // other arguments pass through unchanged.
         return _hubContext?.Clients.All.NotifyResynchronizeObjectList(repositoryName, version, false,
            objectTypes, objectIdentifiers, objectProperties);
      }

      public virtual Task RequestEnumerateObjectList(string repositoryName, int version)
      {
         // The relay forwards the enumeration request with the repository name and version it
         // received, without checking them against any local repository.
         return _hubContext?.Clients.All.RequestEnumerateObjectList(repositoryName, version);
      }

      public virtual Task NotifyResynchronizeCompleted()
      {
         return _hubContext?.Clients.All.NotifyResynchronizeCompleted();
      }

      public virtual Task NotifyChangeObjectProperty(string repositoryName, int version,
         string objectIdentifier, string changedProperty, byte[] newValue)
      {
         return _hubContext?.Clients.All.NotifyChangeObjectProperty(repositoryName, version,
            objectIdentifier, changedProperty, newValue);
      }

      public virtual Task NotifyChangeObjectProperties(string repositoryName, int version, string objectIdentifier, byte[] changedProperties)
      {
         return _hubContext?.Clients.All.NotifyChangeObjectProperties(repositoryName, version, objectIdentifier, changedProperties);
      }

      public virtual Task NotifyInvokeObjectMethod(Guid targetInstance, string repositoryName, int version,
         string objectIdentifier, string methodName, byte[] parameters)
      {
         return _hubContext?.Clients.All.NotifyInvokeObjectMethod(targetInstance, repositoryName, version,
            objectIdentifier, methodName, parameters);
      }

      public virtual Task NotifyInvokeRepositoryMethod(Guid targetInstance, string repositoryName, int version,
         string methodName, byte[] parameters)
      {
         return _hubContext?.Clients.All.NotifyInvokeRepositoryMethod(targetInstance, repositoryName, version,
            methodName, parameters);
      }

      public virtual Task NotifyDeleteObject(string repositoryName, int version, string objectIdentifier)
      {
         return _hubContext?.Clients.All.NotifyDeleteObject(repositoryName, version, objectIdentifier);
      }

      public virtual Task NotifyClearRepository(string repositoryName, int version)
      {
         return _hubContext?.Clients.All.NotifyClearRepository(repositoryName, version);
      }

      public virtual Task NotifyEndBulkUpdate(string repositoryName, int version)
      {
         return _hubContext?.Clients.All.NotifyEndBulkUpdate(repositoryName, version);
      }

      #endregion

      #endregion
   }
}
