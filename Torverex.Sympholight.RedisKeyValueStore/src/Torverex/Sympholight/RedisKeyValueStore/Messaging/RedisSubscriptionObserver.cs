/*
 * Connects a publish/subscribe service to this process's repository and configuration observers
 * and routes each received message to the right observer or handler. Repository channels, the
 * configuration channel and a delete-repository channel are subscribed whenever the service is
 * available; when availability returns they are all subscribed again from the stored
 * registrations, and when it is lost everything is unsubscribed. Repository messages start with a
 * four-byte type that selects either an inline action or one of the injected IMessageHandlers,
 * while configuration messages go to the single configuration handler. Dispose detaches the
 * availability event.
 */
using System;
using System.Collections.Generic;
using A;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;

namespace Torverex.Sympholight.RedisKeyValueStore.Messaging
{
    /// <summary>
    /// Oversees the management of Redis PUBSUB subscriptions.
    /// </summary>
    internal sealed class RedisSubscriptionObserver : ISubscriptionObserver, IDisposable
    {
        #region Constructor/Destructor

        /// <summary>
        /// Creates a new instance of the RedisSubscriptionObserver class.
        /// </summary>
        /// <param name="publishSubscribe">The IPublishSubscribe service to be used for managing subscriptions.</param>
        /// <param name="graphConfigurationSubscriptionObserver">The IGlobalConfigurationSubscriptionObserver supplied by the ISupervisor running in this process that contains this repository.</param>
        /// <param name="messageHandlers">The IMesageHandlers used to forward Redis PUBSUB messages received on message-specific subscriptions.</param>
        /// <param name="configurationMessageHandler">The IConfigurationMessageHandler used to interpret and handle messages received on the configuration subscription channel.</param>
        /// <param name="logger">The ILog for traditional (non-performance) logging.</param>
        public RedisSubscriptionObserver(
            IPublishSubscribe publishSubscribe,
            IGlobalConfigurationSubscriptionObserver graphConfigurationSubscriptionObserver,
            IEnumerable<IMessageHandler> messageHandlers,
            IConfigurationMessageHandler configurationMessageHandler,
            ILog logger)
        {
            if (publishSubscribe == null)
            {
                throw new ArgumentNullException(UMM.K(30953));
            }

            if (graphConfigurationSubscriptionObserver == null)
            {
                throw new ArgumentNullException(UMM.K(30986));
            }

            if (messageHandlers == null)
            {
                throw new ArgumentNullException(UMM.K(31065));
            }

            if (configurationMessageHandler == null)
            {
                throw new ArgumentNullException(UMM.K(31096));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(UMM.K(7239));
            }

            _publishSubscribe = publishSubscribe;
            _graphConfigurationSubscriptionObserver = graphConfigurationSubscriptionObserver;
            // The availability event is hooked before any subscription, so later losses and
            // recoveries of the service are tracked from the start; Dispose removes it again.
            _publishSubscribe.IsPublishSubscribeServiceAvailableChanged += OnPublishSubscribeServiceIsAvailableChanged;
            foreach (var messageHandler in messageHandlers)
            {
                // Handlers are keyed by MessageIdentifier; two handlers with the same identifier
                // make Add throw and the constructor fails.
                _messageHandlers.Add(messageHandler.MessageIdentifier, messageHandler);
            }
            _configurationMessageHandler = configurationMessageHandler;
            _deleteRepositoryMessageHandler = new TDM(logger);
            // If the service is down at this point, the delete-repository subscription is made
            // later by OnPublishSubscribeServiceIsAvailableChanged.
            if (_publishSubscribe.IsPublishSubscribeServiceAvailable)
            {
                _publishSubscribe.Subscribe(new NDM(UMM.K(30781)), OnDeleteRepositoryReceived);
            }
        }

        #endregion Constructor/Destructor

        #region Methods - StableEngineRedisSubscriptionObserver

