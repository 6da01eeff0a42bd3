/*
 * Once started, resolves a distributed publisher from the container and passes PublishAsync calls
 * to it. The host constructor starts at once. After the parameterless constructor, the caller must
 * call SetTcp and then Start, and Start must succeed before anything is published.
 */
using DalraDor.MessagePackShare;
using MessagePipe;
using System.Threading;
using System.Threading.Tasks;
using VContainer;

namespace DalraDor.MessagePipe
{
	public class ProviderClient<TKey, TMessage> : ProviderBase<TKey, TMessage>
	{
		public IDistributedPublisher<TKey, TMessage> Publisher { get; private set; }

		public ProviderClient() : base()
		{
		}

		public ProviderClient(HostAddress host) : base( host )
		{
			Start();
		}

		public override bool Start()
		{
			if ( !base.Start() )
				return false;

			// This runs only after a fresh build, so Publisher and Provider always come from the
			// same container.
			Publisher = Provider.Resolve<IDistributedPublisher<TKey, TMessage>>();

			return true;
		}

		public async Task PublishAsync( TKey key, TMessage message, CancellationToken token = default )
		{
			await Publisher.PublishAsync( key, message, token );
		}
	}
}
