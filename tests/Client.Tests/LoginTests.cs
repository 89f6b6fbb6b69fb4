using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CoreUtil.ShardEngineMath;
using EasyAntiCheat.Client.Hydra;
using GameServer;
using ShardsMessages.ClientToLogin;
using ShardsMessages.LoginToClient;
using ShardsMessages.SharedClientMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Client.Tests
{
    // The Intro and Login scenes as the Player fills them, the server stand-in (or a fake login peer) on loopback,
    // and the user's typing and clicks on the login screen.
    public abstract class LoginTest : EngineTest
    {
        protected readonly GameServerOptions Options = new GameServerOptions();
        private readonly List<string> serverLog = new List<string>();
        protected GameServerStandIn Server;
        internal LoopbackPeer Peer;

        protected LoginTest()
        {
            StandInHost.SceneNames = new[] { "Intro", "Login", "Loading" };
            // Loaded scenes come up empty here. This handler adds the controller and screen
            // prefabs each scene would hold, and is removed in Dispose because sceneLoaded is
            // static.
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Log may be called off the test thread, so it and Logged take the same lock.
            Options.Log = line => { lock (serverLog) serverLog.Add(line); };
        }

        public override void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // The Steam module is a singleton, so a ticket set by one test is cleared before the
            // next.
            SteamModule.Instance.Ticket = null;
            if (App != null)
            {
                // The client network is shut down before the server or peer is stopped.
                App.ShutdownNetwork();
            }
            Server?.Stop();
            Peer?.Dispose();
            base.Dispose();
        }

        private static void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
        {
            if (_scene.name == "Intro")
            {
                new GameObject("Intro").AddComponent<Intro>();
            }
            else if (_scene.name == "Login")
            {
                UnityEngine.Object.Instantiate(Resources.Load("ApplicationController"));
                UnityEngine.Object.Instantiate(Resources.Load("LoginScreen"));
            }
            else if (_scene.name == "Loading")
            {
                UnityEngine.Object.Instantiate(Resources.Load("LoadingScreen"));
            }
        }

        protected static ApplicationController App => GameObjectSingleton<ApplicationController>.Instance;
        protected static LoginUI Login => UnityEngine.Object.FindObjectOfType<LoginUI>();

        protected void StartServer()
        {
            Server = new GameServerStandIn();
            Server.Start(0, 0, Options);
            ApplicationController.c_loginServer = "127.0.0.1";
            // The client is pointed at the login port the server reports after Start.
            ApplicationController.c_loginPort = Server.LoginPort;
        }

        /// <summary>
        /// Replies are grouped by the message that triggers them. Each trigger gets one handler,
        /// which sends its replies in the order given to the session that sent the trigger.
        /// </summary>
        internal void StartPeer(params (string on, string name, object message)[] _replies)
        {
            Peer = new LoopbackPeer("login", ServerSelected.MessageName);
            foreach (var group in _replies.GroupBy(r => r.on))
            {
                Peer.RegisterHandler(group.Key, m =>
                {
                    foreach (var reply in group)
                    {
                        Peer.SendTo(m.SessionId, reply.name, reply.message);
                    }
                });
            }
            ApplicationController.c_loginServer = "127.0.0.1";
            ApplicationController.c_loginPort = Peer.Port;
        }

        // The addresses the client selected at the login peer.
        protected List<string> Selected => Peer.All<ServerSelected>(ServerSelected.MessageName).Select(s => s.AddressStr).ToList();

        protected bool Logged(string _text)
        {
            lock (serverLog)
            {
                return serverLog.Any(l => l.Contains(_text));
            }
        }

        /// <summary>
        /// Intro goes on to Login on its own. An error dialog shown at start is dismissed so it
        /// does not block later clicks.
        /// </summary>
        protected void StartClient()
        {
            SceneManager.LoadScene("Intro");
            Assert.True(Until(() => Login != null));
            StandInHost.RunFrame();
            if (Shown("ErrorDialog"))
            {
                Click("ErrorDialog/Button");
            }
        }

        /// <summary>
        /// Polls by wall-clock time, not frames. Each pass runs a frame, pumps the peer's messages
        /// and sleeps 2 ms. It returns false on timeout instead of throwing, so callers assert on
        /// the result.
        /// </summary>
        protected bool Until(Func<bool> _condition, double _seconds = 15)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!_condition())
            {
                if (clock.Elapsed.TotalSeconds > _seconds)
                {
                    return false;
                }
                StandInHost.RunFrame();
                Peer?.ProcessMessages();
                Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>
        /// A path that does not exist throws here rather than reading as hidden.
        /// </summary>
        protected static GameObject Find(string _path) => Login.transform.Find(_path).gameObject;
        protected static bool Shown(string _path) => Find(_path).activeInHierarchy;
        protected static string Text(string _path) => Find(_path).GetComponent<UILabel>().text;

        protected static void Click(string _path)
        {
            Assert.True(NGUIStandInHost.Click(Find(_path)), _path + " takes no click");
        }

        protected void LogIn(string _user, string _password)
        {
            Login.UsernameInput.value = _user;
            Login.PasswordInput.value = _password;
            Click("LoginPanel/LoginButton");
            // Waits for any of the four outcomes, so tests for success and for failure can share
            // this helper.
            Assert.True(Until(() => Shown("ServerList/Entries/0") || Shown("ErrorDialog") || Shown("CreateOrLinkPanel") || Shown("WaitDialog")));
        }

        protected void Launch(int _row = 0)
        {
            Click("ServerList/Entries/" + _row);
            // The launch button is only enabled after a row is selected. The failure message
            // includes the button's label to show what state it was in.
            Assert.True(Until(() => Login.ServerList.LaunchButton.isEnabled), "launch button " + Text("ServerList/LaunchButton/Label"));
            Click("ServerList/LaunchButton");
        }

        protected void EnterCharacterList(string _user)
        {
            StartServer();
            StartClient();
            LogIn(_user, "pw");
            Launch();
            Assert.True(Until(() => Shown("CharacterPanel")));
        }
    }

    public class StartTests : LoginTest
    {
        [Fact]
        public void StartGoesFromIntroToLoginAndKeepsOneControllerAndItsUserId()
        {
            StartClient();
            ApplicationController first = App;
            string userId = App.UserId;
            Assert.Equal(userId, PlayerPrefs.GetString("autoUserId"));
            Assert.True(Runtime.Initialized);
            // The anti-cheat runtime is initialized at start but is not active on the login
            // screen.
            Assert.False(Runtime.IsActive());

            LoginUI oldScreen = Login;
            // Reloading the Login scene must keep the first controller and its user id, not add a
            // second controller.
            SceneManager.LoadScene("Login");
            Assert.True(Until(() => oldScreen == null && Login != null));
            StandInHost.RunFrame();

            Assert.Same(first, App);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ApplicationController>());
            Assert.Equal(userId, App.UserId);
        }

        [Fact]
        public void SavedUserIdIsUsedAgain()
        {
            PlayerPrefs.SetString("autoUserId", "kept-id");
            StartClient();
            Assert.Equal("kept-id", App.UserId);
        }

        [Fact]
        public void FirstStartShowsTheTermsUntilAcceptedAndTheirLinksOpenThePages()
        {
            string opened = null;
            // OpenURL is observed through the log callback. The callback is attached only around
            // the click, so other log lines do not overwrite the captured text.
            Application.LogCallback onLog = (text, trace, type) => opened = text;
            StartClient();
            Assert.True(Shown("EULAPanel"));
            Application.logMessageReceived += onLog;
            Click("EULAPanel/PrivacyButton");
            Application.logMessageReceived -= onLog;
            Assert.Equal("Application.OpenURL: https://www.game.example/privacy-policy/", opened);
            Click("EULAPanel/AcceptButton");
            Assert.False(Shown("EULAPanel"));

            LoginUI oldScreen = Login;
            SceneManager.LoadScene("Login");
            Assert.True(Until(() => oldScreen == null && Login != null));
            StandInHost.RunFrame();
            Assert.False(Shown("EULAPanel"));
        }

        // The Player's own command line reaches the client: --connect selects the server at once after login.
        [Fact]
        public void PlayerWithConnectSelectsTheServerAtOnceAndEntersTheWorld()
        {
            StartServer();
            string player = Path.Combine(AppContext.BaseDirectory, "Player.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
            foreach (string arg in new[] { player, "--login", "127.0.0.1:" + Server.LoginPort, "--user", "carol", "--password", "pw",
                "--connect", Server.GameAddress, "--map", "NewCelador", "--seconds", "12" })
            {
                info.ArgumentList.Add(arg);
            }
            info.Environment["HOME"] = Path.Combine(StandInHost.PersistentDataPath, "home");
            using (Process process = Process.Start(info))
            {
                // stderr is drained asynchronously while stdout is read to the end. Otherwise a
                // full stderr pipe could stall the child and ReadToEnd would never return.
                process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The absence of this line shows the server was selected from --connect, not
                // through the list.
                Assert.DoesNotContain("clicks server", output);
                Assert.Contains("[Player] scene NewCelador loaded", output);
            }
            Assert.True(Logged("ServerSelected AddressStr=" + Server.GameAddress));
            Assert.True(Logged("CreateCharacterMessage CharacterName=carol"));
            Assert.True(Logged("WorldStateMessage"));
            Assert.True(Logged("GameLoadedMessage"));
        }
    }

    public class LoginTests : LoginTest
    {
        [Fact]
        public void LoginShowsTheNewsAndTheServerList()
        {
            StartServer();
            StartClient();
            string autoId = App.UserId;
            LogIn("alice", "pw");

            Assert.Contains("Welcome to Stand-in Shard", Text("ServerList/News/Label"));
            Assert.Equal("Stand-in Shard", Text("ServerList/Entries/0/ServerName"));
            Assert.Equal("OPEN", Text("ServerList/Entries/0/Players"));
            Assert.False(Shown("LoginPanel"));
            // After login the automatic user id is replaced by the one the server sends, and that
            // id is what the server logged.
            Assert.NotEqual(autoId, App.UserId);
            Assert.True(Logged("UserId=" + App.UserId));
        }

        [Fact]
        public void WrongPasswordShowsTheFailureTextAndClosesTheLink()
        {
            StartServer();
            StartClient();
            LogIn("alice", "pw");
            Click("ServerList/BackButton");
            Assert.True(Shown("LoginPanel"));

            LogIn("alice", "wrong");
            Assert.True(Shown("ErrorDialog"));
            Assert.Equal("Wrong password for alice.", Text("ErrorDialog/BodyLabel"));
            Assert.True(Shown("LoginPanel"));
            // A failed login leaves no client module behind.
            Assert.Null(App.ClientModule);
        }

        [Fact]
        public void DroppedLoginLinkReportsIt()
        {
            StartServer();
            StartClient();
            LogIn("alice", "pw");
            Server.Stop();
            // Server is set to null so Dispose does not stop it a second time.
            Server = null;

            Assert.True(Until(() => Shown("ErrorDialog")));
            Assert.Equal("Disconnected from Login Server!", Text("ErrorDialog/BodyLabel"));
        }

        [Fact]
        public void SteamSignInWithoutTicketReportsTheFailure()
        {
            StartClient();
            // No Steam ticket is set, so the Steam sign-in fails at once without contacting any
            // server.
            Click("LoginPanel/SteamButton");

            Assert.True(Shown("ErrorDialog"));
            Assert.StartsWith("Error authenticating with Steam", Text("ErrorDialog/BodyLabel"));
            Assert.Null(App.ClientModule);
        }

        // The stand-in's ticket reaches the login server as the handshake's AuthCode.
        [Fact]
        public void SteamTicketReachesTheCreateOrLinkPanelAndItsFailures()
        {
            StartServer();
            StartClient();
            SteamModule.Instance.Ticket = "steam-ticket";
            Click("LoginPanel/SteamButton");
            Assert.True(Until(() => Shown("CreateOrLinkPanel")));
            Assert.True(Logged("AuthCode=steam-ticket"));

            Login.LinkUsernameInput.value = "nobody";
            Click("CreateOrLinkPanel/LinkButton");
            Assert.True(Until(() => Text("CreateOrLinkPanel/StatusLabel") == "Wrong user name or password."));

            Login.EmailInput.value = "no-address";
            Click("CreateOrLinkPanel/CreateButton");
            Assert.True(Until(() => Text("CreateOrLinkPanel/StatusLabel") == "Please enter a valid email address."));

            Login.EmailInput.value = "dana@example.org";
            Click("CreateOrLinkPanel/CreateButton");
            Assert.True(Until(() => Shown("ServerList/Entries/0")));
        }

        [Fact]
        public void CreateAccountWithoutLoginLinkReportsIt()
        {
            StartClient();
            App.CreateAccount("dana@example.org");

            Assert.True(Shown("ErrorDialog"));
            Assert.Equal("Disconnected from Login Server!", Text("ErrorDialog/BodyLabel"));
        }
    }

    public class LoginQueueTests : LoginTest
    {
        [Fact]
        public void QueueShowsThePositionAndHidesWhenLetIn()
        {
            // MaxPlayers 0 puts the player in the queue. The options are read while the server
            // runs, so raising the limit to 5 later lets the player in.
            Options.MaxPlayers = 0;
            StartServer();
            StartClient();
            LogIn("alice", "pw");
            Launch();
            Assert.True(Until(() => Shown("QueueDialog")));
            Assert.Equal("Position: 1 / 1", Text("QueueDialog/PositionLabel"));

            Options.MaxPlayers = 5;
            Assert.True(Until(() => Logged("gameplay connected")));
            Assert.False(Shown("QueueDialog"));
        }

        [Fact]
        public void LeavingTheQueueGoesBackToLogin()
        {
            Options.MaxPlayers = 0;
            StartServer();
            StartClient();
            LogIn("alice", "pw");
            Launch();
            Assert.True(Until(() => Shown("QueueDialog")));

            Click("QueueDialog/LeaveButton");

            Assert.True(Shown("LoginPanel"));
            Assert.False(Shown("QueueDialog"));
            Assert.Null(App.ClientModule);
            Assert.True(Until(() => Logged("login disconnected")));
        }

        [Fact]
        public void WaitNoticeShowsItsTextAndLeavingGoesBack()
        {
            // The fake peer answers the handshake with a wait notice instead of a login result.
            StartPeer((LoginHandshake.MessageName, LoginWaitMessage.MessageName, new LoginWaitMessage { Reason = "alice is still in the world." }));
            StartClient();
            LogIn("alice", "pw");
            Assert.Equal("alice is still in the world.", Text("WaitDialog/WaitLabel"));

            Click("WaitDialog/LeaveButton");

            Assert.True(Shown("LoginPanel"));
            Assert.False(Shown("WaitDialog"));
            Assert.Null(App.ClientModule);
        }
    }

    public class ServerListTests : LoginTest
    {
        private void StartWithThreeServers(string _gammaAddress = "10.0.0.3:3000")
        {
            var list = new ServerListMessage
            {
                ServerList = new[]
                {
                    new ServerListItem { addressStr = "10.0.0.1:3000", serverName = "Alpha", curPlayers = 10, maxPlayers = 50 },
                    new ServerListItem { addressStr = "10.0.0.2:3000", serverName = "Beta", curPlayers = 30, maxPlayers = 0, whitelistRequired = true },
                    new ServerListItem { addressStr = _gammaAddress, serverName = "Gamma", curPlayers = 20, maxPlayers = 50 },
                }
            };
            StartPeer((LoginHandshake.MessageName, LoginSuccessMessage.MessageName, new LoginSuccessMessage { UserId = "u1", NewsMessage = "" }),
                (LoginHandshake.MessageName, ServerListMessage.MessageName, list));
            StartClient();
            LogIn("alice", "pw");
        }

        private static string[] RowNames()
        {
            // The list shows at most four rows; hidden rows are skipped.
            return Enumerable.Range(0, 4).Where(i => Shown("ServerList/Entries/" + i)).Select(i => Text("ServerList/Entries/" + i + "/ServerName")).ToArray();
        }

        [Fact]
        public void RowsSortSelectAndLaunch()
        {
            StartWithThreeServers();
            Assert.Equal(3, RowNames().Length);
            Assert.False(Shown("ServerList/News"));

            Click("ServerList/PlayersButton");
            // The first Players click sorts by player count, highest first: 30, 20, 10. The second
            // click reverses the order.
            Assert.Equal(new[] { "Beta", "Gamma", "Alpha" }, RowNames());
            // Beta has maxPlayers 0 and shows FULL. It also requires a whitelist and shows the
            // lock.
            Assert.Equal("FULL", Text("ServerList/Entries/0/Players"));
            Assert.True(Shown("ServerList/Entries/0/Lock"));
            Assert.Equal("OPEN", Text("ServerList/Entries/1/Players"));
            Assert.Equal("-", Text("ServerList/Entries/1/Ping"));
            Click("ServerList/PlayersButton");
            Assert.Equal(new[] { "Alpha", "Gamma", "Beta" }, RowNames());

            Launch(1);
            Assert.StartsWith("Server: [BDBDBD]Gamma[-]", Text("ServerList/DetailsLabel"));
            Assert.True(Until(() => Selected.Count > 0));
            Assert.Equal("10.0.0.3:3000", Selected.Single());
            Assert.Equal("Gamma", Login.CharacterServerNameLabel.text);
            Assert.Equal("CONNECTING", Text("ServerList/LaunchButton/Label"));
        }

        [Fact]
        public void PingAndNameSortsReverseOnASecondClick()
        {
            StartWithThreeServers("127.0.0.1:3000");
            // Gamma is on loopback, so its ping becomes 0. The test waits for that before the ping
            // sort.
            Assert.True(Until(() => Text("ServerList/Entries/2/Ping") == "0"));

            Click("ServerList/PingButton");
            Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, RowNames());
            Click("ServerList/PingButton");
            Assert.Equal(new[] { "Beta", "Alpha", "Gamma" }, RowNames());
            Click("ServerList/ServerNameButton");
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, RowNames());
            Click("ServerList/ServerNameButton");
            Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, RowNames());
        }

        [Fact]
        public void ServersBeyondTheRowsWhoseNamesDoNotResolveShowPing9999WithoutErrors()
        {
            var errors = new List<string>();
            Application.LogCallback onLog = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
            var names = new[] { "Alpha", "Beta", "Gamma", "Delta", "Epsilon", "Zeta" };
            // Six servers under .invalid names, which never resolve, so every ping shows 9999 and
            // no exception may be logged.
            var list = new ServerListMessage { ServerList = names.Select(n => new ServerListItem { addressStr = n.ToLowerInvariant() + ".invalid:3000", serverName = n, maxPlayers = 50 }).ToArray() };
            StartPeer((LoginHandshake.MessageName, LoginSuccessMessage.MessageName, new LoginSuccessMessage { UserId = "u1", NewsMessage = "" }),
                (LoginHandshake.MessageName, ServerListMessage.MessageName, list));
            StartClient();
            Application.logMessageReceived += onLog;
            LogIn("alice", "pw");
            StandInHost.RunFrames(3);
            Login.ServerList.ScrollBar.value = 1f;
            StandInHost.RunFrames(2);
            Application.logMessageReceived -= onLog;

            Assert.Empty(errors);
            // Row objects are named after the list index they show. With six servers and four
            // rows, scrolled to the bottom, they show indices 2 to 5.
            Assert.Equal(new[] { "2", "3", "4", "5" }, Login.ServerList.ServerEntries.Select(e => e.name));
            Assert.All(Login.ServerList.ServerEntries, e => Assert.Equal("9999", e.transform.Find("Ping").GetComponent<UILabel>().text));
        }

        [Fact]
        public void FreshServerListKeepsTheListScrolledDownOnTheSamePage()
        {
            var names = new[] { "Alpha", "Beta", "Gamma", "Delta", "Epsilon", "Zeta" };
            var list = new ServerListMessage { ServerList = names.Select((n, i) => new ServerListItem { addressStr = "10.0.0." + (i + 1) + ":3000", serverName = n, maxPlayers = 50 }).ToArray() };
            StartPeer((LoginHandshake.MessageName, LoginSuccessMessage.MessageName, new LoginSuccessMessage { UserId = "u1", NewsMessage = "" }),
                (LoginHandshake.MessageName, ServerListMessage.MessageName, list));
            StartClient();
            LogIn("alice", "pw");
            Login.ServerList.ScrollBar.value = 1f;
            StandInHost.RunFrame();
            string[] page = Login.ServerList.ServerEntries.Select(e => e.transform.Find("ServerName").GetComponent<UILabel>().text).ToArray();

            foreach (ServerListItem item in list.ServerList)
            {
                // Setting every server to FULL changes the rows, so the wait can tell when the new
                // list has been drawn.
                item.maxPlayers = 0;
            }
            Peer.SendTo(Peer.Session, ServerListMessage.MessageName, list);
            Assert.True(Until(() => Login.ServerList.ServerEntries[0].transform.Find("Players").GetComponent<UILabel>().text == "FULL"));
            StandInHost.RunFrames(2);
            // The refreshed list must stay on the same scrolled page, with the same rows.
            Assert.Equal(new[] { "2", "3", "4", "5" }, Login.ServerList.ServerEntries.Select(e => e.name));
            Assert.Equal(page, Login.ServerList.ServerEntries.Select(e => e.transform.Find("ServerName").GetComponent<UILabel>().text));
        }

        [Fact]
        public void CustomAddressGetsPort3000AndIsSaved()
        {
            StartWithThreeServers();
            Login.ServerList.CustomServerAddress.value = "10.1.2.3";
            StandInHost.RunFrame();
            Click("ServerList/ConnectButton");

            Assert.True(Until(() => Selected.Count > 0));
            // An address without a port gets port 3000 when it is sent. It is saved as the user
            // typed it.
            Assert.Equal("10.1.2.3:3000", Selected.Single());
            Assert.Equal("10.1.2.3", PlayerPrefs.GetString("customConnectStr"));
            Assert.Equal("10.1.2.3", Login.CharacterServerNameLabel.text);
        }
    }

    public class ServerSelectTests : LoginTest
    {
        [Fact]
        public void SelectedServerSwapsTheLoginLinkForTheGameLink()
        {
            EnterCharacterList("alice");

            Assert.True(Until(() => Logged("login disconnected")));
            Assert.True(Logged("gameplay connected"));
            Assert.True(Logged("LoginMessage UserId=" + App.UserId + " ClientVersion=1.4.1.0"));
        }

        [Fact]
        public void RefusedServerSelectShowsItsReason()
        {
            StartServer();
            StartClient();
            LogIn("alice", "pw");
            // Nothing listens on port 1. The refusal must show its reason, and the user must still
            // be able to log in again afterwards.
            Login.ServerList.CustomServerAddress.value = "127.0.0.1:1";
            StandInHost.RunFrame();
            Click("ServerList/ConnectButton");

            Assert.True(Until(() => Shown("ErrorDialog")));
            Assert.Equal("No server answers at 127.0.0.1:1.", Text("ErrorDialog/BodyLabel"));
            Assert.Null(App.ClientModule);

            Click("ErrorDialog/Button");
            LogIn("alice", "pw");
            Assert.True(Shown("ServerList/Entries/0"));
        }
    }

    public class CharacterAndLogoutTests : LoginTest
    {
        private static void MainMenu(string _button)
        {
            // The main menu is not part of the login scenes, so its panel is copied from the game
            // UI prefab and activated.
            GameObject panel = UnityEngine.Object.Instantiate(((GameObject)Resources.Load("Prefabs/UI/GameUI")).transform.Find("HUD/MainMenuPanel").gameObject);
            panel.SetActive(true);
            NGUIStandInHost.Click(panel.transform.Find(_button).gameObject);
        }

        [Fact]
        public void CreateWithTemplateAndImmortalThenSelectShowingItsAppearance()
        {
            EnterCharacterList("alice");
            Assert.Equal("0 / 4", Text("CharacterPanel/SlotsLabel"));
            Assert.Equal(new[] { "Warrior", "Mage" }, Login.TemplateList.items);
            Assert.Equal("Immortal", Text("CharacterPanel/ImmortalToggle/Label"));
            Login.CharacterNameInput.value = "Hero";
            Login.TemplateList.value = "Mage";
            Click("CharacterPanel/ImmortalToggle");
            Click("CharacterPanel/CreateButton");
            // The template is chosen by its shown name but reaches the server in lower case.
            Assert.True(Until(() => Logged("CreateCharacterMessage CharacterName=Hero StartingTemplate=mage IsImmortal=True") && Logged("WorldStateMessage")));

            App.ExitGame(false, true);
            // This waits for the login panel to be back and for the game link to be closed before
            // logging in again.
            Assert.True(Until(() => Login != null && Login.LoginPanel.activeInHierarchy && Logged("gameplay disconnected")));
            LogIn("alice", "pw");
            Launch();
            Assert.True(Until(() => Shown("CharacterPanel")));
            Assert.Equal("Hero", Text("CharacterPanel/Characters/0"));
            Assert.False(Shown("CharacterPanel/Characters/1"));
            Assert.Equal("1 / 4", Text("CharacterPanel/SlotsLabel"));
            MobileInstance shown = Find("CharacterPanel/Preview").GetComponentsInChildren<MobileInstance>().Single();
            Assert.Equal("Human(Clone)", shown.name);
            Assert.Equal("mage", shown.GetObjectProperty<string>("Variation"));

            Click("CharacterPanel/Characters/0");
            Assert.True(Until(() => Logged("SelectCharacterMessage CharacterIndex=0")));
        }

        [Fact]
        public void FirstCharacterWithAnUnknownBodyShowsNoPreviewAndTheSecondCanStillBeSelected()
        {
            var characters = new CharacterListMessage
            {
                Characters = new[]
                {
                    new CharacterListEntry { CharacterName = "Ghost", HeaderData = new CharListHeaderData { HeaderObjects = new[] { new CharListObjectData { ClientId = 9999, Scale = new Vec3(1, 1, 1) } } } },
                    new CharacterListEntry { CharacterName = "Hero", HeaderData = new CharListHeaderData { HeaderObjects = new[] { new CharListObjectData { ClientId = 1, Color = 0xFFFFFFFF, Scale = new Vec3(1, 1, 1), Variation = "mage" } } } },
                },
                AvailableImmortalType = "Immortal",
                AllowedCharacterSlots = 4,
            };
            var list = new ServerListMessage { ServerList = new[] { new ServerListItem { addressStr = "10.0.0.1:3000", serverName = "Alpha", maxPlayers = 50 } } };
            StartPeer((LoginHandshake.MessageName, LoginSuccessMessage.MessageName, new LoginSuccessMessage { UserId = "u1", NewsMessage = "" }),
                (LoginHandshake.MessageName, ServerListMessage.MessageName, list),
                (ServerSelected.MessageName, CharacterListMessage.MessageName, characters));
            StartClient();
            LogIn("alice", "pw");
            Launch();
            Assert.True(Until(() => Shown("CharacterPanel")));
            Assert.False(Shown("ErrorDialog"));
            Assert.Equal("2 / 4", Text("CharacterPanel/SlotsLabel"));
            Assert.Empty(Find("CharacterPanel/Preview").GetComponentsInChildren<MobileInstance>());

            Click("CharacterPanel/Characters/1");
            MobileInstance shown = Find("CharacterPanel/Preview").GetComponentsInChildren<MobileInstance>().Single();
            Assert.Equal("Human(Clone)", shown.name);
            Assert.Equal("mage", shown.GetObjectProperty<string>("Variation"));
        }

        [Fact]
        public void LockedSlotsShowBesideTheSlotCount()
        {
            Options.LockedCharacterSlots = 1;
            EnterCharacterList("alice");
            Assert.Equal("0 / 4 (1 locked)", Text("CharacterPanel/SlotsLabel"));
        }

        [Fact]
        public void LogoutShutsTheNetworkDownAndReturnsToTheLoginScene()
        {
            EnterCharacterList("alice");
            LoginUI oldScreen = Login;
            MainMenu("Logout");

            Assert.Null(App.ClientModule);
            Assert.True(Until(() => oldScreen == null && Login != null && Logged("gameplay disconnected")));
            Assert.Equal("Login", SceneManager.GetActiveScene().name);
            Assert.Equal(ApplicationController.GameState.Login, App.CurGameState);
            // Logout returns to login without asking to quit; Exit, below, asks to quit.
            Assert.False(StandInHost.QuitRequested);
        }

        [Fact]
        public void ExitShutsTheNetworkDownAndQuits()
        {
            EnterCharacterList("alice");
            MainMenu("Exit");

            Assert.Null(App.ClientModule);
            Assert.True(StandInHost.QuitRequested);
            Assert.True(Until(() => Logged("gameplay disconnected")));
        }

        [Fact]
        public void LostGameLinkReturnsToTheLoginScene()
        {
            EnterCharacterList("alice");
            LoginUI oldScreen = Login;
            Server.Stop();
            // Server is set to null so Dispose does not stop it a second time.
            Server = null;

            Assert.True(Until(() => oldScreen == null && Login != null));
            Assert.Null(App.ClientModule);
        }
    }
}
