using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MessageCore;
using ChatMessage = ShardsMessages.ClientToRegion.ChatMessage;

namespace Client.Tests
{
    // A server's side of the client's link on loopback, made of the client's own MessageCore: a "login" or
    // "gameplay" module on a free port that records the messages named and sends messages to the client.
    internal sealed class LoopbackPeer : MessageModule, IDisposable
    {
        public readonly ConcurrentQueue<IncomingMessage> Received = new ConcurrentQueue<IncomingMessage>();
        public readonly RemoteMessageProcessor Listener;
        public int Connects;
        public string Session;

        /// <summary>
        /// A server-side message module on loopback, built on its own MessageSystem so it runs
        /// apart from the client's.
        /// </summary>
        public LoopbackPeer(string _module, params string[] _record) : base(new MessageSystem(), _module, null)
        {
            messageSystem.RegisterModule(this);
            foreach (string name in _record)
            {
                // Only the names passed in _record are queued; any other incoming message is not
                // recorded.
                RegisterHandler(name, m => Received.Enqueue(m));
            }
            // Port 0 lets the operating system pick a free port; Port and Address read back the
            // port actually bound.
            Listener = RemoteMessageProcessor.InstantiateServer(messageSystem, _module, 0);
        }

        public int Port => Listener.Port;
        public string Address => "127.0.0.1:" + Port;
        public List<string> Chat => All<ChatMessage>(ChatMessage.MessageName).Select(c => c.ChatString).ToList();

        protected override void OnModuleConnect(string _sessionId, string _moduleName)
        {
            // Counts every connect, so a reconnect shows as 2; Session keeps only the latest
            // session id.
            Connects++;
            Session = _sessionId;
        }

        public T Read<T>(IncomingMessage _message) => messageSystem.DeserializeData<T>(_message.Message.Data);

        public List<T> All<T>(string _name) => Received.Where(m => m.Name == _name).Select(Read<T>).ToList();

        public int Count(string _name) => Received.Count(m => m.Name == _name);

        public void Send(string _name, object _message) => messageSystem.SerializeAndSendMessage(_name, _message);

        public void SendTo(string _session, string _name, object _message) => messageSystem.SerializeAndSendMessageTo(_session, _name, _message);

        /// <summary>
        /// Shuts down the whole message system, the listener included.
        /// </summary>
        public void Dispose() => messageSystem.Shutdown();
    }
}
