/*
 * Builds and owns a VContainer resolver wired with MessagePipe's TCP interprocess broker for one
 * key and message type pair. Start builds the container from Host once. SetTcp can change Host
 * only before the container is built. Dispose releases the container, after which Start can build
 * again. The run-time type decides whether the broker hosts or connects: a ProviderServer hosts
 * and other subclasses connect.
 */
using DalraDor.MessagePackShare;
using MessagePack;
using MessagePack.Resolvers;
using MessagePipe;
using MessagePipe.Interprocess;
using System;
using VContainer;

namespace DalraDor.MessagePipe
{
	// Client and Server Provider
	// VContainer Lifetime dispose -> null
	public abstract class ProviderBase<TKey, TMessage> : IDisposable
	{
		// -----Libraly Instance
		public IObjectResolver Provider { get; private set; }
		public HostAddress Host { get; private set; }

		/// <summary>
		/// This is true for ProviderServer and any subclass of it, so HostAsServer follows the
		/// actual type of the instance.
		/// </summary>
		private bool AsServer => this is ProviderServer<TKey, TMessage>;	// className is ProviderServer return true

		// ----- Constructors
		public ProviderBase()
		{
		}

		public ProviderBase( HostAddress host )
		{
			// Copying the host means later changes to the caller's HostAddress do not change the
			// endpoint used by the build.
			Host = host.Clone();
		}
		~ProviderBase()
		{
			// Releases the container when the object is collected. A second Dispose does nothing,
			// because Provider is already null.
			Dispose();
		}

		public void Dispose()
		{
			Provider?.Dispose();
			Provider = null;
		}

		// 作成したProviderを稼働させます
		public virtual bool Start()
		{
			// An existing container stops a rebuild, and the false result tells subclasses to skip
			// resolving their services again.
			if ( Provider != null )
				return false;

			BuildServiceProviderTcp();

			return true;
		}

		public void SetTcp( HostAddress host )
		{
			if ( Provider != null )
				return;

			Host = host.Clone();
		}


		/// <summary>
		/// Unhandled pipe errors arrive here. Every error is logged with its type, and a
		/// SocketException also gets its error code logged.
		/// </summary>
		private void ErrorHandler( string sender, Exception e )
		{
			DalraDor.Log( $"MessagePipe [{sender}] : {e.GetType()} : {e.Message}" );

			// Errorの詳細表示
			if ( e is System.Net.Sockets.SocketException socketException )
			{
				SocketExceptionError( sender, socketException );
			}
		}

		private void SocketExceptionError( string sender, System.Net.Sockets.SocketException e )
		{
			DalraDor.Log( $"Error Code : {e.ErrorCode}" );
		}

		// -----Build
		// [[ TCP/IP ]]
		private void BuildServiceProviderTcp()
		{
			// The first callback leaves the MessagePipe options at their defaults, so all setup
			// happens in the second callback, which runs before Build.
			Provider = BuildVContainer( x => { },
				( options, builder ) =>
				{
					var serviceCollection = builder.AsServiceCollection();

					// AsyncListenerまたはAsyncConnectの作成
					var tcpOption = serviceCollection.AddMessagePipeTcpInterprocess( Host.Address, Host.Port, x =>
				 {
					 x.UnhandledErrorHandler = ErrorHandler;
					 x.InstanceLifetime = InstanceLifetime.Scoped;
					 x.HostAsServer = AsServer;
					 // The serializer uses StaticCompositeResolver, so message types must be
					 // registered with that resolver before messages are sent.
					 var messagePackSerializerOptions = MessagePackSerializerOptions.Standard.WithResolver( StaticCompositeResolver.Instance );
					 x.MessagePackSerializerOptions = messagePackSerializerOptions;
				 } );


					// 内容はKeyの型とValueの型で管理される＝そのためのPipeにTKeyとTMessageを指定している
					serviceCollection.RegisterTcpInterprocessMessageBroker<TKey, TMessage>( tcpOption );
				} );
		}

		private IObjectResolver BuildVContainer( Action<MessagePipeOptions> configure, Action<MessagePipeOptions, ContainerBuilder> use )
		{
			var builder = new ContainerBuilder();
			var options = builder.RegisterMessagePipe( configure );

			use( options, builder );

			return builder.Build();
		}

		private IObjectResolver BuildVContainer( Action<MessagePipeOptions, ContainerBuilder> use )
		{
			var builder = new ContainerBuilder();
			var options = builder.RegisterMessagePipe();

			use( options, builder );

			return builder.Build();
		}

	}
}
