using System;
using System.Collections.Generic;
using System.Text;

using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.PublishSubscribe;

using log4net;

namespace A
{
    /// <summary>
    /// Message handling for the Redis subscription model.
    /// </summary>
    internal sealed class SubscriptionObserver : ISubscriptionObserver, IDisposable
    {
        /// <summary>
        /// The repository observers.
        /// </summary>
        private readonly IDictionary<string, IRepositorySubscriptionObserver> repositoryObservers = new Dictionary<string, IRepositorySubscriptionObserver>();

        /// <summary>
        /// The configuration observers.
        /// </summary>
        private readonly IDictionary<IEngineInstanceId, IConfigurationSubscriptionObserver> configurationObservers = new Dictionary<IEngineInstanceId, IConfigurationSubscriptionObserver>();

        /// <summary>
        /// The message handlers registered.
        /// </summary>
        private readonly IDictionary<string, IMessageHandler> messageHandlersRegistered = new Dictionary<string, IMessageHandler>();

        /// <summary>
        /// The publish subscribe instance used to observe for events.
        /// </summary>
        private readonly IPublishSubscribe publishSubscribe;

        /// <summary>
        /// The configuration channel.
        /// </summary>
        private readonly IPubSubChannel configurationChannel = new VUE("entConfC.");

        /// <summary>
        /// The repository channel prefix.
        /// </summary>
        /// <remarks>
        /// A wildcard/pattern is created using this prefix and the repository identifier when the observer is registered.
        /// </remarks>
        private const string RepositoryChannelPrefix = "clr.";

        private const string CommitMessagePrefix = "cmt.";

        /// <summary>
        /// The global configuration subscription observer.
        /// </summary>
        private readonly IGlobalConfigurationSubscriptionObserver globalConfigurationSubscriptionObserver;

        /// <summary>
        /// The configuration message handler.
        /// </summary>
        private readonly IConfigurationMessageHandler configurationMessageHandler;

        /// <summary>
        /// The log
        /// </summary>
        private readonly LogMessageHandler logger;

        /// <summary>
        /// The disposed flag that indicates whether this instance has been disposed already
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubscriptionObserver"/> class.
        /// </summary>
        /// <param name="publishSubscribe">The publish subscribe.</param>
        /// <param name="globalConfigurationSubscriptionObserver">The global configuration subscribe observer.</param>
        /// <param name="repositoryMessageHandlers">The repository message handlers.</param>
        /// <param name="configurationMessageHandler">The configuration message handler.</param>
        /// <exception cref="System.ArgumentNullException">
        /// publishSubscribe is null.
        /// or
        /// globalConfigurationSubscriptionObserver is null.
        /// or
        /// repositoryMessageHandlers is null.
        /// or
        /// configurationMessageHandler is null.
        /// </exception>
        public SubscriptionObserver(IPublishSubscribe publishSubscribe, IGlobalConfigurationSubscriptionObserver globalConfigurationSubscriptionObserver, IEnumerable<IMessageHandler> repositoryMessageHandlers, IConfigurationMessageHandler configurationMessageHandler, ILog redisLogger)
        {
            if (publishSubscribe == null)
            {
                throw new ArgumentNullException(nameof(publishSubscribe));
            }

            if (globalConfigurationSubscriptionObserver == null)
            {
                throw new ArgumentNullException(nameof(globalConfigurationSubscriptionObserver));
            }

            if (repositoryMessageHandlers == null)
            {
                throw new ArgumentNullException(nameof(repositoryMessageHandlers));
            }

            if (configurationMessageHandler == null)
            {
                throw new ArgumentNullException(nameof(configurationMessageHandler));
            }

            if (redisLogger == null)
            {
                throw new ArgumentNullException(nameof(redisLogger));
            }

            this.publishSubscribe = publishSubscribe;
            this.globalConfigurationSubscriptionObserver = globalConfigurationSubscriptionObserver;
            this.publishSubscribe.IsPublishSubscribeServiceAvailableChanged += this.OnServiceAvailabilityChanged;

            foreach (var handler in repositoryMessageHandlers)
            {
                this.messageHandlersRegistered.Add(handler.MessageIdentifier, handler);
            }

            this.configurationMessageHandler = configurationMessageHandler;
            this.logger = new LogMessageHandler(redisLogger);
            if (this.publishSubscribe.IsPublishSubscribeServiceAvailable)
            {
                this.publishSubscribe.Subscribe(new VUE("rsyslog"), this.OnLogMessage);
            }
        }

        /// <summary>
        /// Subscribes to all channels when the publish subscribe service becomes available, and unsubscribes otherwise.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="available">if set to <c>true</c> [available].</param>
        private void OnServiceAvailabilityChanged(object sender, bool available)
        {
            if (available)
            {
                this.publishSubscribe.Subscribe(this.configurationChannel, this.OnConfigurationMessage);

                foreach (var registeredRepository in this.repositoryObservers.Keys)
                {
                    this.publishSubscribe.Subscribe(new VUE(registeredRepository), this.OnRepositoryMessage);
                }

                this.publishSubscribe.Subscribe(new VUE("rsyslog"), this.OnLogMessage);
            }
            else
            {
                this.publishSubscribe.UnsubscribeAll();
            }
        }

