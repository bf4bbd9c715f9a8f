/*
 * Provides publish and subscribe on Redis channels through the StackExchange.Redis subscriber that
 * the connector hands out once its pub/sub connection is up. Connector events switch an
 * availability flag and raise the availability-changed event with the new value. Every channel is
 * built in pattern mode. Each subscription is a message queue stored under a hash of channel and
 * handler, so the same pair subscribes only once and can later be unsubscribed singly, per channel
 * or all together. One lock guards the subscriber assignment and the queue dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Contracts.Internal.KeyValueStore;
using StackExchange.Redis;

using Torverex.Contracts.Internal.PublishSubscribe;


namespace Torverex.Sympholight.RedisKeyValueStore
{
    /// <inheritdoc />
    internal sealed class RedisPublishSubscribe : IPublishSubscribe, IDisposable
    {
        #region const

        /// <summary>
        /// Both connection handlers are attached in the constructor and detached again by Dispose.
        /// </summary>
        private readonly IPublishSubscribeConnector _connector;

        /// <summary>
        /// Null until the connected event finds a connected RedisDataStoreConnector; once set, it
        /// is never replaced.
        /// </summary>
        ISubscriber _subscriber;
        /// <summary>
        /// Keyed by ComputeHash of channel and handler; each value is the queue returned by the
        /// subscriber for that pair, and the dictionary is read and changed only inside
        /// _objectLock.
        /// </summary>
        readonly IDictionary<int, ChannelMessageQueue> _queues = new Dictionary<int, ChannelMessageQueue>();

        /// <summary>
        /// Backing delegate for the availability event; add and remove change it with
        /// compare-exchange loops instead of a lock.
        /// </summary>
        EventHandler<bool> _isPublishSubscribeServiceAvailableChanged;

        #endregion const
        #region fields

        private bool _available;

        private bool _disposed;

        private readonly object _objectLock = new object();

        #endregion fields
        #region constructor

        public RedisPublishSubscribe(IPublishSubscribeConnector connector)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("connector");
            }

            _connector = connector;

            _connector.PublishSubscribeServiceDisconnecting += PublishSubscribeServiceDisconnecting;
            _connector.PublishSubscribeServiceConnected += PublishSubscribeServiceConnected;
        }

        private void PublishSubscribeServiceConnected(object sender, ConnectionEventArgs args)
        {
            // Only a RedisDataStoreConnector exposes the subscriber; with another connector type,
            // availability still turns true below, but no subscriber is taken.
            var connector = _connector as RedisDataStoreConnector;

            // take the subscriber instance from the connector
            if (connector != null)
            {
                if ((_subscriber == null) && _connector.IsPublishSubscribeServiceConnected)
                {
                    lock (_objectLock)
                    {
                        _subscriber = connector.Subscriber;
                    }
                }
            }

            IsPublishSubscribeServiceAvailable = true; // enable Pubsub class

            // Handlers receive the new availability value as the event argument.
            if (_isPublishSubscribeServiceAvailableChanged != null)
            {
                _isPublishSubscribeServiceAvailableChanged(this, IsPublishSubscribeServiceAvailable);
            }
        }

        private void PublishSubscribeServiceDisconnecting(object sender, ConnectionEventArgs args)
        {
            // The subscriber is kept on disconnect, so a later connected event finds it set and
            // does not replace it.
            IsPublishSubscribeServiceAvailable = false;

            if (_isPublishSubscribeServiceAvailableChanged != null)
            {
                _isPublishSubscribeServiceAvailableChanged(this, IsPublishSubscribeServiceAvailable);
            }
        }

        #endregion constructor
        #region properties

        /// <summary>
        /// Event that is triggered when the server connection state changes.
        /// </summary>
        public event EventHandler<bool> IsPublishSubscribeServiceAvailableChanged
        {
            add
            {
                // Lock-free add: the handler is combined with the field's value as read, and the
                // result is stored only if the field still holds that value; if another thread
                // changed it meanwhile, CompareExchange returns the newer value and the loop
                // retries with it.
                EventHandler<bool> handler = _isPublishSubscribeServiceAvailableChanged;

                EventHandler<bool> assumed;

                do
                {
                    assumed = handler;

                    EventHandler<bool> newHandler = (EventHandler<bool>)Delegate.Combine(assumed, value);

                    handler = Interlocked.CompareExchange(
                        ref _isPublishSubscribeServiceAvailableChanged,
                        newHandler,
                        assumed);
                }
                while (handler != assumed);
            }

            remove
            {
                EventHandler<bool> handler = _isPublishSubscribeServiceAvailableChanged;

                EventHandler<bool> assumed;

                do
                {
                    assumed = handler;

                    // Same retry loop as add, with delegate subtraction removing the last matching
                    // occurrence of value.
                    handler = Interlocked.CompareExchange(
                        ref _isPublishSubscribeServiceAvailableChanged,
                        assumed - value,
                        assumed);
                }
                while (handler != assumed);
            }
        }
        
        /// <inheritdoc />
        public bool IsPublishSubscribeServiceAvailable
        {
            get { return _available; }

            // Only the two connection handlers change the flag.
            private set { _available = value; }
        }

        /// <inheritdoc />
        public bool IsSubscribed(IPubSubChannel channel)
        {
            // Channels are always built in pattern mode, so the check looks for a queue subscribed
            // under the same pattern.
            lock (_objectLock)
            {
                foreach (var messageQueue in _queues.Values)
                {
                    // A pattern-mode channel is built for each queue and compared by RedisChannel
                    // equality; the first match returns true.
                    if (messageQueue.Channel.Equals(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc/>
        public void Publish(IPubSubChannel channel, IPubSubValue message)
        {
            // The count of receiving clients that Publish returns is discarded.
            _subscriber.Publish(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), message.Message);
        }

        /// <inheritdoc/>
        public void Publish(string channel, string message)
        {
            // The string message is converted to a RedisValue for sending.
            _subscriber.Publish(new RedisChannel(channel, RedisChannel.PatternMode.Pattern), message);
        }

        /// <inheritdoc/>
        public void Subscribe(IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler)
        {
            // A null or empty channel name is rejected before any hash or subscription is made.
            if (string.IsNullOrEmpty(channel.Name))
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionChannelNullOrEmpty, "channel");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // The hash is built from the handler itself, so the same handler gives the same hash on
            // every call.
            int hash = ComputeHash(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), handler);

            lock (_objectLock)
            {
                // Subscribing the same channel and handler again leaves the existing subscription
                // as it is and adds no second queue.
                if (_queues.ContainsKey(hash))
                {
                    return;
                }

                var messageQueue = _subscriber.Subscribe(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern));

                // The callback wraps each message's channel and payload bytes in new PubSubChannel
                // and PubSubValue objects before invoking the handler.
                messageQueue.OnMessage(m => handler.Invoke(new PubSubChannel(m.Channel), new PubSubValue(m.Message)));

                // Stored under the lock after the callback is attached, so Unsubscribe finds it by
                // the same hash.
                _queues.Add(hash, messageQueue);
            }
        }

        /// <inheritdoc />
        public void Unsubscribe(IPubSubChannel channel, Action<IPubSubChannel, IPubSubValue> handler)
        {
            if (string.IsNullOrEmpty(channel.Name))
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionChannelNullOrEmpty, "channel");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Built the same way as in Subscribe, so the hash of that subscription is found.
            int hash = ComputeHash(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern), handler);

            lock (_objectLock)
            {
                // A channel and handler that were never subscribed, or were already removed, raise
                // InvalidOperationException.
                if (!_queues.ContainsKey(hash))
                {
                    throw new InvalidOperationException(ExceptionStrings.InvalidOperationExceptionSubscriptionAlreadyExisting);
                }


                // Unsubscribing the queue stops its callback before the entry is dropped from the
                // dictionary.
                _queues[hash].Unsubscribe();
                _queues.Remove(hash);
            }
        }

        public void Unsubscribe(IPubSubChannel channel)
        {
            if (string.IsNullOrEmpty(channel.Name))
            {
                throw new ArgumentException(ExceptionStrings.ArgumentExceptionChannelNullOrEmpty, "channel");
            }

            // Matching keys are collected first and removed afterwards because a Dictionary cannot
            // be changed while it is being enumerated.
            IList<int> keysToRemove = new List<int>();

            lock (_objectLock)
            {
                foreach (var kvp in _queues)
                {
                    // The name is turned into a RedisChannel by the implicit string conversion for
                    // this comparison.
                    bool hasMatchingChannelName = kvp.Value.Channel.Equals((RedisChannel)channel.Name);

                    if (hasMatchingChannelName)
                    {
                        keysToRemove.Add(kvp.Key);
                    }
                }

                foreach (int keyToRemove in keysToRemove)
                {
                    // Remove returns false only when the key is already gone; that case is
                    // reported as InvalidOperationException naming the key.
                    bool removingFailed = !_queues.Remove(keyToRemove);

                    if (removingFailed)
                    {
                        throw new InvalidOperationException(
                            string.Format(ExceptionStrings.InvalidOperationExceptionRemovingSubscriptionKeyFailed,
                                keyToRemove));
                    }
                }

                // unsubscribing from null action unsubscribes any (out of the library control) subscriptions that might have
                // been performed as well, to prevent channel name collision
                _subscriber.Unsubscribe(new RedisChannel(channel.Name, RedisChannel.PatternMode.Pattern));
            }
        }

        /// <inheritdoc />
        public void UnsubscribeAll()
        {
            lock (_objectLock)
            {
                // Dropping every entry means a later Subscribe with a previously used channel and
                // handler creates a new queue instead of returning early.
                _queues.Clear();

                // unsubscribe from everything, including stuff that might have been subscribed to outside the library
                _subscriber.UnsubscribeAll();
            }
        }

        #endregion properties
        #region private methods

        /// <summary>
        /// Computes a hash for a channel and a handler.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="action">The action (subscription handler).</param>
        /// <returns>A hash for the <paramref name="channel"/> and <paramref name="action"/>.</returns>
        private static int ComputeHash(RedisChannel channel, Action<IPubSubChannel, IPubSubValue> action)
        {
            // The same channel and delegate give the same sum on every call, which is what lets
            // Unsubscribe find the entry Subscribe stored.
            return channel.GetHashCode() + action.GetHashCode();
        }
        
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the disposing path detaches the handlers; after that, connector events no
                // longer change availability or the subscriber.
                if (disposing)
                {
                    _connector.PublishSubscribeServiceDisconnecting -= PublishSubscribeServiceDisconnecting;
                    _connector.PublishSubscribeServiceConnected -= PublishSubscribeServiceConnected;
                }

                _disposed = true; // We have successful done the cleanup.
            }
        }

        /// <summary>
        /// Releases all references held by this instance and implements
        /// the standard <see cref="IDisposable.Dispose"/> pattern.
        /// </summary>
        public  void Dispose()
        {
            Dispose(true);
        }

        #endregion private methods
    }
}