        private void OnPublishSubscribeServiceIsAvailableChanged(object sender, bool isAvailable)
        {
            if (isAvailable)
            {
                // Subscribe to changes to the engine configuration.
                _publishSubscribe.Subscribe(_configurationChannel, OnConfigurationMessageReceived);

                // Need to subscribe again to ensure live subscriptions. This mainly happens when the Redis server is restarted.
                foreach (var repositoryObserverIdentifier in _repositoryObservers.Keys)
                {
                    // Keys are the channel names stored at registration, so every registered
                    // repository gets its channel back, including those registered while the
                    // service was down.
                    _publishSubscribe.Subscribe(new NDM(repositoryObserverIdentifier), OnSubscriptionMessageReceived);
                }

                _publishSubscribe.Subscribe(new NDM(UMM.K(30781)), OnDeleteRepositoryReceived);
            }
            else
            {
                // Every subscription is dropped, including the delete-repository one, but the
                // registration dictionaries are kept so the next recovery can rebuild them.
                _publishSubscribe.UnsubscribeAll();
            }
        }

        #endregion Methods - StableEngineRedisSubscriptionObserver

        #region ISubscriptionObserver Members

        public void RegisterRepositoryObserver(IRepositorySubscriptionObserver repositoryObserver)
        {
            if (repositoryObserver == null)
            {
                throw new ArgumentNullException(UMM.K(30806));
            }
            if (string.IsNullOrEmpty(repositoryObserver.RepositoryIdentifier))
            {
                throw new ArgumentException(string.Format(ADM.ArgumentExceptionRepoIdentifierNullOrEmpty, UMM.K(30806)));
            }
            if (_repositoryObservers.ContainsKey(repositoryObserver.RepositoryIdentifier))
            {
                throw new InvalidOperationException(string.Format(ADM.InvalidOperationExceptionRepoObserverReregistered, UMM.K(30806)));
            }

            // The channel name is a fixed prefix plus the repository identifier; this full name
            // becomes the dictionary key that OnSubscriptionMessageReceived and the recovery path
            // use.
            IPubSubChannel channel = new NDM(UMM.K(30843) + repositoryObserver.RepositoryIdentifier);
            // Subscribing is skipped while the service is down; recording the observer below is
            // enough for the recovery path to subscribe it later.
            if (_publishSubscribe.IsPublishSubscribeServiceAvailable && !_publishSubscribe.IsSubscribed(channel))
            {
                _publishSubscribe.Subscribe(channel, OnSubscriptionMessageReceived);
            }

            _repositoryObservers.Add(channel.Name, repositoryObserver);
        }

        public void RegisterConfigurationObserver(IEngineInstanceId id, IConfigurationSubscriptionObserver configurationObserver)
        {
            if (configurationObserver == null)
            {
                throw new ArgumentNullException(UMM.K(30852));
            }

            // Dictionary.Add throws on an id that is already registered, or on a null id, before
            // any subscription is attempted.
            _configurationObservers.Add(id, configurationObserver);
            // The configuration channel is shared by all configuration observers, so it is
            // subscribed once and later registrations only add to the dictionary handed to the
            // handler.
            if (_publishSubscribe.IsPublishSubscribeServiceAvailable && !_publishSubscribe.IsSubscribed(_configurationChannel))
            {
                _publishSubscribe.Subscribe(_configurationChannel, OnConfigurationMessageReceived);
            }
        }

        #endregion ISubscriptionObserver Members

        private void OnConfigurationMessageReceived(IPubSubChannel channel, IPubSubValue message)
        {
            string messageType;
            // Payloads shorter than four bytes carry no message type and are ignored.
            if (!TryGetMessageType(channel, message, out messageType))
            {
                return;
            }

            if (_configurationMessageHandler.MessageIdentifier.Equals(messageType))
            {
                // The whole payload, type bytes included, is passed along with every registered
                // configuration observer; the handler's result is not used.
                _configurationMessageHandler.HandleMessage(message.Message, _graphConfigurationSubscriptionObserver, _configurationObservers);
            }
        }

