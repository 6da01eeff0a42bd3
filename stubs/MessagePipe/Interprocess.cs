// Stand-in for MessagePipe.Interprocess (TCP) of Cysharp MessagePipe 1.7, which NuGet here does not
// serve; the names are the pre-1.8 ones the project calls (AddMessagePipeTcpInterprocess,
// RegisterTcpInterprocessMessageBroker). Key and message are serialized with the real MessagePack.
// The host side (HostAsServer) listens on Host:Port from the first subscribe on; the other side
// connects on first use. Each frame: int32 length, int32 key length, key bytes, message bytes.
// Received messages go to the subscribers whose serialized key matches.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using MessagePack;
using MessagePipe.Interprocess;
using VContainer;

namespace MessagePipe.Interprocess
{
	public class MessagePipeInterprocessOptions
	{
		public MessagePackSerializerOptions MessagePackSerializerOptions { get; set; } = MessagePackSerializerOptions.Standard;
		public InstanceLifetime InstanceLifetime { get; set; } = InstanceLifetime.Singleton;
		public Action<string, Exception> UnhandledErrorHandler { get; set; }
	}

	public sealed class MessagePipeInterprocessTcpOptions : MessagePipeInterprocessOptions
	{
		public string Host { get; }
		public int Port { get; }
		public bool HostAsServer { get; set; }

		public MessagePipeInterprocessTcpOptions(string host, int port)
		{
			Host = host;
			Port = port;
		}
	}

	internal sealed class TcpWorker : IDisposable
	{
		sealed class Peer
		{
			public readonly TcpClient Client;
			public readonly NetworkStream Stream;
			public readonly SemaphoreSlim SendGate = new SemaphoreSlim(1, 1);
			public Peer(TcpClient client) { Client = client; Stream = client.GetStream(); }
		}

		sealed class Subscription : IUniTaskAsyncDisposable
		{
			readonly TcpWorker worker;
			public readonly byte[] Key;
			public readonly Action<ReadOnlyMemory<byte>> OnMessage;
			public Subscription(TcpWorker worker, byte[] key, Action<ReadOnlyMemory<byte>> onMessage) { this.worker = worker; Key = key; OnMessage = onMessage; }
			public UniTask DisposeAsync()
			{
				lock (worker.subscriptions) worker.subscriptions.Remove(this);
				return default;
			}
		}

		readonly MessagePipeInterprocessTcpOptions options;
		readonly CancellationTokenSource disposing = new CancellationTokenSource();
		readonly SemaphoreSlim connectGate = new SemaphoreSlim(1, 1);
		readonly List<Peer> peers = new List<Peer>();
		readonly List<Subscription> subscriptions = new List<Subscription>();
		TcpListener listener;

		public TcpWorker(MessagePipeInterprocessTcpOptions options) { this.options = options; }

		public async Task PublishAsync<TKey, TMessage>(TKey key, TMessage message, CancellationToken cancellationToken)
		{
			var serializer = options.MessagePackSerializerOptions;
			var keyBytes = MessagePackSerializer.Serialize(key, serializer, cancellationToken);
			var messageBytes = MessagePackSerializer.Serialize(message, serializer, cancellationToken);
			var frame = new byte[8 + keyBytes.Length + messageBytes.Length];
			BinaryPrimitives.WriteInt32LittleEndian(frame, frame.Length - 4);
			BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), keyBytes.Length);
			keyBytes.CopyTo(frame, 8);
			messageBytes.CopyTo(frame, 8 + keyBytes.Length);

