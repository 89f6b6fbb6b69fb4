using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CoreUtil.ShardEngineMath;
using MessageCore;
using ShardsMessages.ClientToRegion;
using ShardsMessages.SharedClientMessages;
using ShardsMessages.RegionToClient;
using ChatMessage = ShardsMessages.ClientToRegion.ChatMessage;
using UnityEngine;

namespace Client.Tests
{
    // The game scene from the program's own prefabs, as LoadMap makes it, joined to a loopback gameplay peer.
    public sealed class InputRig : IDisposable
    {
        /// <summary>
        /// A counter is appended to each marker, so every flush waits for its own marker and never
        /// for one left by an earlier flush.
        /// </summary>
        private const string Marker = "#rig-flush";
        private const int NetworkTimeoutMs = 10000;
        private int markers;

        private readonly LoopbackPeer peer = new LoopbackPeer("gameplay", LoginMessage.MessageName, ChatMessage.MessageName,
            ClientTargetResponseMessage.MessageName, UpdateRangeOverrideMessage.MessageName, RequestPickUpMessage.MessageName,
            PlayerMoveMessage.MessageName, RequestDropMessage.MessageName);
        private readonly List<object> seen = new List<object>();

        public ApplicationController App;
        public InputController Input;
        public GameUI UI;
        public ClientObjectManager Objects;
        public Camera Camera;
        public LocalPlayer Player;

        public InputRig(string _accessLevel = "Mortal")
        {
            StandInHost.SetScreenSize(1920, 1080);
            App = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("ApplicationController")).GetComponent<ApplicationController>();
            App.AccessLevel = _accessLevel;

            App.CurGameState = ApplicationController.GameState.Game;
            new GameObject("MapData").AddComponent<MapData>();
            Input = Load("Prefabs/CameraPrefab").GetComponent<InputController>();
            Camera = Input.transform.Find("CameraPosition/Main Camera").GetComponent<Camera>();
            Objects = Load("Prefabs/ClientObjectManager").GetComponent<ClientObjectManager>();
            UI = Load("Prefabs/UI/GameUI").GetComponent<GameUI>();
            App.GameUI = UI;
            App.InputController = Input;
            App.GameCamera = Camera;
            // One frame runs before connecting, so the loaded prefabs have started.
            StandInHost.RunFrame();
            App.StartMultiplayer(peer.Address);
            // The constructor returns only once the client's login has reached the peer.
            Expect<LoginMessage>();
        }

