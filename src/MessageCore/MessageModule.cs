// The client's network framework: a named module that handles messages by name on the caller's thread.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MessageCore
{
    public delegate void MessageHandler(IncomingMessage _message);

    public class MessageFrame
    {
        public string Name;
        public byte[] Data;
    }

    public class IncomingMessage
    {
        public MessageFrame Message;
        public string SessionId;

        public string Name
        {
            get { return Message.Name; }
        }
    }

    /// <summary>
    /// Handlers are keyed by message name; Enqueue may run on any thread, while handlers run only
    /// inside ProcessMessages.
    /// </summary>
    public class MessageModule
    {
        protected MessageSystem messageSystem;

        private readonly ConcurrentDictionary<string, MessageHandler> handlers = new ConcurrentDictionary<string, MessageHandler>();
        private readonly ConcurrentQueue<QueuedEvent> queue = new ConcurrentQueue<QueuedEvent>();

        public string ModuleName { get; private set; }
        public List<string> Namespaces { get; private set; }

        public MessageModule(MessageSystem _messageSystem, string _moduleName, List<string> _namespaces)
        {
            messageSystem = _messageSystem;
            ModuleName = _moduleName;
            // A copy, so later changes to the caller's list don't reach the module.
            Namespaces = _namespaces != null ? new List<string>(_namespaces) : new List<string>();
        }

        public void RegisterHandler(string _messageName, MessageHandler _handler)
        {
            // Registering the same name again replaces the earlier handler.
            handlers[_messageName] = _handler;
        }

        public bool HandlesMessage(string _messageName)
        {
            return handlers.ContainsKey(_messageName);
        }

        // Runs the queued connection events and message handlers on the calling thread, in arrival order.
        public void ProcessMessages()
        {
            QueuedEvent ev;
            // Drains the queue, so events added while it runs are handled in the same call.
            while (queue.TryDequeue(out ev))
            {
                // Events of a connection closed locally are dropped, even those queued before it
                // closed.
                if (ev.Link.ClosedLocally)
                {
                    continue;
                }
                switch (ev.Kind)
                {
                    case EventKind.Connect:
                        OnModuleConnect(ev.Link.SessionId, ev.PeerModule);
                        break;
                    case EventKind.Disconnect:
                        OnModuleDisconnect(ev.Link.SessionId, ev.PeerModule);
                        break;
                    default:
                        MessageHandler handler;
                        // Messages with no registered handler are dropped without notice.
                        if (handlers.TryGetValue(ev.Message.Message.Name, out handler))
                        {
                            handler(ev.Message);
                        }
                        break;
                }
            }
        }

        protected virtual void OnModuleConnect(string _sessionId, string _moduleName)
        {
        }

        protected virtual void OnModuleDisconnect(string _sessionId, string _moduleName)
        {
        }

        internal void Enqueue(QueuedEvent _event)
        {
            queue.Enqueue(_event);
        }
    }

    internal enum EventKind
    {
        Message,
        Connect,
        Disconnect,
    }

    internal class QueuedEvent
    {
        public EventKind Kind;
        public Connection Link;
        public string PeerModule;
        public IncomingMessage Message;
    }
}