			// The host side sends to every connected peer; the other side to its one connection.
			if (!options.HostAsServer) await ConnectAsync(cancellationToken);
			Peer[] targets;
			lock (peers) targets = peers.ToArray();
			foreach (var peer in targets)
			{
				await peer.SendGate.WaitAsync(cancellationToken);
				try
				{
					await peer.Stream.WriteAsync(frame, cancellationToken);
				}
				catch
				{
					// A half-written frame leaves the stream unusable.
					Drop(peer);
					throw;
				}
				finally
				{
					peer.SendGate.Release();
				}
			}
		}

		public async Task<IUniTaskAsyncDisposable> SubscribeAsync<TKey, TMessage>(TKey key, IMessageHandler<TMessage> handler, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var serializer = options.MessagePackSerializerOptions;
			var subscription = new Subscription(this, MessagePackSerializer.Serialize(key, serializer, cancellationToken),
				bytes => handler.Handle(MessagePackSerializer.Deserialize<TMessage>(bytes, serializer)));
			lock (subscriptions) subscriptions.Add(subscription);
			if (options.HostAsServer) Listen();
			else await ConnectAsync(cancellationToken);
			return subscription;
		}

		void Listen()
		{
			TcpListener started;
			lock (peers)
			{
				if (listener != null) return;
				ObjectDisposedException.ThrowIf(disposing.IsCancellationRequested, this);
				var address = IPAddress.TryParse(options.Host, out var ip) ? ip : Dns.GetHostAddresses(options.Host)[0];
				started = new TcpListener(address, options.Port);
				started.Start();
				listener = started;
			}
			_ = AcceptLoop(started);
		}

		async Task AcceptLoop(TcpListener from)
		{
			try
			{
				while (true) AddPeer(await from.AcceptTcpClientAsync(disposing.Token));
			}
			catch (Exception e)
			{
				Report("socket-accept error", e);
			}
		}

		async Task ConnectAsync(CancellationToken cancellationToken)
		{
			await connectGate.WaitAsync(cancellationToken);
			try
			{
				lock (peers) if (peers.Count != 0) return;
				var client = new TcpClient();
				try
				{
					await client.ConnectAsync(options.Host, options.Port, cancellationToken);
				}
				catch
				{
					client.Dispose();
					throw;
				}
				AddPeer(client);
			}
			finally
			{
				connectGate.Release();
			}
		}

		void AddPeer(TcpClient client)
		{
			client.NoDelay = true;
			var peer = new Peer(client);
			lock (peers)
			{
				if (disposing.IsCancellationRequested)
				{
					client.Dispose();
					return;
				}
				peers.Add(peer);
			}
			_ = ReceiveLoop(peer);
		}

		async Task ReceiveLoop(Peer peer)
		{
			var head = new byte[4];
			try
			{
				while (await peer.Stream.ReadAtLeastAsync(head, 4, false, disposing.Token) == 4)
				{
					var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
					await peer.Stream.ReadExactlyAsync(body, disposing.Token);
					Dispatch(body);
				}
			}
			catch (Exception e)
			{
				Report("socket-receive error", e);
			}
			finally
			{
				Drop(peer);
			}
		}

		void Dispatch(byte[] body)
		{
			var keyLength = BinaryPrimitives.ReadInt32LittleEndian(body);
			var key = body.AsSpan(4, keyLength);
			var message = new ReadOnlyMemory<byte>(body, 4 + keyLength, body.Length - 4 - keyLength);
			Subscription[] targets;
			lock (subscriptions) targets = subscriptions.ToArray();
			foreach (var subscription in targets)
			{
				if (!key.SequenceEqual(subscription.Key)) continue;
				try
				{
					subscription.OnMessage(message);
				}
				catch (Exception e)
				{
					Report("subscribe handler error", e);
				}
			}
		}

		void Report(string message, Exception e)
		{
			if (!disposing.IsCancellationRequested) options.UnhandledErrorHandler?.Invoke(message, e);
		}

		void Drop(Peer peer)
		{
			lock (peers) peers.Remove(peer);
			peer.Client.Dispose();
		}

		public void Dispose()
		{
			Peer[] closing;
			lock (peers)
			{
				if (disposing.IsCancellationRequested) return;
				disposing.Cancel();
				listener?.Stop();
				closing = peers.ToArray();
				peers.Clear();
			}
			foreach (var peer in closing) peer.Client.Dispose();
			lock (subscriptions) subscriptions.Clear();
		}
	}

	internal sealed class TcpDistributedPublisher<TKey, TMessage> : IDistributedPublisher<TKey, TMessage>
	{
		readonly TcpWorker worker;
		public TcpDistributedPublisher(TcpWorker worker) { this.worker = worker; }
		public UniTask PublishAsync(TKey key, TMessage message, CancellationToken cancellationToken = default)
			=> worker.PublishAsync(key, message, cancellationToken).AsUniTask();
	}

	internal sealed class TcpDistributedSubscriber<TKey, TMessage> : IDistributedSubscriber<TKey, TMessage>
	{
		readonly TcpWorker worker;
		public TcpDistributedSubscriber(TcpWorker worker) { this.worker = worker; }
		public UniTask<IUniTaskAsyncDisposable> SubscribeAsync(TKey key, IMessageHandler<TMessage> handler, CancellationToken cancellationToken = default)
			=> worker.SubscribeAsync(key, handler, cancellationToken).AsUniTask();
	}
}

namespace MessagePipe
{
	public static class ServiceCollectionInterprocessExtensions
	{
		/// <summary>
		/// Unlike the library's extension, this one accepts only the collection made by
		/// AsServiceCollection, and any other IServiceCollection fails the cast.
		/// </summary>
		public static MessagePipeInterprocessTcpOptions AddMessagePipeTcpInterprocess(this IServiceCollection services, string host, int port, Action<MessagePipeInterprocessTcpOptions> configure)
		{
			var options = new MessagePipeInterprocessTcpOptions(host, port);
			configure(options);
			((ContainerBuilderServiceCollection)services).Add(typeof(TcpWorker), _ => new TcpWorker(options), options.InstanceLifetime);
			return options;
		}

		public static void RegisterTcpInterprocessMessageBroker<TKey, TMessage>(this IServiceCollection services, MessagePipeInterprocessOptions options)
		{
			var collection = (ContainerBuilderServiceCollection)services;
			collection.Add(typeof(IDistributedPublisher<TKey, TMessage>), r => new TcpDistributedPublisher<TKey, TMessage>((TcpWorker)r.Resolve(typeof(TcpWorker))), options.InstanceLifetime);
			collection.Add(typeof(IDistributedSubscriber<TKey, TMessage>), r => new TcpDistributedSubscriber<TKey, TMessage>((TcpWorker)r.Resolve(typeof(TcpWorker))), options.InstanceLifetime);
		}
	}
}