        private void OnDeleteRepositoryReceived(IPubSubChannel channel, IPubSubValue message)
        {
            // The channel name and the full payload go to the TDM unchanged; no message-type
            // prefix is read on this channel.
            var repositoryToBeDeleted = channel.Name;
            _deleteRepositoryMessageHandler.D(repositoryToBeDeleted, message.Message);

        }
        private void OnSubscriptionMessageReceived(IPubSubChannel channel, IPubSubValue message)
        {
            string messageType;
            if (!TryGetMessageType(channel, message, out messageType))
            {
                return;
            }

            IRepositorySubscriptionObserver repositoryObserver;
            // Messages on a channel with no registered observer are dropped before any type
            // dispatch.
            if (!_repositoryObservers.TryGetValue(channel.Name, out repositoryObserver))
            {
                return;
            }

            // Two message types are handled without a message handler: one calls OnClear, but only
            // when the observer reports IsDatabaseManaged, and the other calls
            // OnPropertyChangeCommit.
            if (messageType.Equals(UMM.K(30895)))
            {
                if (repositoryObserver.IsDatabaseManaged)
                {
                    repositoryObserver.OnClear();
                }
                return;
            }
            else if (messageType.Equals(UMM.K(30904)))
            {
                repositoryObserver.OnPropertyChangeCommit();
                return;
            }

            IMessageHandler messageHandler;
            // Other types are looked up among the injected handlers and unknown ones are ignored;
            // the handler gets the full payload, which the handlers shown here read from offset 4
            // onward, past the type bytes.
            if (_messageHandlers.TryGetValue(messageType, out messageHandler))
            {
                messageHandler.HandleMessage(message.Message, repositoryObserver);
            }
        }

        #region Methods

        /// <summary>
        /// Tries to get the message type that was received over and subscription channel.
        /// Returns the string represenation of the message type that was received over the subscription channel. That string will be empty on failure.
        /// </summary>
        /// <returns>A value of true if the message type has been extracted, false otherwise.</returns>
        private static bool TryGetMessageType(IPubSubChannel channel, IPubSubValue message, out string messageType)
        {
            // Null arguments throw rather than returning false, so the exception surfaces from the
            // subscription callback that called this.
            if (message == null)
            {
                throw new ArgumentNullException(UMM.K(30913));
            }
            if (channel == null)
            {
                throw new ArgumentNullException(UMM.K(7595));
            }

            if (message.Message.Length < 4)
            {
                messageType = String.Empty;
                return false;
            }

            // The type is the UTF-8 decoding of bytes 0 to 3, so a handler's MessageIdentifier
            // matches only if it equals exactly that four-byte decoding.
            messageType = System.Text.Encoding.UTF8.GetString(message.Message, 0, 4);
            return true;
        }

        private void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated calls do nothing; only the availability event is
            // detached, and existing channel subscriptions stay in place.
            if (!_disposed)
            {
                if (disposing)
                {
                    _publishSubscribe.IsPublishSubscribeServiceAvailableChanged -= OnPublishSubscribeServiceIsAvailableChanged;
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion Methods

        #region Fields

        private readonly IPublishSubscribe _publishSubscribe;
        private readonly IGlobalConfigurationSubscriptionObserver _graphConfigurationSubscriptionObserver;
        private readonly IConfigurationMessageHandler _configurationMessageHandler;
        /// <summary>
        /// Keyed by full channel name, not by bare repository identifier.
        /// </summary>
        private readonly IDictionary<string, IRepositorySubscriptionObserver> _repositoryObservers = new Dictionary<string, IRepositorySubscriptionObserver>();
        private readonly IDictionary<IEngineInstanceId, IConfigurationSubscriptionObserver> _configurationObservers = new Dictionary<IEngineInstanceId, IConfigurationSubscriptionObserver>();
        /// <summary>
        /// Keyed by the four-byte message type string each handler reports.
        /// </summary>
        private readonly IDictionary<string, IMessageHandler> _messageHandlers = new Dictionary<string, IMessageHandler>();
        private readonly IPubSubChannel _configurationChannel = new NDM(UMM.K(30928));
        private readonly TDM _deleteRepositoryMessageHandler;

        private bool _disposed;

        #endregion Fields
    }
}