        // The program's own prefab, as ApplicationController.LoadMap instantiates it.
        private static GameObject Load(string _path)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(_path));
            go.name = Path.GetFileName(_path);
            return go;
        }

        // Sends one object-create update as the gameplay server does, and waits for the mobile to exist.
        public MobileInstance AddMobile(ulong _id, Vector3 _pos, bool _isLocal = false)
        {
            var entities = new ComponentEntity[]
            {
                new BaseEntity { Name = "Mob" + _id, ClientId = 1, Scale = new Vec3(1f, 1f, 1f) },
                new MobileEntity { MobileType = "Friendly" },
                new MobilePositionEntity { StartPos = UnityUtil.ConvertToServerPos(_pos), Path = new Vec3[0] },
            };
            Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage
            {
                ObjectUpdates = new[] { new ObjectUpdateData { ObjectId = _id, ObjectUpdateType = ObjectUpdateData.UpdateType.CREATE, AttachedUser = _isLocal ? new GameUser { IsLocal = true } : null, ComponentEntities = entities } }
            });
            FlushToClient();
            MobileInstance mobile = null;
            // Null entries are skipped. The wait gives up after 200 frames.
            StandInHost.RunUntil(() => (mobile = Objects.AllMobiles.FirstOrDefault(m => m != null && m.ObjectId == _id)) != null, 200);
            Assert(mobile != null, "mobile " + _id + " was not created");
            if (_isLocal)
            {
                // Player is filled only when the local mobile arrives.
                Player = App.Player;
            }
            return mobile;
        }

        public void Script(string _name, ClientMessageData _data)
        {
            Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage { ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = _name, MessageData = _data } } });
            FlushToClient();
            StandInHost.RunFrames(20);
        }

        // One server hotbar entry, as the server's "UpdateUserAction" script message carries it.
        public static ClientMessageData HotbarEntry(double _slot, string _command)
        {
            var entry = new Dictionary<ClientMessageData, ClientMessageData>
            {
                { Data("Slot"), new ClientMessageData<double>(_slot) },
                { Data("ID"), Data("action" + _slot) },
                { Data("ServerCommand"), Data(_command) },
                { Data("Enabled"), new ClientMessageData<bool>(true) },
            };
            return new ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>(entry);
        }

        public static ClientMessageData Data(string _value)
        {
            return new ClientMessageData<string>(_value);
        }

        public void Send(string _name, object _message)
        {
            peer.Send(_name, _message);
        }

        // Returns once all the peer sent so far waits in the client's queue, to be handled in the next
        // frame: a marker sent after it on the same link arrives after it. Runs no frames.
        public void FlushToClient()
        {
            string marker = Marker + (++markers);
            // The client must accept the marker's name; its handler does nothing, since the marker
            // only has to be seen in the queue.
            App.ClientModule.RegisterHandler(marker, m => { });
            // Reads the client's private queue without handling anything. Messages arrive off the
            // frame loop, so real time is polled instead of frames.
            FieldInfo queueField = typeof(MessageModule).GetField("queue", BindingFlags.NonPublic | BindingFlags.Instance);
            var queue = (System.Collections.IEnumerable)queueField.GetValue(App.ClientModule);
            peer.Send(marker, null);
            Stopwatch watch = Stopwatch.StartNew();
            bool arrived;
            while (!(arrived = queue.Cast<object>().Any(e => MarkerName(e) == marker)) && watch.ElapsedMilliseconds < NetworkTimeoutMs)
            {
                Thread.Sleep(1);
            }
            Assert(arrived, "the peer's messages did not reach the client within " + NetworkTimeoutMs + " ms");
        }

        private static string MarkerName(object _queued)
        {
            // Each queued entry carries a Message field; an entry without one yields a null name.
            var message = (IncomingMessage)_queued.GetType().GetField("Message").GetValue(_queued);
            return message != null ? message.Name : null;
        }

        // Returns once the peer has received all the client sent so far; runs no frames.
        private void FlushToPeer()
        {
            bool arrived = false;
            string marker = Marker + (++markers);
            // The handler fires from Drain's ProcessMessages once the client's marker arrives.
            peer.RegisterHandler(marker, m => arrived = true);
            var client = (MessageSystem)typeof(ApplicationController).GetField("messageSystem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App);
            client.SerializeAndSendMessage(marker, null);
            Stopwatch watch = Stopwatch.StartNew();
            while (!arrived && watch.ElapsedMilliseconds < NetworkTimeoutMs)
            {
                Drain();
            }
            Assert(arrived, "the peer did not receive the client's messages within " + NetworkTimeoutMs + " ms");
        }

        // Runs frames until a message of type T arrives at the peer, and returns it.
        public T Expect<T>(Func<T, bool> _match = null) where T : class
        {
            T found = null;
            // Allows up to 300 frames. Failing that, a flush to the peer catches messages still in
            // flight before the last try.
            if (!StandInHost.RunUntil(() => (found = Take(_match)) != null, 300))
            {
                FlushToPeer();
                found = Take(_match);
            }
            // The failure lists every message seen and not yet taken.
            Assert(found != null, "no " + typeof(T).Name + " reached the server; got: " + string.Join(", ", seen.Select(Describe)));
            return found;
        }

        // The chat lines the server got since the last call, waiting a few frames for late ones.
        public List<string> Chat()
        {
            int quiet = 0;
            int count = -1;
            // Stops after 10 frames without new messages, or after 80 frames at most. The flush
            // then collects whatever is still in flight.
            for (int i = 0; i < 80 && quiet < 10; i++)
            {
                StandInHost.RunFrame();
                Drain();
                int now = seen.Count;
                quiet = now == count ? quiet + 1 : 0;
                count = now;
            }
            FlushToPeer();
            List<string> lines = seen.OfType<ChatMessage>().Select(m => m.ChatString).ToList();
            // Only chat lines are removed; other messages stay for Expect.
            seen.RemoveAll(m => m is ChatMessage);
            return lines;
        }

        private T Take<T>(Func<T, bool> _match) where T : class
        {
            Drain();
            T found = seen.OfType<T>().FirstOrDefault(m => _match == null || _match(m));
            if (found != null)
            {
                // Removed so one message can satisfy only one Expect or Take.
                seen.Remove(found);
            }
            return found;
        }

        private void Drain()
        {
            // The sleep gives the link time to deliver before the peer processes.
            Thread.Sleep(5);
            peer.ProcessMessages();
            IncomingMessage m;
            while (peer.Received.TryDequeue(out m))
            {
                // Of the names given to the peer above, RequestPickUpMessage is the one not
                // matched by name and is read by the default arm.
                seen.Add(m.Name switch
                {
                    LoginMessage.MessageName => peer.Read<LoginMessage>(m),
                    ChatMessage.MessageName => peer.Read<ChatMessage>(m),
                    ClientTargetResponseMessage.MessageName => peer.Read<ClientTargetResponseMessage>(m),
                    UpdateRangeOverrideMessage.MessageName => peer.Read<UpdateRangeOverrideMessage>(m),
                    PlayerMoveMessage.MessageName => peer.Read<PlayerMoveMessage>(m),
                    RequestDropMessage.MessageName => peer.Read<RequestDropMessage>(m),
                    _ => peer.Read<RequestPickUpMessage>(m),
                });
            }
        }

        private static string Describe(object _m)
        {
            return _m is ChatMessage chat ? "chat '" + chat.ChatString + "'" : _m.GetType().Name;
        }

        // Presses and releases a key over three frames, as a user tap.
        public static void Tap(KeyCode _key)
        {
            StandInHost.SetKey(_key, true);
            StandInHost.RunFrame();
            StandInHost.SetKey(_key, false);
            StandInHost.RunFrame();
            // A frame also runs after the release, so whatever follows the key-up is in place when
            // Tap returns.
            StandInHost.RunFrame();
        }

        private static void Assert(bool _ok, string _why)
        {
            if (!_ok)
            {
                // Thrown as an XunitException, so the test fails with this message.
                throw new Xunit.Sdk.XunitException(_why);
            }
        }

        public void Dispose()
        {
            // The client's network shuts down before the peer is disposed.
            App.ShutdownNetwork();
            peer.Dispose();
        }
    }
}
