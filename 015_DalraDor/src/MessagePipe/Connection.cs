/*
 * Links one named endpoint to a set of named peers. It keeps an optional ProviderServer for
 * receiving and a dictionary of ProviderClient senders keyed by peer name. Peers join through a
 * handshake of ParamObject messages whose Command is "Connect", whose Param is "Request",
 * "Response" or "Close", and whose Tag carries the sender's HostAddress. Outgoing messages go
 * through PublishAsync, which stamps the sender and turns Tag into bytes. SubscribeAsync reverses
 * that for incoming messages, applies connect commands, hands replies to pending PublishRequest
 * callbacks and passes the rest to the caller's handler. Both paths overwrite the shared
 * requestResult, and Server must be set before any handshake because each one reads Server.Host.
 */
using DalraDor.MessagePackShare;
using MessagePack;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DalraDor.MessagePipe
{
    public class Connection<TMessage> : IDisposable
    {
        /// <summary>
        /// Receives messages published under this connection's Name; SetMyHost creates it only
        /// once.
        /// </summary>
        ProviderServer<string, ParamObject> Server;
        /// <summary>
        /// One value serves both as the lifetime of every cancellation token and as the wait before
        /// a PublishRequest reply counts as timed out.
        /// </summary>
        int timeoutMiliSecconds = 2000;

        public string Name { get; private set; }

        /// <summary>
        /// Holds the outcome of the last handshake step or request, whichever ran most recently on
        /// either the receive path or the request path.
        /// </summary>
        public RequestResult requestResult { get; private set; }

        /// <summary>
        /// Returns a copy, so later adds or removes don't change a list the caller is enumerating.
        /// </summary>
        public ICollection<string> ClientKeys { get { return new List<string>(Clients.Keys); } }

        Dictionary<string, ProviderClient<string, ParamObject>> Clients = new Dictionary<string, ProviderClient<string, ParamObject>>();

        /// <summary>
        /// Pending outgoing handshakes keyed by the target HostAddress string; an entry is removed
        /// on a matching Response or when sending the Request fails.
        /// </summary>
        Dictionary<string, ConnectionRequest> ConnectionRequests = new Dictionary<string, ConnectionRequest>();

        /// <summary>
        /// Requests awaiting a reply, keyed by ParamObject.Hash; EndRequest removes an entry on the
        /// reply or on timeout, whichever comes first.
        /// </summary>
        Dictionary<int, ParamRequest> PublishRequests = new Dictionary<int, ParamRequest>();

        CancellationToken SubscribeCancellationToken;

        public Connection(string providerName)
        {
            Name = providerName;
        }

        public Connection(HostAddress host)
        {
            Name = host.Name;
            SetMyHost(host);
        }

        public void Dispose()
        {
            Close();
        }

        public bool ContainClient(string clientName)
        {
            return Clients.ContainsKey(clientName);
        }

        public bool TryGetClient(string clientName, out ProviderClient<string, ParamObject> client)
        {
            if (Clients.TryGetValue(clientName, out client))
            {
                return true;
            }
            else
            {
                client = null;
                return false;
            }
        }

        /// <summary>
        /// Linear scan that compares HostAddress strings and returns the first client whose host
        /// matches.
        /// </summary>
        public bool TryGetClient(HostAddress host, out ProviderClient<string, ParamObject> client)
        {
            var baseHost = host.ToString();
            foreach (var item in Clients.Values)
            {
                if (item.Host.ToString() == baseHost)
                {
                    client = item;
                    return true;
                }
            }
            client = null;
            return false;
        }

        /// <summary>
        /// Later calls do nothing. The given host's Name is overwritten with this connection's
        /// Name, so the peer's ProviderClient topic (Host.Name) equals the Name this server
        /// subscribes under.
        /// </summary>
        public void SetMyHost(HostAddress host)
        {
            if (Server == null)
            {
                host.Name = Name;
                Server = new ProviderServer<string, ParamObject>(host);
            }
        }

        bool RemoveClient(string name)
        {
            ProviderClient<string, ParamObject> client;
            if (!Clients.TryGetValue(name, out client))
            {
                return false;
            }
            {
                Clients.Remove(name);
                client.Dispose();
                return true;
            }
        }

        public void Close()
        {
            // Keys are copied first because CloseConnection removes entries from Clients.
            var names = new List<string>(Clients.Keys);
            foreach (var name in names)
            {
                CloseConnection(name);
            }
            Server?.Dispose();
            Server = null;
        }

        /// <summary>
        /// Sends a "Close" notice carrying this server's host, so the peer's CloseConnect drops the
        /// client it stored under this Name. The finally block removes the local client even when
        /// the publish throws.
        /// </summary>
        public async Task CloseConnection(string name)
        {
            ProviderClient<string, ParamObject> client;
            if (!Clients.TryGetValue(name, out client))
            {
                return;
            }

            var data = new ParamObject(Name)
            {
                Command = "Connect",
                Param = "Close",
                Tag = Server.Host
            };

            try
            {
                await PublishAsync(client, data);
            }
            finally
            {
                RemoveClient(name);
            }
        }

        /// <summary>
        /// Returns false and calls callback(false) at once when the name is already a client, the
        /// host already belongs to a client, or a request for the same key is pending. Otherwise it
        /// stores the client before any reply arrives and sends "Request". The callback later fires
        /// from CompleteConnect or from PublishConnectionRequestAsync.
        /// </summary>
        public bool RequestConnection(string name, HostAddress host, Action<bool> callback)
        {
            ProviderClient<string, ParamObject> client;
            if (!Clients.ContainsKey(name) && !TryGetClient(host, out client))
            {
                // The name is set before the key is taken. CompleteConnect looks the request up by
                // the responder's own Server.Host string, so the key matches only when this
                // address and name equal what the peer's server reports.
                host.Name = name;
                var key = host.ToString();
                ConnectionRequest request;
                if (!ConnectionRequests.TryGetValue(key, out request))
                {
                    client = new ProviderClient<string, ParamObject>(host);
                    Clients[name] = client;

                    request = new ConnectionRequest(host, callback);
                    ConnectionRequests.Add(key, request);
                    var data = new ParamObject(name)
                    {
                        Command = "Connect",
                        Param = "Request",
                        Tag = Server.Host,
                    };
                    // Not awaited, so true is returned right after sending starts; a failed send
                    // is rolled back inside PublishConnectionRequestAsync.
                    PublishConnectionRequestAsync(name, key, client, data);
                    return true;
                }
            }
            callback(false);
            return false;
        }

        /// <summary>
        /// On a send exception it drops the pending request and its client, then reports false. The
        /// lookup guard skips this when a Response has already completed the request.
        /// </summary>
        async Task PublishConnectionRequestAsync(string name, string key, ProviderClient<string, ParamObject> client, ParamObject data)
        {
            try
            {
                await PublishAsync(client, data);
            }
            catch (Exception)
            {
                ConnectionRequest request;
                if (ConnectionRequests.TryGetValue(key, out request))
                {
                    ConnectionRequests.Remove(key);
                    RemoveClient(name);
                    request.Callback(false);
                }
            }
        }

        public void Publish(string clientName, ParamObject paramObject)
        {
            PublishAsync(clientName, paramObject);
        }

        public async Task PublishAsync(string clientName, ParamObject paramObject)
        {
            ProviderClient<string, ParamObject> client;
            if (!Clients.TryGetValue(clientName, out client))
            {
                return;
            }
            await PublishAsync(client, paramObject);
        }

        /// <summary>
        /// Order matters: sender first, then Tag serialization into tag bytes, then a publish that
        /// cancels after timeoutMiliSecconds. The topic is the peer name, which the peer subscribes
        /// under.
        /// </summary>
        public async Task PublishAsync(ProviderClient<string, ParamObject> client, ParamObject paramObject)
        {
            paramObject.SetSender(Name);
            OnBeforeSerialize(paramObject);
            var token = CreateCancellationToken();
            await client.PublishAsync(client.Host.Name, paramObject, token);
        }

        /// <summary>
        /// Returns at once without a server. The subscription token comes from
        /// CreateCancellationToken, so it cancels after timeoutMiliSecconds.
        /// </summary>
        public async Task SubscribeAsync(Action<ParamObject> handler)
        {
            if (Server == null)
            {
                return;
            }
            SubscribeCancellationToken = CreateCancellationToken();
            // For each message, Tag is rebuilt first and connect commands are applied next. If the
            // Hash matches a pending request, only that request's callback sees the message;
            // otherwise the handler does, and that includes Connect messages.
            await Server.SubscribeAsync(Name, paramObject => {
                OnAfterSerialize(paramObject);
                requestResult = RequestResult.None;

                var resultString = CheckConnectionCommand(paramObject);
                if (resultString != null)
                {
                    // Error is the default for a Connect message; the command handlers raise it to
                    // OK only when they act, so an ignored or duplicate command leaves Error.
                    requestResult = RequestResult.Error;
                    if (resultString == "Connect")
                    {
                        CommandConnect(paramObject);
                    }
                }

                if (EndRequest(paramObject.Hash, paramObject))
                {
                    return;
                }

                handler(paramObject);
            }, SubscribeCancellationToken);
        }

        /// <summary>
        /// Zero counts as "no hash", so the hash is regenerated until it is non-zero and not
        /// already pending.
        /// </summary>
        void AddRequest(ParamObject data, Action<ParamObject> callback)
        {
            while (data.Hash == 0 || PublishRequests.ContainsKey(data.Hash))
            {
                data.ResetHash();
            }

            var request = new ParamRequest(callback);
            PublishRequests[data.Hash] = request;
        }

        /// <summary>
        /// Passing null from the timeout path gives the callback null; whichever of reply or
        /// timeout comes second finds no entry and returns false.
        /// </summary>
        bool EndRequest(int hash, ParamObject result)
        {
            ParamRequest request;
            if (!PublishRequests.TryGetValue(hash, out request))
            {
                return false;
            }
            PublishRequests.Remove(hash);

            request.Callback(result);
            return true;
        }

        /// <summary>
        /// Requests always go to the peer named "DalraDor"; without that client the callback
        /// receives null at once.
        /// </summary>
        public void PublishRequest(ParamObject paramObject, Action<ParamObject> callback)
        {
            PublishRequestAsync("DalraDor", paramObject, callback);
        }

        /// <summary>
        /// Without the client it reports Error and null at once. Otherwise it waits the full
        /// timeout whatever happens. For example, a reply at 500 ms is delivered by SubscribeAsync;
        /// at 2000 ms EndRequest finds nothing, so the result becomes OK. With no reply, the
        /// callback gets null and the result stays Timeout.
        /// </summary>
        async Task PublishRequestAsync(string clientName, ParamObject paramObject, Action<ParamObject> callback)
        {
            ProviderClient<string, ParamObject> client;
            if (!Clients.TryGetValue(clientName, out client))
            {
                requestResult = RequestResult.Error;
                callback(null);
                return;
            }

            AddRequest(paramObject, callback);

            await PublishAsync(client, paramObject);

            await Task.Delay(timeoutMiliSecconds);
            requestResult = RequestResult.Timeout;

            if (EndRequest(paramObject.Hash, null))
            {
                return;
            }

            requestResult = RequestResult.OK;
        }
        
        CancellationToken CreateCancellationToken()
        {
            return new CancellationTokenSource(timeoutMiliSecconds).Token;
        }

        string CheckConnectionCommand(ParamObject data)
        {
            if (data.Command == "Connect")
            {
                return data.Command;
            }
            return null;
        }

        void CommandConnect(ParamObject data)
        {
            var command = data.Param;
            switch (command)
            {
                case "Request":
                    AddClientFromRequest(data);
                    break;
                case "Response":
                    CompleteConnect(data);
                    break;
                case "Close":
                    CloseConnect(data);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Responder side of the handshake. It stores a client for the requester's host under that
        /// host's Name and answers with "Response" carrying this server's host. A missing host, a
        /// missing name or an existing client means no reply is sent.
        /// </summary>
        void AddClientFromRequest(ParamObject data)
        {
            var host = data.Tag as HostAddress;
            if (host == null || host.Name == null || Clients.ContainsKey(host.Name))
            {
                return;
            }

            var client = new ProviderClient<string, ParamObject>(host);
            Clients[host.Name] = client;

            var response = new ParamObject(Name)
            {
                Command = "Connect",
                Param = "Response",
                Tag = Server.Host
            };
            response.SetHash(data);
            PublishAsync(client, response);
            requestResult = RequestResult.OK;
        }

        /// <summary>
        /// Requester side: the responder's host string has to equal the key RequestConnection
        /// stored for the callback to run with true.
        /// </summary>
        void CompleteConnect(ParamObject data)
        {
            var host = data.Tag as HostAddress;
            if (host != null)
            {
                var key = host.ToString();
                ConnectionRequest request;
                if (ConnectionRequests.TryGetValue(key, out request))
                {
                    request.Callback(true);
                    ConnectionRequests.Remove(key);
                    requestResult = RequestResult.OK;
                }
            }
        }

        /// <summary>
        /// The Tag host Name is the peer's Name, because CloseConnection sends Server.Host, whose
        /// name SetMyHost set.
        /// </summary>
        void CloseConnect(ParamObject data)
        {
            var host = data.Tag as HostAddress;
            if (host != null)
            {
                var key = host.Name;
                if (RemoveClient(key))
                {
                    requestResult = RequestResult.OK;
                }
            }
        }
        
        /// <summary>
        /// MessagePack format, used for the string, array and HostAddress tags; the proto variants
        /// below use protobuf-net for VariableSet.
        /// </summary>
        void SerializeTag<T>(ParamObject data)
        {
            data.tag = MessagePackSerializer.Serialize<T>((T)data.Tag);
        }

        void DeserializeTag<T>(ParamObject data)
        {
            data.Tag = MessagePackSerializer.Deserialize<T>(data.tag);
        }

        void SerializeTagProto<T>(ParamObject data)
        {
            using (var st = new MemoryStream())
            {
                Serializer.Serialize(st, (T)data.Tag);
                data.tag = st.ToArray();
            }
        }

        void DeserializeTagProto<T>(ParamObject data)
        {
            using (var st = new MemoryStream(data.tag))
            {
                data.Tag = Serializer.Deserialize<T>(st);
            }
        }

        /// <summary>
        /// Clears old bytes and records the runtime type name, which is null when Tag is null. Only
        /// the five listed types are written to tag; any other Tag gets no bytes.
        /// </summary>
        void OnBeforeSerialize(ParamObject data)
        {
            data.tag = null;
            data.tagType = data.Tag?.GetType().Name;
            switch (data.Tag)
            {
                case string _:
                    SerializeTag<string>(data);
                    break;
                case string[] _:
                    SerializeTag<string[]>(data);
                    break;
                case byte[] _:
                    SerializeTag<byte[]>(data);
                    break;
                case HostAddress _:
                    SerializeTag<HostAddress>(data);
                    break;
                case Value.VariableSet _:
                    SerializeTagProto<Value.VariableSet>(data);
                    break;
            }
        }

        void OnAfterSerialize(ParamObject data)
        {
            // The keys are the Type.Name values written by OnBeforeSerialize: string gives
            // "String" and string[] gives "String[]". An unknown name leaves Tag as received.
            switch (data.tagType)
            {
                case "String":
                    DeserializeTag<string>(data);
                    break;
                case "String[]":
                    DeserializeTag<string[]>(data);
                    break;
                case "Byte[]":
                    DeserializeTag<byte[]>(data);
                    break;
                case "HostAddress":
                    DeserializeTag<HostAddress>(data);
                    break;
                case "VariableSet":
                    DeserializeTagProto<Value.VariableSet>(data);
                    break;
            }
        }
    }


    public class ConnectionRequest
    {
        public HostAddress Host { get; private set; }
        public Action<bool> Callback { get; private set; }
        public ConnectionRequest(HostAddress targetHost, Action<bool> callback)
        {
            // Clones the host so that later changes to the caller's HostAddress don't touch the
            // stored request.
            Host = targetHost.Clone();
            Callback = callback;
        }
    }

    public class ParamRequest
    {
        public Action<ParamObject> Callback { get; private set; }
        public ParamRequest(Action<ParamObject> callback)
        {
            Callback = callback;
        }
    }
}
