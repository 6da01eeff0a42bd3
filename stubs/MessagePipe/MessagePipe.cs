// Stand-in for Cysharp MessagePipe (core interfaces) and its MessagePipe.VContainer glue,
// which NuGet here does not serve. Only what the project calls: RegisterMessagePipe,
// AsServiceCollection, IMessageHandler, IDistributedPublisher / IDistributedSubscriber
// (with the Action overload of SubscribeAsync), MessagePipeOptions, InstanceLifetime.
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using VContainer;

namespace MessagePipe
{
	public enum InstanceLifetime
	{
		Singleton,
		Scoped,
		Transient,
	}

	/// <summary>
	/// Empty here, so a configure callback passed to RegisterMessagePipe has nothing to set,
	/// whereas the library's options carry settings such as the default instance lifetime.
	/// </summary>
	public sealed class MessagePipeOptions
	{
	}

	public interface IMessageHandler<TMessage>
	{
		void Handle(TMessage message);
	}

	public interface IDistributedPublisher<TKey, TMessage>
	{
		UniTask PublishAsync(TKey key, TMessage message, CancellationToken cancellationToken = default);
	}

	public interface IDistributedSubscriber<TKey, TMessage>
	{
		UniTask<IUniTaskAsyncDisposable> SubscribeAsync(TKey key, IMessageHandler<TMessage> handler, CancellationToken cancellationToken = default);
	}

	public static class DistributedSubscriberExtensions
	{
		public static UniTask<IUniTaskAsyncDisposable> SubscribeAsync<TKey, TMessage>(this IDistributedSubscriber<TKey, TMessage> subscriber, TKey key, Action<TMessage> handler, CancellationToken cancellationToken = default)
			=> subscriber.SubscribeAsync(key, new AnonymousMessageHandler<TMessage>(handler), cancellationToken);

		sealed class AnonymousMessageHandler<TMessage> : IMessageHandler<TMessage>
		{
			readonly Action<TMessage> handler;
			public AnonymousMessageHandler(Action<TMessage> handler) { this.handler = handler; }
			public void Handle(TMessage message) => handler(message);
		}
	}

	/// <summary>Registration target handed out by AsServiceCollection; it writes into the VContainer builder.</summary>
	public interface IServiceCollection
	{
	}

	internal sealed class ContainerBuilderServiceCollection : IServiceCollection
	{
		readonly ContainerBuilder builder;
		public ContainerBuilderServiceCollection(ContainerBuilder builder) { this.builder = builder; }

		public void Add(Type serviceType, Func<IObjectResolver, object> factory, InstanceLifetime lifetime)
		{
			builder.Register(serviceType, factory, lifetime switch
			{
				InstanceLifetime.Singleton => Lifetime.Singleton,
				InstanceLifetime.Scoped => Lifetime.Scoped,
				_ => Lifetime.Transient,
			});
		}
	}

	public static class ContainerBuilderExtensions
	{
		public static MessagePipeOptions RegisterMessagePipe(this IContainerBuilder builder) => RegisterMessagePipe(builder, _ => { });

		/// <summary>
		/// Registers only the options object; the library's RegisterMessagePipe also registers its
		/// publishers, subscribers and brokers.
		/// </summary>
		public static MessagePipeOptions RegisterMessagePipe(this IContainerBuilder builder, Action<MessagePipeOptions> configure)
		{
			var options = new MessagePipeOptions();
			configure(options);
			((ContainerBuilder)builder).Register(typeof(MessagePipeOptions), _ => options, Lifetime.Singleton);
			return options;
		}

		public static IServiceCollection AsServiceCollection(this IContainerBuilder builder) => new ContainerBuilderServiceCollection((ContainerBuilder)builder);
	}
}
