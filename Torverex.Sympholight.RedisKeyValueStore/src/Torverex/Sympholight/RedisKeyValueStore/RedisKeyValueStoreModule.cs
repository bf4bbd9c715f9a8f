/*
 * Registers the Redis-backed data store, publish/subscribe, stored property and configuration
 * services with an Autofac container, each as a single shared instance for the container's
 * lifetime. Where one type is exposed under several interfaces, all of them resolve to that same
 * object. Message handlers are collected under one common interface, and the configuration handler
 * is kept apart under its own.
 */
using Autofac;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Sympholight.RedisKeyValueStore.Configuration;
using Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe;
using Torverex.Sympholight.RedisKeyValueStore.Redis;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	/// <summary>
	///		This module class configures the DI container.
	/// </summary>
    // ReSharper disable once RedundantExtendsListEntry
	public class RedisKeyValueStoreModule : Module
	{
		#region Methods

		/// <summary>
		///     Load the DI aware classes.
		/// </summary>
		/// <param name="builder">The builder.</param>
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			// With SingleInstance, resolving IDataStoreConnector or IPublishSubscribeConnector
			// yields one and the same RedisConnector, so the data store and publish/subscribe side
			// share a single connector object.
			builder.RegisterType<RedisConnector>()
				.As<IDataStoreConnector>()
				.As<IPublishSubscribeConnector>()
				.SingleInstance();

			builder.RegisterType<TypeAnalyzer>()
				.As<ITypeAnalyzer>()
				.SingleInstance();

			builder.RegisterType<RedisDataStore>()
				.As<IDataStore>()
				.SingleInstance();

			builder.RegisterType<RedisPublishSubscribe>()
				.As<IPublishSubscribe>()
				.SingleInstance();

			builder.RegisterType<StoredPropertyFactory>()
				.As<IStoredPropertyFactory>()
				.SingleInstance();

			builder.RegisterType<StoredPropertySetFactory>()
				.As<IStoredPropertySetFactory>()
				.SingleInstance();

			// Both interfaces map to one GlobalEngineConfiguration instance, so the object
			// notified as a subscription observer is the very object that callers read as the
			// engine configuration.
			builder.RegisterType<GlobalEngineConfiguration>()
				.As<IGlobalConfigurationSubscriptionObserver>()
				.As<IGlobalEngineConfiguration>()
				.SingleInstance();

			builder.RegisterType<SubscriptionObserver>()
				.As<ISubscriptionObserver>()
				.SingleInstance();

			builder.RegisterType<RedisKeyValueStoreAccessor>()
				.As<IKeyValueStoreAccessor<string>>()
				.SingleInstance();

			builder.RegisterType<RedisConfigurationAccessor>()
				.As<IStoredConfigurationAccessor>()
				.SingleInstance();

			builder.RegisterType<RedisRepositoryAccessor>()
				.As<IStoredRepositoryAccessor>()
				.SingleInstance();

			builder.RegisterType<EngineConfigurationBuilder>()
				.As<IEngineConfigurationBuilder>()
				.SingleInstance();

			// Several types are registered as IMessageHandler. Resolving
			// IEnumerable<IMessageHandler> yields all of them, while resolving a single
			// IMessageHandler gives the last one registered, RemovePropertySetValueMessageHandler. Adding
			// a handler after it changes which one that is.
			builder.RegisterType<NewMessageHandler>()
				.As<IMessageHandler>()
				.SingleInstance();

			builder.RegisterType<UpdateMessageHandler>()
				.As<IMessageHandler>()
				.SingleInstance();

			builder.RegisterType<DeleteMessageHandler>()
				.As<IMessageHandler>()
				.SingleInstance();

			builder.RegisterType<CommandMessageHandler>()
				.As<IMessageHandler>()
				.SingleInstance();

			builder.RegisterType<AddPropertySetValueMessageHandler>()
				.As<IMessageHandler>()
				.SingleInstance();

			builder.RegisterType<RemovePropertySetValueMessageHandler>()
				.As<IMessageHandler>()
				.SingleInstance();

			// Registered as IConfigurationMessageHandler rather than IMessageHandler, this handler
			// is not among the results of resolving IEnumerable<IMessageHandler>, and the handler
			// ordering above does not affect it.
			builder.RegisterType<ConfigUpdateMessageHandler>()
				.As<IConfigurationMessageHandler>()
				.SingleInstance();
		}
		#endregion
	}
}
