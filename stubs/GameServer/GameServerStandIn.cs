// Stand-in for the game's servers as a whole: starts the login and game servers on loopback and keeps what they share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MessageCore;
using ShardsMessages.LoginToClient;

namespace GameServer
{
    public class GameServerOptions
    {
        public int MaxPlayers = 50;
        public string WorldName = "NewCelador";
        public string ServerName = "Stand-in Shard";
        public string ClientVersion = ApplicationController.c_clientVersion;
        // The access level of the immortals this server offers; when set, every new character is one.
        public string ImmortalType;
        public bool EditMode;
        public List<ShardsMessages.RegionToClient.ModBundleData> ModBundles = new List<ShardsMessages.RegionToClient.ModBundleData>();
        // Further servers the list shows after its own; nothing serves them.
        public List<ServerListItem> ListedServers = new List<ServerListItem>();
        public int LockedCharacterSlots;
        // Without its own thread the server only runs in Pump().
        public bool OwnThread = true;
        public Action<string> Log = Console.WriteLine;
    }

    internal class Account
    {
        public string Name;
        public string Password;
        public string UserId;
        public string SteamTicket;
        public List<Character> Characters = new List<Character>();
        public Character TransferCharacter;
        public string TransferWorld;
    }

    internal class Character
    {
        public string Name;
        public string Template;
        public string ImmortalType;
        public WorldObject Mobile;
        public GameSession Session;
    }

    public class GameServerStandIn
    {
        private const double ReservationSeconds = 60;

        private readonly object sync = new object();
        private readonly Dictionary<string, DateTime> reservations = new Dictionary<string, DateTime>();
        private MessageSystem loginSystem;
        private MessageSystem gameSystem;
        private Thread thread;
        private volatile bool running;

        internal readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        internal GameServerOptions Options;
        internal LoginServer Login;
        internal GameplayServer Game;

        public int LoginPort { get; private set; }
        public int GamePort { get; private set; }
        public BillingStandIn Billing { get; private set; }

        public string GameAddress
        {
            get { return "127.0.0.1:" + GamePort; }
        }

        public GameServerStandIn()
        {
            Billing = new BillingStandIn(sync);
        }

        // Port 0 picks a free port; the bound ports are returned.
        public (int LoginPort, int GamePort) Start(int _loginPort, int _gamePort, GameServerOptions _options = null)
        {
            Options = _options ?? new GameServerOptions();
            loginSystem = new MessageSystem();
            gameSystem = new MessageSystem();
            Login = new LoginServer(loginSystem, this);
            Game = new GameplayServer(gameSystem, this);
            loginSystem.RegisterModule(Login);
            gameSystem.RegisterModule(Game);
            GamePort = RemoteMessageProcessor.InstantiateServer(gameSystem, "GameServer", _gamePort).Port;
            LoginPort = RemoteMessageProcessor.InstantiateServer(loginSystem, "LoginServer", _loginPort).Port;
            running = true;
            if (Options.OwnThread)
            {
                thread = new Thread(() =>
                {
                    while (running)
                    {
                        Pump();
                        Thread.Sleep(5);
                    }
                }) { IsBackground = true, Name = "GameServer stand-in" };
                thread.Start();
            }
            return (LoginPort, GamePort);
        }

        public void Pump()
        {
            lock (sync)
            {
                Login.ProcessMessages();
                Game.ProcessMessages();
                Login.Update();
            }
        }

        public void Stop()
        {
            running = false;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
            loginSystem.Shutdown();
            gameSystem.Shutdown();
        }

        internal void Log(string _line)
        {
            if (Options.Log != null)
            {
                Options.Log(_line);
            }
        }

        internal Account FindByUserId(string _userId)
        {
            return Accounts.Values.FirstOrDefault(a => a.UserId == _userId);
        }

        // Users on the game server plus places kept for those who selected it and are on their way.
        internal int PlayerCount
        {
            get
            {
                HashSet<string> users = Game.UsersInGame();
                foreach (var expired in reservations.Where(r => (DateTime.UtcNow - r.Value).TotalSeconds > ReservationSeconds).ToList())
                {
                    reservations.Remove(expired.Key);
                }
                users.UnionWith(reservations.Keys);
                return users.Count;
            }
        }

        internal void Reserve(Account _account)
        {
            reservations[_account.UserId] = DateTime.UtcNow;
        }

        internal void ReleaseReservation(Account _account)
        {
            reservations.Remove(_account.UserId);
        }

        internal ServerListMessage ServerList()
        {
            return new ServerListMessage
            {
                ServerList = new[]
                {
                    new ServerListItem
                    {
                        addressStr = GameAddress,
                        serverName = Options.ServerName,
                        serverDescription = "Loopback stand-in server",
                        curMaps = Options.WorldName,
                        modName = "",
                        curPlayers = PlayerCount,
                        maxPlayers = Options.MaxPlayers,
                        isOffical = true,
                    }
                }.Concat(Options.ListedServers).ToArray()
            };
        }
    }

    // A server-side module that logs each message it receives and sends.
    internal abstract class ServerModule : MessageModule
    {
        protected readonly GameServerStandIn host;

        protected ServerModule(MessageSystem _system, string _name, GameServerStandIn _host)
            : base(_system, _name, new List<string>())
        {
            host = _host;
        }

        protected void On<T>(string _messageName, Action<string, T> _handler)
        {
            RegisterHandler(_messageName, _message =>
            {
                try
                {
                    T data = messageSystem.DeserializeData<T>(_message.Message.Data);
                    host.Log(ModuleName + " <- " + Short(_message.SessionId) + " " + Describe(_messageName, data));
                    _handler(_message.SessionId, data);
                }
                catch (Exception e)
                {
                    host.Log(ModuleName + " failed on " + _messageName + ": " + e);
                }
            });
        }

        internal void Send(string _sessionId, string _messageName, object _message)
        {
            host.Log(ModuleName + " -> " + Short(_sessionId) + " " + Describe(_messageName, _message));
            messageSystem.SerializeAndSendMessageTo(_sessionId, _messageName, _message);
        }

        protected override void OnModuleConnect(string _sessionId, string _moduleName)
        {
            host.Log(ModuleName + " connected " + Short(_sessionId) + " (" + _moduleName + ")");
        }

        protected override void OnModuleDisconnect(string _sessionId, string _moduleName)
        {
            host.Log(ModuleName + " disconnected " + Short(_sessionId));
        }

        private static string Short(string _sessionId)
        {
            return "[" + (_sessionId ?? "").Substring(0, Math.Min(6, (_sessionId ?? "").Length)) + "]";
        }

        private static string Describe(string _messageName, object _message)
        {
            string text = _messageName;
            if (_message == null)
            {
                return text;
            }
            foreach (FieldInfo field in _message.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(_message);
                if (field.Name == "Password" && value != null)
                {
                    value = "***";
                }
                else if (value is Array array)
                {
                    value = "[" + array.Length + "]";
                }
                else if (value is string s && s.Length > 80)
                {
                    value = s.Substring(0, 80) + "...";
                }
                text += " " + field.Name + "=" + value;
            }
            return text;
        }
    }
}
