/*
 * Publishes and subscribes on Redis channels through a StackExchange.Redis subscriber, which it
 * takes from the connector once a connect event arrives. The constructor hooks the connector's
 * connected and disconnecting events; these set the availability flag and raise
 * IsPublishSubscribeServiceAvailableChanged, and Dispose unhooks them. Each subscription is a
 * ChannelMessageQueue stored under a key made from the channel and the handler, and syncRoot
 * guards that dictionary and the subscriber field. Publishing and unsubscribing use the subscriber
 * directly, so a connect event must have supplied it first.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using StackExchange.Redis;

namespace Torverex.Sympholight.Interprocess.RedisKeyValueStore
{
    internal class RedisPublishSubscribe : IPublishSubscribe, IDisposable
    {
        /// <summary>
        /// Maps GetSubscriptionKey values to the queue opened for that channel and handler.
        /// Unsubscribe uses it to find the queue, and Subscribe uses it to ignore a repeat.
        /// </summary>
        private readonly IDictionary<int, ChannelMessageQueue> subscriptions = new Dictionary<int, ChannelMessageQueue>();
        private readonly object syncRoot = new object();
        private readonly IPublishSubscribeConnector connector;
        private ISubscriber subscriber;
        private EventHandler<bool> availabilityChanged;
        private bool isAvailable;
        private bool disposed;

        public RedisPublishSubscribe(IPublishSubscribeConnector connector)
        {
            if (connector == null)
                throw new ArgumentNullException(StringTable.Get(9530));
            this.connector = connector;
            this.connector.PublishSubscribeServiceDisconnecting += new EventHandler<ConnectionEventArgs>(this.OnServiceDisconnecting);
            this.connector.PublishSubscribeServiceConnected += new EventHandler<ConnectionEventArgs>(this.OnServiceConnected);
        }

        private void OnServiceConnected(object sender, ConnectionEventArgs e)
        {
            // The subscriber is taken only from a RedisConnector, only while none is held and only
            // when the connector reports a connection; later connect events keep the first one.
            // Availability is set and announced in every case.
            if (this.connector is RedisConnector redisConnector && this.subscriber == null && this.connector.IsPublishSubscribeServiceConnected)
            {
                lock (this.syncRoot)
                {
                    this.subscriber = redisConnector.Subscriber;
                }
            }

            this.IsPublishSubscribeServiceAvailable = true;
            this.availabilityChanged?.Invoke(this, this.IsPublishSubscribeServiceAvailable);
        }

        private void OnServiceDisconnecting(object sender, ConnectionEventArgs e)
        {
            this.IsPublishSubscribeServiceAvailable = false;
            this.availabilityChanged?.Invoke(this, this.IsPublishSubscribeServiceAvailable);
        }

        public event EventHandler<bool> IsPublishSubscribeServiceAvailableChanged
        {
            // Both accessors swap the delegate with CompareExchange and retry when another thread
            // changed it between the read and the swap. Concurrent adds and removes therefore do
            // not drop handlers.
            add
            {
                EventHandler<bool> comparand = this.availabilityChanged;
                EventHandler<bool> comparison;
                do
                {
                    comparison = comparand;
                    EventHandler<bool> combined = (EventHandler<bool>)Delegate.Combine(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange<EventHandler<bool>>(ref this.availabilityChanged, combined, comparison);
                }
                while (comparand != comparison);
            }
            remove
            {
                EventHandler<bool> comparand = this.availabilityChanged;
                EventHandler<bool> comparison;
                do
                {
                    comparison = comparand;
                    EventHandler<bool> remaining = (EventHandler<bool>)Delegate.Remove(comparison, value);
                    comparand = System.Threading.Interlocked.CompareExchange<EventHandler<bool>>(ref this.availabilityChanged, remaining, comparison);
                }
                while (comparand != comparison);
            }
        }

        public bool IsPublishSubscribeServiceAvailable
        {
            get
            {
                return this.isAvailable;
            }
            private set
            {
                this.isAvailable = value;
            }
        }

        public bool IsSubscribed(IPubSubChannel channel)
        {
            // Compares with the name in pattern mode, the same as Subscribe, so the check matches how the
            // channel was registered.
            lock (this.syncRoot)
            {
                foreach (ChannelMessageQueue queue in this.subscriptions.Values)
                {
                    if (queue.Channel.Equals(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern)))
                        return true;
                }
            }
            return false;
        }

        public void Publish(IPubSubChannel channel, IPubSubValue message)
        {
            // Sends the payload bytes as a RedisValue. The subscriber must already have been set
            // by a connect event.
            this.subscriber.Publish(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), (RedisValue)message.Message, CommandFlags.None);
        }

        public void Publish(string channel, string message)
        {
            this.subscriber.Publish(new RedisChannel(channel, RedisChannel.PatternMode.Pattern), (RedisValue)message, CommandFlags.None);
        }

        public void Subscribe(IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler)
        {
            if (string.IsNullOrEmpty(channel.Name))
                throw new ArgumentException(Resources.ArgumentExceptionChannelNullOrEmpty, StringTable.Get(9500));
            if (handler == null)
                throw new ArgumentNullException(StringTable.Get(9515));
            // The key is built from the channel and the handler itself, so it is the same between
            // calls for the same handler.
            int key = RedisPublishSubscribe.GetSubscriptionKey(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), handler);
            lock (this.syncRoot)
            {
                // A second Subscribe with the same channel and handler returns here, so the
                // handler is not attached twice.
                if (this.subscriptions.ContainsKey(key))
                    return;
                // The queue is opened while the lock is held, so two threads subscribing with the
                // same key cannot both open one.
                ChannelMessageQueue channelMessageQueue = this.subscriber.Subscribe(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), CommandFlags.None);
                // Messages are delivered through the queue's OnMessage callback.
                channelMessageQueue.OnMessage((Action<ChannelMessage>)(message => handler(new PubSubChannel((string)message.Channel), new PubSubValue((byte[])message.Message))));
                this.subscriptions.Add(key, channelMessageQueue);
            }
        }

        public void Unsubscribe(IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler)
        {
            if (string.IsNullOrEmpty(channel.Name))
                throw new ArgumentException(Resources.ArgumentExceptionChannelNullOrEmpty, StringTable.Get(9500));
            if (handler == null)
                throw new ArgumentNullException(StringTable.Get(9515));
            int key = RedisPublishSubscribe.GetSubscriptionKey(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), handler);
            lock (this.syncRoot)
            {
                // Unsubscribing a channel and handler pair that was never subscribed throws rather
                // than being ignored.
                if (!this.subscriptions.ContainsKey(key))
                    throw new InvalidOperationException(Resources.InvalidOperationExceptionSubscriptionAlreadyExisting);
                // Unsubscribes the queue that was registered for this key.
                this.subscriptions[key].Unsubscribe(CommandFlags.None);
                this.subscriptions.Remove(key);
            }
        }

        public void Unsubscribe(IPubSubChannel channel)
        {
            if (string.IsNullOrEmpty(channel.Name))
                throw new ArgumentException(Resources.ArgumentExceptionChannelNullOrEmpty, StringTable.Get(9500));
            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it makes the enumerator throw.
            IList<int> keysToRemove = new List<int>();
            lock (this.syncRoot)
            {
                using (IEnumerator<KeyValuePair<int, ChannelMessageQueue>> enumerator = this.subscriptions.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<int, ChannelMessageQueue> current = enumerator.Current;
                        if (current.Value.Channel.Equals(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern)))
                            keysToRemove.Add(current.Key);
                    }
                }
                foreach (int key in keysToRemove)
                {
                    if (!this.subscriptions.Remove(key))
                        throw new InvalidOperationException(string.Format(Resources.InvalidOperationExceptionRemovingSubscriptionKeyFailed, key));
                }
                // After the local entries are gone, the channel's subscription on the subscriber
                // is ended too, with no handler named.
                this.subscriber.Unsubscribe(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), null, CommandFlags.None);
            }
        }

        /// <summary>
        /// Clears the local map, then ends all of the subscriber's subscriptions in one call rather
        /// than unsubscribing each queue.
        /// </summary>
        public void UnsubscribeAll()
        {
            lock (this.syncRoot)
            {
                this.subscriptions.Clear();
                this.subscriber.UnsubscribeAll(CommandFlags.None);
            }
        }

        /// <summary>
        /// Example: a channel hash of 10 and a handler hash of 25 give key 35.
        /// </summary>
        private static int GetSubscriptionKey(RedisChannel channel, Action<IPubSubChannel, IPubSubValue> action)
        {
            return channel.GetHashCode() + action.GetHashCode();
        }

        /// <summary>
        /// The disposed flag makes repeat calls return at once. Only the connector event handlers
        /// are detached; subscriptions stay as they are. Removing with new delegates works because
        /// delegates compare equal when their target and method match.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            if (disposing)
            {
                this.connector.PublishSubscribeServiceDisconnecting -= new EventHandler<ConnectionEventArgs>(this.OnServiceDisconnecting);
                this.connector.PublishSubscribeServiceConnected -= new EventHandler<ConnectionEventArgs>(this.OnServiceConnected);
            }
            this.disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
