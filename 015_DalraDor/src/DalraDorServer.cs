/*
 * Hosts a network connection that exchanges ParamObject messages. The constructor runs the
 * MessagePack setup, and Start opens the host connection, creates a DevelopRequest on it and
 * subscribes a handler. The handler passes each incoming message to DevelopRequest and then logs
 * it. Publish, End, IsConnectClient and RequestCommand all use the connection, so Start has to run
 * first, and Dispose releases the connection.
 */
using System;
using System.Threading.Tasks;
using MessagePipe;
using UnityEngine;
using MessagePack;
using MessagePack.Resolvers;
using DalraDor.MessagePackShare;
using DalraDor.MessagePipe;

namespace DalraDor
{
    public class DalraDorServer : IDisposable
    {
        //-------------------
        private Connection<ParamObject> connection;
        /// <summary>
        /// Task returned by SubscribeAsync. It is kept but never awaited here.
        /// </summary>
        private Task SubscribeTask;
        private string messageKey = "dalrador";

        /// <summary>
        /// Shares the same connection, so the commands it handles and the replies it sends go over
        /// this host.
        /// </summary>
        private DevelopRequest developRequest;
        //-------------------
        public DalraDorServer()
        {
            // Setup for MessagePack and MessagePipe. must.
            MessagePackStartup.Initialize();
        }
        //-------------------
        public void Dispose()
        {
            // The field is nulled after disposing, so a second Dispose call does nothing.
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }
        //-------------------
        public void Start()
        {
            // The server listens on port 38222 under the name "DalraDor". Dispose closes this
            // connection.
            HostAddress hostAddress = new HostAddress(38222)
            {
                Name = "DalraDor"
            };
            connection = new Connection<ParamObject>(hostAddress);
            developRequest = new DevelopRequest(connection);

            // Start subscribe
            SubscribeTask = connection.SubscribeAsync(SubscribeHandler);

            Log("Start");
        }
        //-------------------
        public void End()
        {
            // Waits synchronously on each CloseConnection, so the caller is blocked until every
            // client key has been closed.
            foreach (var key in connection.ClientKeys)
            {
                connection.CloseConnection(key).Wait();
            }
        }

        //-------------------
        public bool IsConnectClient(string clientName)
        {
            return connection.ContainClient(clientName);
        }

        //-------------------
        private void InitializeMessagePack()
        {
            // add resolver to standard resolver.
            StaticCompositeResolver.Instance.Register(
                GeneratedResolver.Instance,
                StandardResolver.Instance
            );

            // set default MessagePackSerializerOptions to use above StaticCompositeResolver.
            MessagePackSerializer.DefaultOptions = MessagePackSerializerOptions.Standard.WithResolver(StaticCompositeResolver.Instance);
        }
        //-------------------
        public void Publish(string clientName, ParamObject data)
        {
            connection.Publish(clientName, data);
        }
        //-------------------
        public void RequestCommand(ParamObject data)
        {
            developRequest.RequestCommand(data);
        }
        //-------------------
        void Log(string msg)
        {
            Debug.Log("[Server] " + msg);
        }
        //-------------------
        void SubscribeHandler(ParamObject data)
        {
            string address = "    ";
            // The four spaces stand in for the address when Tag is not a HostAddress.
            if (data.Tag is HostAddress hostAddress)
            {
                address = "[" + hostAddress.ToString() + "] ";
            }
            string addr = string.IsNullOrEmpty(data.Sender) ? "" : data.Sender + " -> ";
            string req;
            switch (connection.requestResult)
            {
                case RequestResult.OK:
                    req = " : OK";
                    break;
                case RequestResult.Error:
                    req = " : Error";
                    break;
                default:
                    req = "";
                    break;
            }
            // Example: no HostAddress tag, Sender "a", Command "Project", Param "x" and an OK
            // result give "    a -> Project.x : OK". The result reflects the connection's
            // requestResult at the moment of logging.
            string message = address + addr + data.Command + "." + data.Param + req;

            // The message is forwarded before it is logged.
            developRequest.RequestCommand(data);

            Log(message);
        }
        //-------------------
        void Command(ParamObject request)
        {
            // Only "Project" is answered: a clone tagged "Return" is sent back to the sender.
            if (request.Command == "Project")
            {
                ParamObject result = request.Clone();
                result.Tag = "Return";
                connection.Publish(request.Sender, result);
            }
        }
    }
}