        /// <summary>
        /// Registers the repository observer.
        /// </summary>
        /// <param name="repositoryObserver">The repository observer.</param>
        /// <exception cref="System.ArgumentNullException">repositoryObserver is null.</exception>
        /// <exception cref="System.ArgumentException">RepositoryIdentifier is null or empty. The argument provided was: repositoryObserver</exception>
        public void RegisterRepositoryObserver(IRepositorySubscriptionObserver repositoryObserver)
        {
            if (repositoryObserver == null)
            {
                throw new ArgumentNullException(nameof(repositoryObserver));
            }

            if (string.IsNullOrEmpty(repositoryObserver.RepositoryIdentifier))
            {
                throw new ArgumentException(string.Format(MUE.ArgumentExceptionRepoIdentifierNullOrEmpty, nameof(repositoryObserver)));
            }

            if (this.repositoryObservers.ContainsKey(SubscriptionObserver.RepositoryChannelPrefix + repositoryObserver.RepositoryIdentifier))
            {
                throw new InvalidOperationException(string.Format(MUE.InvalidOperationExceptionRepoObserverReregistered, nameof(repositoryObserver)));
            }

            IPubSubChannel channel = new VUE(SubscriptionObserver.RepositoryChannelPrefix + repositoryObserver.RepositoryIdentifier);

            if (this.publishSubscribe.IsPublishSubscribeServiceAvailable)
            {
                if (!this.publishSubscribe.IsSubscribed(channel))
                {
                    this.publishSubscribe.Subscribe(channel, this.OnRepositoryMessage);
                }
            }

            this.repositoryObservers.Add(channel.Name, repositoryObserver);
        }

        /// <summary>
        /// Registers the configuration observer for the engine instance specified by engineInstanceId.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="configurationObserver">The configuration observer.</param>
        /// <exception cref="System.ArgumentNullException">configurationObserver is null.</exception>
        public void RegisterConfigurationObserver(IEngineInstanceId id, IConfigurationSubscriptionObserver configurationObserver)
        {
            if (configurationObserver == null)
            {
                throw new ArgumentNullException(nameof(configurationObserver));
            }

            this.configurationObservers.Add(id, configurationObserver);
            if (this.publishSubscribe.IsPublishSubscribeServiceAvailable)
            {
                if (!this.publishSubscribe.IsSubscribed(this.configurationChannel))
                {
                    this.publishSubscribe.Subscribe(this.configurationChannel, this.OnConfigurationMessage);
                }
            }
        }

        /// <summary>
        /// Handle message from configuration events channel.
        /// </summary>
        /// <param name="sender">The <see cref="Torverex.Contracts.Internal.PublishSubscribe.IPubSubChannel"/> the message is published to.</param>
        /// <param name="messageReceived">The message received.</param>
        private void OnConfigurationMessage(IPubSubChannel sender, IPubSubValue messageReceived)
        {
            if (!SubscriptionObserver.TryGetMessageIdentifier(sender, messageReceived, out string messageIdentifier))
            {
                return;
            }

            if (this.configurationMessageHandler.MessageIdentifier.Equals(messageIdentifier))
            {
                this.configurationMessageHandler.HandleMessage(messageReceived.Message, this.globalConfigurationSubscriptionObserver, this.configurationObservers);
            }
        }

        /// <summary>
        /// Handle message from the log channel.
        /// </summary>
        /// <param name="sender">The <see cref="Torverex.Contracts.Internal.PublishSubscribe.IPubSubChannel"/> the message is published to.</param>
        /// <param name="messageReceived">The message received.</param>
        private void OnLogMessage(IPubSubChannel sender, IPubSubValue messageReceived)
        {
            string channel = sender.Name;
            if (!this.logger.HandleLogMessage(channel, messageReceived.Message))
            {
                return;
            }
        }

        /// <summary>
        /// Handle message from repository-id specific channels.
        /// </summary>
        /// <param name="sender">The <see cref="IPubSubChannel"/> the message is published to.</param>
        /// <param name="messageReceived">The message received.</param>
        private void OnRepositoryMessage(IPubSubChannel sender, IPubSubValue messageReceived)
        {
            string messageIdentifier;
            if (!SubscriptionObserver.TryGetMessageIdentifier(sender, messageReceived, out messageIdentifier))
            {
                return;
            }

            IRepositorySubscriptionObserver observer;
            if (!this.repositoryObservers.TryGetValue(sender.Name, out observer))
            {
                return;
            }

            string messageText = Encoding.UTF8.GetString(messageReceived.Message);
            if (messageText.StartsWith("store.", StringComparison.Ordinal))
            {
                if (observer.IsDatabaseManaged)
                {
                    observer.OnClear();
                }

                return;
            }

            if (messageText.StartsWith("propCommitDone.", StringComparison.Ordinal))
            {
                observer.OnPropertyChangeCommit();
                return;
            }

            IMessageHandler handler;
            if (this.messageHandlersRegistered.TryGetValue(messageIdentifier, out handler))
            {
                bool processed = handler.HandleMessage(messageReceived.Message, observer);
            }
        }

        /// <summary>
        /// Gets the message identifier.
        /// </summary>
        /// <param name="sender">The channel the message has been published to.</param>
        /// <param name="messageReceived">The payload.</param>
        /// <param name="messageIdentifier">The message identifier.</param>
        /// <returns><c>true</c> if the message identifier was in the payload, <c>false</c></returns>
        /// <exception cref="System.ArgumentNullException">
        /// messageReceived is null.
        /// or
        /// sender is null.
        /// </exception>
        private static bool TryGetMessageIdentifier(IPubSubChannel sender, IPubSubValue messageReceived, out string messageIdentifier)
        {
            if (messageReceived == null)
            {
                throw new ArgumentNullException(nameof(messageReceived));
            }

            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            if (messageReceived.Message.Length < 4)
            {
                messageIdentifier = string.Empty;
                return false;
            }

            messageIdentifier = Encoding.UTF8.GetString(messageReceived.Message, 0, 4);

            return true;
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.publishSubscribe.IsPublishSubscribeServiceAvailableChanged -= this.OnServiceAvailabilityChanged;
                }

                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
