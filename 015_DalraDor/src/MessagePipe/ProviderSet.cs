/*
 * Pairs a hosting server provider, which receives messages, with a client provider, which sends
 * them. SetMyPort and SetTargetPort create their provider only on the first call and ignore any
 * later host. Subscribe calls go to Server and publish calls go to Client, so each needs its
 * setter called first.
 */
using MessagePipe;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalraDor.MessagePipe
{
	/// <summary>
	/// ProviderのServerとClientを管理するクラスです
	/// </summary>
	public class ProviderSet<TKey, TMessage>
	{
		public ProviderServer<TKey, TMessage> Server { get; private set; }
		public ProviderClient<TKey, TMessage> Client { get; private set; }

		/// <summary>
		/// The publish timeout in milliseconds, so a send that has not finished after 2000 ms is
		/// cancelled.
		/// </summary>
		private int timeoutMiliSecconds = 2000;

		public ProviderSet()
		{
		}

		public void SetMyPort( MessagePackShare.HostAddress host )
		{
			if ( Server == null )
			{
				Server = new ProviderServer<TKey, TMessage>( host );
			}
		}

		public void SetTargetPort( MessagePackShare.HostAddress host )
		{
			if ( Client == null )
			{
				Client = new ProviderClient<TKey, TMessage>( host );
			}
		}

		public async Task PublishAsync( TKey key, TMessage message )
		{
			try
			{
				// Each publish gets a new timeout token. A cancelled publish is swallowed, so the
				// caller sees no error and cannot tell that the message was not sent.
				var tokenSource = CreateCancellationToken();
				await Client.PublishAsync( key, message, tokenSource );
			}
			catch ( TaskCanceledException )
			{
			}

		}

		public async Task SubscribeAsync( TKey key, IMessageHandler<TMessage> handler )
		{
			await Server.SubscribeAsync( key, handler );
		}

		public async Task SubscribeAsync( TKey key, Action<TMessage> handler )
		{
			await Server.SubscribeAsync( key, handler );
		}

		private CancellationToken CreateCancellationToken()
		{
			var tokenSource = new CancellationTokenSource( timeoutMiliSecconds );

			return tokenSource.Token;
		}
	}
}
