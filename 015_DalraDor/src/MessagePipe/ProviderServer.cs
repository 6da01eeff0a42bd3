/*
 * Adds a distributed subscriber to the client provider, so one instance can both publish and
 * subscribe. Because it is a ProviderServer, the build makes the TCP broker host. The host
 * constructor starts it through the client constructor's virtual Start call.
 */
using DalraDor.MessagePackShare;
using MessagePipe;
using System;
using System.Threading;
using System.Threading.Tasks;
using VContainer;

namespace DalraDor.MessagePipe
{
	public class ProviderServer<TKey, TMessage> : ProviderClient<TKey, TMessage>
	{
		public IDistributedSubscriber<TKey, TMessage> Subscriber { get; private set; }

		public ProviderServer() : base()
		{
		}

		public ProviderServer(HostAddress host) : base( host )
		{
		}

		public override bool Start()
		{
			if ( !base.Start() )
				return false;

			try
			{
				// The container and publisher already exist at this point. A failure to resolve
				// the subscriber returns false while the container stays built.
				Subscriber = Provider.Resolve<IDistributedSubscriber<TKey, TMessage>>();
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}

		public async Task SubscribeAsync( TKey key, IMessageHandler<TMessage> handler,
							CancellationToken token = default )
		{
			await Subscriber.SubscribeAsync( key, handler, token );
		}

		public async Task SubscribeAsync( TKey key, Action<TMessage> handler,
							CancellationToken token = default )
		{
			await Subscriber.SubscribeAsync( key, handler, token );
		}
	}
}
