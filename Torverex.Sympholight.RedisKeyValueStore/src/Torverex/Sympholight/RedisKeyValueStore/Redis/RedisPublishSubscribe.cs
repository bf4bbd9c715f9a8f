using StackExchange.Redis;
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Sympholight.RedisKeyValueStore.Properties;

namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
    /// <summary>
    /// The PublishSubscribe implementation for Redis.
    /// </summary>
    internal class RedisPublishSubscribe : IPublishSubscribe, IDisposable
    {
        /// <summary>
        /// The PublishSubscribe connector.
        /// </summary>
        private readonly IPublishSubscribeConnector _pubSubConnector;
        /// <summary>
        /// The Redis subscriber instance.
        /// </summary>
        private ISubscriber _subscriber;
        /// <summary>
        /// The subscription registry.
        /// </summary>
        private readonly IDictionary<int, ChannelMessageQueue> _subscriptions = new Dictionary<int, ChannelMessageQueue>();
        /// <summary>
        /// A locking object.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="RedisPublishSubscribe"/> class.
        /// </summary>
        /// <param name="pubSubConnector">The PublishSubscribe connector.</param>
        public RedisPublishSubscribe(IPublishSubscribeConnector pubSubConnector)
        {
            if (pubSubConnector == null)
            {
                throw new ArgumentNullException(nameof(pubSubConnector));
            }
            _pubSubConnector = pubSubConnector;
            _pubSubConnector.PublishSubscribeServiceDisconnecting += OnPublishSubscribeServiceDisconnecting;
            _pubSubConnector.PublishSubscribeServiceConnected += OnPublishSubscribeServiceConnected;
        }

        /// <summary>
        /// Called when the PublishSubscribe service is connected.
        /// </summary>
        /// <param name="sender">Sender of the notification.</param>
        /// <param name="e">Connection event args.</param>
        private void OnPublishSubscribeServiceConnected(object sender, ConnectionEventArgs e)
        {
            // Only a RedisConnector can supply a subscriber; the service is announced available
            // only once a subscriber is held.
            RedisConnector connector = _pubSubConnector as RedisConnector;
            if(connector != null)
            {
                // The subscriber is taken once, on the first connect, even while its subscription
                // connection is still coming up: the client queues a subscription until it is.
                // Later reconnects keep the same instance.
                if(_subscriber == null)
                {
                    lock(_lock)
                    {
                        _subscriber = connector.Subscriber;
                    }
                }
            }
            // Availability is announced only when it turns true: the client reports a subscription
            // connection that comes up after the connect as a restored connection, and a second
            // announcement would subscribe every channel twice.
            lock(_lock)
            {
                if(_subscriber == null || IsPublishSubscribeServiceAvailable)
                {
                    return;
                }
                IsPublishSubscribeServiceAvailable = true;
            }
            IsPublishSubscribeServiceAvailableChanged?.Invoke(this, IsPublishSubscribeServiceAvailable);
        }

        /// <summary>
        /// Called when the PublishSubscribe service is disconnecting.
        /// </summary>
        /// <param name="sender">Sender of the notification.</param>
        /// <param name="e">Connection event args.</param>
        private void OnPublishSubscribeServiceDisconnecting(object sender, ConnectionEventArgs e)
        {
            // The subscriber and the subscription registry are left in place here. Only the
            // availability flag changes on disconnect.
            IsPublishSubscribeServiceAvailable = false;
            IsPublishSubscribeServiceAvailableChanged?.Invoke(this, IsPublishSubscribeServiceAvailable);
        }

        /// <summary>
        /// Notifies when the availability of the PublishSubscribe-Service changes.
        /// </summary>
        public event EventHandler<bool> IsPublishSubscribeServiceAvailableChanged;

        /// <summary>
        /// Returns whether a connection to the PublishSubscribe-Service is available.
        /// </summary>
        public bool IsPublishSubscribeServiceAvailable
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns whether a connection to the PublishSubscribe-Service for the given channel is available.
        /// </summary>
        /// <param name="channel"></param>
        public bool IsSubscribed(IPubSubChannel channel)
        {
            // Channel names are wrapped in pattern mode everywhere in this class, so the check
            // looks for a queue subscribed under the same pattern.
            lock (_lock)
            {
                foreach (var subscription in _subscriptions.Values)
                {
                    if (subscription.Channel.Equals(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Notifies the PublishSubscribe-Service with the given message.
        /// </summary>
        /// <param name="channel">The channel name.</param>
        /// <param name="message">The payload.</param>
        public void Publish(IPubSubChannel channel, IPubSubValue message)
        {
            _subscriber.Publish(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), message.Message);
        }

        /// <summary>
        /// This is the overload for plain strings. It uses the same pattern-mode channel as the
        /// interface overload above.
        /// </summary>
        public void Publish(string channel, string message)
        {
            _subscriber.Publish(new RedisChannel(channel, RedisChannel.PatternMode.Pattern), message);
        }

        /// <summary>
        /// Subscribes to message notifications from the PublishSubscribe-Service with the given handler.
        /// </summary>
        /// <param name="channel">The channel name.</param>
        /// <param name="handler">The handler to receive notifications.</param>
        public void Subscribe(IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler)
        {
            if (string.IsNullOrEmpty(channel.Name))
            {
                throw new ArgumentException(Resources.ArgumentExceptionChannelNullOrEmpty, nameof(channel));
            }
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }
            // The key is the channel hash plus the handler's hash, so it is the same for the same
            // handler on every call. Two different pairs can add up to the same int, and the
            // second of those is then skipped as a duplicate.
            int key = GetSubscriptionKey(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), handler);
            
            lock (_lock)
            {
                // A subscription whose key already exists is ignored silently, so there is never
                // more than one queue per key.
                if (_subscriptions.ContainsKey(key))
                {
                    // Double subscription to same channel → ignored
                    return;
                }
                // Subscribing returns a message queue, and its OnMessage callback hands each
                // message to the handler. The queue is kept so Unsubscribe(channel) can find it by
                // its Channel.
                ChannelMessageQueue queue = _subscriber.Subscribe(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern));
                queue.OnMessage(message => handler(new RedisPubSubChannel(message.Channel), new RedisPubSubValue(message.Message)));
                _subscriptions.Add(key, queue);
            }
        }

        /// <summary>
        /// Unsubscribes from the given channel in the PublishSubscribe-Service with the given handler.
        /// </summary>
        /// <param name="channel">The channel name.</param>
        /// <param name="handler">The handler to be detached.</param>
        public void Unsubscribe(IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler)
        {
            if (string.IsNullOrEmpty(channel.Name))
            {
                throw new ArgumentException(Resources.ArgumentExceptionChannelNullOrEmpty, nameof(channel));
            }
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // Built the same way as in Subscribe, so the key of that subscription is found.
            int key = GetSubscriptionKey(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), handler);
            
            lock (_lock)
            {
                // An unknown key throws, whatever the resource name suggests.
                if (!_subscriptions.ContainsKey(key))
                {
                    throw new InvalidOperationException(Resources.InvalidOperationExceptionSubscriptionAlreadyExisting);
                }
                _subscriptions[key].Unsubscribe();
                _subscriptions.Remove(key);
            }
        }

        public void Unsubscribe(IPubSubChannel channel)
        {
            if (string.IsNullOrEmpty(channel.Name))
            {
                throw new ArgumentException(Resources.ArgumentExceptionChannelNullOrEmpty, nameof(channel));
            }

            // Keys are gathered first and removed afterwards, because removing from a dictionary
            // while enumerating it throws.
            IList<int> subscriptionKeys = new List<int>();
            lock (_lock)
            {
                foreach (var subscription in _subscriptions)
                {
                    if (subscription.Value.Channel.Equals(channel.Name))
                    {
                        subscriptionKeys.Add(subscription.Key);
                    }
                }

                foreach (var subscriptionKey in subscriptionKeys)
                {
                    if (!_subscriptions.Remove(subscriptionKey))
                    {
                        throw new InvalidOperationException(String.Format(Resources.InvalidOperationExceptionRemovingSubscriptionKeyFailed, subscriptionKey));
                    }
                }
                // Unsubscribing from Redis by channel drops every handler on that channel, not
                // only the ones tracked in _subscriptions.
                _subscriber.Unsubscribe(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern));
            }
        }

        public void UnsubscribeAll()
        {
            lock (_lock)
            {
                // Both the local registry and every server-side subscription of this subscriber
                // are cleared.
                _subscriptions.Clear();
                _subscriber.UnsubscribeAll();
            }
        }

        private static int GetSubscriptionKey(RedisChannel channel, Action<IPubSubChannel, IPubSubValue> handler)
        {
            // The sum can overflow. In the default unchecked context it wraps around instead of
            // throwing. For example, int.MaxValue + 1 becomes int.MinValue.
            return channel.GetHashCode() + handler.GetHashCode();
        }

        #region IDisposable Support
        private bool _disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// This method only detaches the connector events. Subscriptions and the subscriber are
        /// left untouched. Repeated calls do nothing after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _pubSubConnector.PublishSubscribeServiceDisconnecting -= OnPublishSubscribeServiceDisconnecting;
                    _pubSubConnector.PublishSubscribeServiceConnected -= OnPublishSubscribeServiceConnected;
                }

                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
