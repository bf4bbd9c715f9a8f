/*
 * Routes incoming publish/subscribe messages to the objects that consume them. Repository channels
 * go to registered repository observers. The single configuration channel goes to the
 * configuration handler together with all registered configuration observers. The logging channel
 * goes to a log handler. Registrations are kept in dictionaries, so each time the service reports
 * it is available again, every channel can be re-subscribed from them; when it becomes
 * unavailable, all subscriptions are dropped. For repository and configuration messages, the first
 * four bytes select the command.
 */
using Autofac;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Sympholight.RedisKeyValueStore.Redis;
using log4net;
using System;
using System.Collections.Generic;
using System.Text;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
	internal sealed class SubscriptionObserver : ISubscriptionObserver, IDisposable
	{
		#region Constructors

		/// <summary>
		/// Checks every dependency, then hooks the availability event so later reconnects
		/// re-subscribe. Handlers are indexed by their MessageIdentifier, so two handlers with the
		/// same identifier make Dictionary.Add throw an ArgumentException here.
		/// </summary>
		public SubscriptionObserver(IPublishSubscribe publishSubscribe,
			IGlobalConfigurationSubscriptionObserver globalConfigurationSubscriptionObserver,
			IEnumerable<IMessageHandler> messageHandlers,
			IConfigurationMessageHandler configurationMessageHandler,
			ILog logger)
		{
			if (publishSubscribe == null)
			{
				throw new ArgumentNullException("publishSubscribe");
			}

			if (globalConfigurationSubscriptionObserver == null)
			{
				throw new ArgumentNullException("globalConfigurationSubscriptionObserver");
			}

			if (messageHandlers == null)
			{
				throw new ArgumentNullException("messageHandlers");
			}

			if (configurationMessageHandler == null)
			{
				throw new ArgumentNullException("configurationMessageHandler");
			}

			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}

			_publishSubscribe = publishSubscribe;
			_globalConfigurationSubscriptionObserver = globalConfigurationSubscriptionObserver;
			_publishSubscribe.IsPublishSubscribeServiceAvailableChanged += OnIsPublishSubscribeServiceAvailableChanged;
			foreach (var handler in messageHandlers)
			{
				_messageHandlers.Add(handler.MessageIdentifier, handler);
			}
			_configurationMessageHandler = configurationMessageHandler;
			_logMessageHandler = new LogMessageHandler(logger);
			// Only the logging channel is subscribed here; the configuration and repository
			// channels are subscribed on registration or when availability changes to true.
			if (_publishSubscribe.IsPublishSubscribeServiceAvailable)
			{
				_publishSubscribe.Subscribe(new RedisPubSubChannel("log:???????:"), LoggingSubscriptionHandler);
			}
		}

		#endregion Constructors

		#region Private methods

		/// <summary>
		/// Rebuilds subscriptions from the registration dictionaries when the service comes back,
		/// since all of them were dropped when it went away. Repository observers registered while
		/// the service was down get their channel subscribed here for the first time.
		/// </summary>
		private void OnIsPublishSubscribeServiceAvailableChanged(object sender, bool isServiceAvailable)
		{
			if (isServiceAvailable)
			{
				_publishSubscribe.Subscribe(_configChannel, ConfigurationSubscriptionHandler);
				foreach (var channelName in _registeredRepositoryObservers.Keys)
				{
					_publishSubscribe.Subscribe(new RedisPubSubChannel(channelName), RepositorySubscriptionHandler);
				}
				_publishSubscribe.Subscribe(new RedisPubSubChannel("log:???????:"), LoggingSubscriptionHandler);
			}
			else
			{
				_publishSubscribe.UnsubscribeAll();
			}
		}

		#endregion Private methods

		#region ISubscriptionObserver

		/// <summary>
		/// Stores the observer under the channel name "rep:" plus its identifier, so identifier
		/// "A1" gives key "rep:A1". A second registration for the same identifier throws
		/// InvalidOperationException. While the service is down, only the dictionary entry is made,
		/// and the availability handler subscribes the channel later.
		/// </summary>
		public void RegisterRepositoryObserver(IRepositorySubscriptionObserver repositoryObserver)
		{
			if (repositoryObserver == null)
			{
				throw new ArgumentNullException("repositoryObserver");
			}

			if (string.IsNullOrEmpty(repositoryObserver.RepositoryIdentifier))
			{
				throw new ArgumentException(string.Format(Properties.Resources.ArgumentExceptionRepoIdentifierNullOrEmpty, "repositoryObserver"));
			}

			if (_registeredRepositoryObservers.ContainsKey("rep:" + repositoryObserver.RepositoryIdentifier))
			{
				throw new InvalidOperationException(string.Format(Properties.Resources.InvalidOperationExceptionRepoObserverReregistered, "repositoryObserver"));
			}

			var channel = new RedisPubSubChannel("rep:" + repositoryObserver.RepositoryIdentifier);
			// The IsSubscribed check avoids subscribing a second time to a channel that is already
			// active.
			if (_publishSubscribe.IsPublishSubscribeServiceAvailable && _publishSubscribe.IsSubscribed(channel) == false)
			{
				_publishSubscribe.Subscribe(channel, RepositorySubscriptionHandler);
			}
			_registeredRepositoryObservers.Add(channel.Name, repositoryObserver);
		}

		/// <summary>
		/// All configuration observers share one channel and are keyed by engine instance id, so
		/// registering the same id twice throws from Dictionary.Add. The channel is subscribed on
		/// the first registration made while the service is available; later calls only add to the
		/// dictionary.
		/// </summary>
		public void RegisterConfigurationObserver(IEngineInstanceId id, IConfigurationSubscriptionObserver configurationObserver)
		{
			if (configurationObserver == null)
			{
				throw new ArgumentNullException("configurationObserver");
			}

			_registeredConfigurationObservers.Add(id, configurationObserver);
			if (_publishSubscribe.IsPublishSubscribeServiceAvailable && _publishSubscribe.IsSubscribed(_configChannel) == false)
			{
				_publishSubscribe.Subscribe(_configChannel, ConfigurationSubscriptionHandler);
			}
		}

		#endregion ISubscriptionObserver

		#region Private methods

		/// <summary>
		/// Ignores messages shorter than four bytes or whose command differs from the configuration
		/// handler's identifier. The handler receives the whole message, including the command
		/// bytes, and the live dictionary of configuration observers.
		/// </summary>
		private void ConfigurationSubscriptionHandler(IPubSubChannel channel, IPubSubValue message)
		{
			if (GetCommand(channel, message, out string commandString) == false)
			{
				return;
			}

			if (_configurationMessageHandler.MessageIdentifier.Equals(commandString))
			{
				_configurationMessageHandler.HandleMessage(message.Message, _globalConfigurationSubscriptionObserver, _registeredConfigurationObservers);
			}
		}

		/// <summary>
		/// Log messages are not checked for a command prefix: the channel name is passed as the
		/// source identifier and the raw payload is forwarded unchanged.
		/// </summary>
		private void LoggingSubscriptionHandler(IPubSubChannel channel, IPubSubValue message)
		{
			string rsourceIdentifier = channel.Name;
			_logMessageHandler.HandleMessage(rsourceIdentifier, message.Message);
		}

		/// <summary>
		/// Dispatches on the four-byte command. "clr." clears the observer only when it manages its
		/// database, "cmt." commits pending property changes, and any other command is looked up
		/// among the injected handlers, such as "upd:" for property updates. Messages on channels
		/// with no registered observer, and unknown commands, are dropped silently.
		/// </summary>
		private void RepositorySubscriptionHandler(IPubSubChannel channel, IPubSubValue message)
		{
			if (GetCommand(channel, message, out string commandString) == false)
			{
				return;
			}

			var success = _registeredRepositoryObservers.TryGetValue(channel.Name, out IRepositorySubscriptionObserver repositoryObserver);
			if (success == false)
			{
				return;
			}

			if (commandString.Equals(ClearCommand))
			{
				if (repositoryObserver.IsDatabaseManaged == true)
				{
					repositoryObserver.OnClear();
				}
			}
			else if (commandString.Equals(CommitCommand))
			{
				repositoryObserver.OnPropertyChangeCommit();
			}
			else
			{
				if (_messageHandlers.TryGetValue(commandString, out IMessageHandler messageHandler))
				{
					messageHandler.HandleMessage(message.Message, repositoryObserver);
				}
			}
		}

		/// <summary>
		/// Reads the command as the first four bytes decoded as UTF-8. A shorter payload yields an
		/// empty command and false so callers skip the message, while a null channel or message
		/// throws.
		/// </summary>
		private static bool GetCommand(IPubSubChannel channel, IPubSubValue message, out string command)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}

			if (message.Message.Length < 4)
			{
				command = string.Empty;
				return false;
			}
			command = Encoding.UTF8.GetString(message.Message, 0, 4);
			return true;
		}

		#endregion Private methods

		#region IDisposable

		/// <summary>
		/// Only detaches the availability handler; _disposedValue makes repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_disposedValue == false)
			{
				if (disposing)
				{
					_publishSubscribe.IsPublishSubscribeServiceAvailableChanged -= OnIsPublishSubscribeServiceAvailableChanged;
				}

				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
		}

		#endregion IDisposable

		#region Private members

		private readonly IPublishSubscribe _publishSubscribe;
		private readonly IGlobalConfigurationSubscriptionObserver _globalConfigurationSubscriptionObserver;
		private readonly IConfigurationMessageHandler _configurationMessageHandler;
		private const string ClearCommand = "clr.";
		private const string CommitCommand = "cmt.";

		/// <summary>
		/// Keyed by full channel name ("rep:" plus repository identifier), so the repository
		/// handler can find the observer directly from the incoming channel.
		/// </summary>
		private readonly IDictionary<string, IRepositorySubscriptionObserver> _registeredRepositoryObservers =
			 new Dictionary<string, IRepositorySubscriptionObserver>();

		private readonly IDictionary<IEngineInstanceId, IConfigurationSubscriptionObserver> _registeredConfigurationObservers =
			 new Dictionary<IEngineInstanceId, IConfigurationSubscriptionObserver>();

		/// <summary>
		/// Keyed by each handler's MessageIdentifier, which is compared against the four-byte
		/// command of repository messages.
		/// </summary>
		private readonly IDictionary<String, IMessageHandler> _messageHandlers =
			 new Dictionary<String, IMessageHandler>();

		private readonly IPubSubChannel _configChannel = new RedisPubSubChannel("cfg:________");
		private readonly LogMessageHandler _logMessageHandler;
		private bool _disposedValue;

		#endregion Private members
	}
}
