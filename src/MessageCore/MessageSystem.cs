// The client's network framework: modules, remote links and the routing of messages by name between them.
using System.Collections.Generic;
using System.Linq;

namespace MessageCore
{
    public class MessageSystem
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, MessageModule> modules = new Dictionary<string, MessageModule>();
        private readonly Dictionary<string, RemoteMessageProcessor> processors = new Dictionary<string, RemoteMessageProcessor>();

        // A module registered under a name already in use replaces the old one.
        public void RegisterModule(MessageModule _module)
        {
            lock (sync)
            {
                modules[_module.ModuleName] = _module;
            }
        }

        public List<string> ModuleNames
        {
            get
            {
                lock (sync)
                {
                    return modules.Keys.ToList();
                }
            }
        }

        // Sends to every open link of every processor (a client has one).
        public void SerializeAndSendMessage(string _messageName, object _message)
        {
            MessageFrame frame = MakeFrame(_messageName, _message);
            foreach (RemoteMessageProcessor processor in Processors())
            {
                processor.SendToAll(frame);
            }
        }

        // Sends to one peer, by the session id its messages and connection events carry.
        public void SerializeAndSendMessageTo(string _sessionId, string _messageName, object _message)
        {
            Connection link = FindSession(_sessionId);
            if (link != null)
            {
                link.Send(MakeFrame(_messageName, _message));
            }
        }

        public T DeserializeData<T>(byte[] _data)
        {
            return MessageSerializer.Deserialize<T>(_data);
        }

        // Closes the processor's links from this side: its modules see no disconnect, and what it
        // queued but was not yet processed is dropped.
        public void ShutdownMessageProcessor(string _processorName)
        {
            RemoteMessageProcessor processor;
            lock (sync)
            {
                if (!processors.TryGetValue(_processorName, out processor))
                {
                    return;
                }
                processors.Remove(_processorName);
            }
            processor.Shutdown();
        }

        // Closes every processor and forgets the modules; the system can be used again afterwards.
        public void Shutdown()
        {
            List<RemoteMessageProcessor> all;
            lock (sync)
            {
                all = processors.Values.ToList();
                processors.Clear();
                modules.Clear();
            }
            foreach (RemoteMessageProcessor processor in all)
            {
                processor.Shutdown();
            }
        }

        internal void AddProcessor(RemoteMessageProcessor _processor)
        {
            RemoteMessageProcessor old;
            lock (sync)
            {
                processors.TryGetValue(_processor.ProcessorName, out old);
                processors[_processor.ProcessorName] = _processor;
            }
            if (old != null)
            {
                old.Shutdown();
            }
        }

        internal void Route(Connection _link, MessageFrame _frame)
        {
            var incoming = new IncomingMessage { Message = _frame, SessionId = _link.SessionId };
            foreach (MessageModule module in Modules())
            {
                if (module.HandlesMessage(_frame.Name))
                {
                    module.Enqueue(new QueuedEvent { Kind = EventKind.Message, Link = _link, Message = incoming });
                }
            }
        }

        internal void RaiseModuleEvents(Connection _link, IEnumerable<string> _peerModules, bool _connected)
        {
            foreach (MessageModule module in Modules())
            {
                foreach (string peerModule in _peerModules)
                {
                    module.Enqueue(new QueuedEvent { Kind = _connected ? EventKind.Connect : EventKind.Disconnect, Link = _link, PeerModule = peerModule });
                }
            }
        }

        private MessageFrame MakeFrame(string _messageName, object _message)
        {
            return new MessageFrame { Name = _messageName, Data = _message != null ? MessageSerializer.Serialize(_message) : new byte[0] };
        }

        private List<MessageModule> Modules()
        {
            lock (sync)
            {
                return modules.Values.ToList();
            }
        }

        private List<RemoteMessageProcessor> Processors()
        {
            lock (sync)
            {
                return processors.Values.ToList();
            }
        }

        private Connection FindSession(string _sessionId)
        {
            return Processors().Select(p => p.FindSession(_sessionId)).FirstOrDefault(c => c != null);
        }
    }
}
