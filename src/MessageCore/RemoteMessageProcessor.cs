// The client's network framework: TCP links (connecting or accepting), one length-prefixed frame per message.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MessageCore
{
    /// <summary>
    /// One processor is either a client holding at most one link or a server holding one link per
    /// accepted peer. Every access to links goes through sync.
    /// </summary>
    public class RemoteMessageProcessor
    {
        public enum ConnectionState
        {
            NotConnected,
            Connecting,
            Connected,
            ConnectFailed,
            Disconnected,
            Listening,
        }

        /// <summary>
        /// Also orders shutDown against Attach, so a link made while Shutdown runs is disposed
        /// rather than left open.
        /// </summary>
        private readonly object sync = new object();
        private readonly List<Connection> links = new List<Connection>();
        /// <summary>
        /// Volatile because the connect thread writes it while other threads read it through
        /// CurConnectionState.
        /// </summary>
        private volatile ConnectionState state = ConnectionState.NotConnected;
        private volatile bool shutDown;
        private TcpListener listener;

        internal MessageSystem System { get; private set; }
        public string ProcessorName { get; private set; }
        public int Port { get; private set; }

        internal bool IsShutDown
        {
            get { return shutDown; }
        }

        public ConnectionState CurConnectionState
        {
            get { return state; }
        }

        private RemoteMessageProcessor(MessageSystem _system, string _processorName)
        {
            System = _system;
            ProcessorName = _processorName;
        }

        // Connects on its own thread; the peer's modules reach this system's modules as OnModuleConnect.
        public static RemoteMessageProcessor InstantiateClient(MessageSystem _messageSystem, string _processorName, string _host, int _port)
        {
            var processor = new RemoteMessageProcessor(_messageSystem, _processorName);
            processor.Port = _port;
            // Set before the thread starts, so a caller never reads NotConnected for a client that
            // is still connecting.
            processor.state = ConnectionState.Connecting;
            _messageSystem.AddProcessor(processor);
            var thread = new Thread(() => processor.RunClient(_host, _port)) { IsBackground = true, Name = "MessageCore " + _processorName };
            thread.Start();
            return processor;
        }

        // Listens on the loopback address (port 0 picks a free port, see Port); each accepted peer is a session.
        public static RemoteMessageProcessor InstantiateServer(MessageSystem _messageSystem, string _processorName, int _port)
        {
            var processor = new RemoteMessageProcessor(_messageSystem, _processorName);
            processor.listener = new TcpListener(IPAddress.Loopback, _port);
            processor.listener.Start();
            // Read back after Start so that a requested port of 0 reports the port the system
            // actually bound.
            processor.Port = ((IPEndPoint)processor.listener.LocalEndpoint).Port;
            processor.state = ConnectionState.Listening;
            _messageSystem.AddProcessor(processor);
            var thread = new Thread(processor.RunServer) { IsBackground = true, Name = "MessageCore " + _processorName };
            thread.Start();
            return processor;
        }

        public List<string> SessionIds
        {
            get
            {
                lock (sync)
                {
                    return links.Select(l => l.SessionId).ToList();
                }
            }
        }

        private void RunClient(string _host, int _port)
        {
            var tcp = new TcpClient { NoDelay = true };
            try
            {
                tcp.Connect(_host, _port);
            }
            catch (Exception)
            {
                tcp.Dispose();
                // A connect that fails because Shutdown closed things leaves the state that
                // Shutdown set.
                if (!shutDown)
                {
                    state = ConnectionState.ConnectFailed;
                }
                return;
            }

            Connection link = Attach(tcp);
            // Null means Shutdown ran while connecting; the socket is already disposed.
            if (link == null)
            {
                return;
            }
            state = ConnectionState.Connected;
            link.Run();
            if (!shutDown)
            {
                state = ConnectionState.Disconnected;
            }
        }

        private void RunServer()
        {
            while (!shutDown)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // listener.Stop in Shutdown makes AcceptTcpClient throw, which is how this
                    // loop ends.
                    break;
                }
                tcp.NoDelay = true;
                Connection link = Attach(tcp);
                if (link != null)
                {
                    // Each session reads on its own thread, so a slow peer never blocks accepting
                    // others.
                    new Thread(link.Run) { IsBackground = true, Name = "MessageCore " + ProcessorName + " " + link.SessionId }.Start();
                }
            }
        }

        private Connection Attach(TcpClient _tcp)
        {
            // The "N" format gives 32 hex digits with no dashes.
            var link = new Connection(this, _tcp, Guid.NewGuid().ToString("N"));
            lock (sync)
            {
                // shutDown is checked under the same lock Shutdown sets it under. A link is either
                // in links and closed by Shutdown, or refused here.
                if (!shutDown)
                {
                    links.Add(link);
                    return link;
                }
            }
            _tcp.Dispose();
            return null;
        }

        internal void Detach(Connection _link)
        {
            lock (sync)
            {
                links.Remove(_link);
            }
        }

        internal Connection FindSession(string _sessionId)
        {
            lock (sync)
            {
                return links.FirstOrDefault(l => l.SessionId == _sessionId);
            }
        }

        internal void SendToAll(MessageFrame _frame)
        {
            List<Connection> all;
            lock (sync)
            {
                // Snapshot taken so Send runs outside the lock. A link detaching meanwhile still
                // gets the frame, and Send swallows the failure.
                all = links.ToList();
            }
            foreach (Connection link in all)
            {
                link.Send(_frame);
            }
        }

        internal void Shutdown()
        {
            List<Connection> all;
            lock (sync)
            {
                // Set inside the lock so that any Attach after this point refuses its link.
                shutDown = true;
                all = links.ToList();
            }
            if (listener != null)
            {
                listener.Stop();
            }
            foreach (Connection link in all)
            {
                link.CloseLocally();
            }
            // A server returns to NotConnected and a client ends as Disconnected.
            state = listener != null ? ConnectionState.NotConnected : ConnectionState.Disconnected;
        }
    }

    internal class Connection
    {
        private const string HelloName = "#modules";
        /// <summary>
        /// 64 MiB, 67,108,864 bytes, counting the two inner length fields.
        /// </summary>
        private const int MaxFrameBytes = 64 * 1024 * 1024;

        private readonly TcpClient tcp;
        private readonly NetworkStream stream;
        private readonly object sendLock = new object();
        private volatile bool closedLocally;

        public RemoteMessageProcessor Processor { get; private set; }
        public string SessionId { get; private set; }

        public bool ClosedLocally
        {
            // Also true once the processor is shut down, so Shutdown never raises disconnect
            // events for its links.
            get { return closedLocally || Processor.IsShutDown; }
        }

        public Connection(RemoteMessageProcessor _processor, TcpClient _tcp, string _sessionId)
        {
            Processor = _processor;
            tcp = _tcp;
            stream = _tcp.GetStream();
            SessionId = _sessionId;
        }

        // Names this side's modules, then reads frames until either side closes.
        public void Run()
        {
            string[] peerModules = null;
            // The hello goes out before any read, so each side learns the other's modules first.
            // Names are joined with '\n'; a name containing '\n' would arrive split.
            Send(new MessageFrame { Name = HelloName, Data = Encoding.UTF8.GetBytes(string.Join("\n", Processor.System.ModuleNames)) });
            try
            {
                MessageFrame frame;
                while ((frame = ReadFrame()) != null)
                {
                    if (frame.Name == HelloName)
                    {
                        // RemoveEmptyEntries turns an empty module list into an empty array, not
                        // null, so a disconnect event is still raised later.
                        peerModules = Encoding.UTF8.GetString(frame.Data).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        Processor.System.RaiseModuleEvents(this, peerModules, true);
                    }
                    else
                    {
                        Processor.System.Route(this, frame);
                    }
                }
            }
            catch (Exception)
            {
            }
            tcp.Dispose();
            // Detached before the events are raised, so handlers no longer see this session in
            // SessionIds or FindSession.
            Processor.Detach(this);
            // Disconnect events fire only if the peer's hello arrived and the close did not start
            // on this side.
            if (!ClosedLocally && peerModules != null)
            {
                Processor.System.RaiseModuleEvents(this, peerModules, false);
            }
        }

        public void Send(MessageFrame _frame)
        {
            byte[] name = Encoding.UTF8.GetBytes(_frame.Name);
            byte[] data = _frame.Data ?? new byte[0];
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            // The layout is: int32 total, int32 name length, name, int32 data length, data, all
            // little-endian. The total excludes its own 4 bytes. For example, "#modules" with
            // empty data gives a total of 8 + 8 + 0 = 16, so 20 bytes go on the wire.
            writer.Write(8 + name.Length + data.Length);
            writer.Write(name.Length);
            writer.Write(name);
            writer.Write(data.Length);
            writer.Write(data);
            writer.Flush();
            try
            {
                // The whole frame is built first and written under sendLock, so frames from
                // different threads never interleave.
                lock (sendLock)
                {
                    stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                }
            }
            catch (Exception)
            {
            }
        }

        public void CloseLocally()
        {
            closedLocally = true;
            try
            {
                // Shutting down both directions unblocks the reader thread's pending Read.
                tcp.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            tcp.Dispose();
        }

        private MessageFrame ReadFrame()
        {
            byte[] header = ReadExactly(4);
            if (header == null)
            {
                return null;
            }
            int length = BinaryPrimitives.ReadInt32LittleEndian(header);
            // Under 8 cannot hold the two inner length fields. Throwing here ends Run.
            if (length < 8 || length > MaxFrameBytes)
            {
                throw new InvalidDataException("Bad frame length " + length);
            }
            byte[] payload = ReadExactly(length);
            if (payload == null)
            {
                return null;
            }
            var reader = new BinaryReader(new MemoryStream(payload));
            string name = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            byte[] data = reader.ReadBytes(reader.ReadInt32());
            return new MessageFrame { Name = name, Data = data };
        }

        private byte[] ReadExactly(int _count)
        {
            byte[] buffer = new byte[_count];
            int read = 0;
            while (read < _count)
            {
                int n = stream.Read(buffer, read, _count - read);
                // Zero means the peer closed. A partly read frame is dropped and treated the same
                // as a clean end.
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }
}
