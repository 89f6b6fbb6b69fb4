using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ShardsMessages.RegionToClient;
using ShardsMessages.SharedClientMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ServerBundle = ShardsMessages.RegionToClient.ModBundleData;
using ToRegion = ShardsMessages.ClientToRegion;

namespace Client.Tests
{
    // A client joined to a game server on loopback, with the program's Loading screen.
    public abstract class SessionTest : EngineTest
    {
        /// <summary>
        /// It counts only the message names given to it when it is created.
        /// </summary>
        internal LoopbackPeer Server;
        protected ApplicationController App;

        protected SessionTest()
        {
            // 0.05 s frames make frame-driven waits cover more game time per frame.
            StandInHost.FrameTime = 0.05f;
            StandInHost.SceneNames = new[] { "Login", "Loading", "Town", "Dungeon" };
            // The hook is registered before the app exists so the first Loading scene already gets
            // its screen.
            SceneManager.sceneLoaded += OnSceneLoaded;
            App = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("ApplicationController"))).GetComponent<ApplicationController>();
            Server = new LoopbackPeer("gameplay", LoginMessage.MessageName, ToRegion.GameLoadedMessage.MessageName, ToRegion.ChatMessage.MessageName);
            StandInHost.RunFrame();
            App.StartMultiplayer(Server.Address);
            // Every test starts after exactly one login has reached the server.
            Pump(() => Server.Count(LoginMessage.MessageName) == 1);
        }

        public override void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            App.ExitGame(false, false);
            Server.Dispose();
            // The host is shared across tests, so the default frame time is restored here.
            StandInHost.FrameTime = 1f / 60f;
            base.Dispose();
        }

        // Runs frames until the condition holds; gives up after _maxFrames frames, but not before 10 s,
        // so a loopback link slowed by a busy machine is still waited for.
        protected bool Pump(Func<bool> _done, int _maxFrames = 400)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Both limits must pass before giving up. For example, 400 frames finishing in 3 s
            // still keeps waiting until 10 s.
            for (int i = 0; i < _maxFrames || watch.ElapsedMilliseconds < 10000; i++)
            {
                // Messages are delivered before the check so the condition sees them this round.
                Server.ProcessMessages();
                if (_done())
                {
                    return true;
                }
                StandInHost.RunFrame();
                Thread.Sleep(1);
            }
            Assert.Fail("not reached; state " + App.CurGameState + ", scene " + ActiveScene);
            return false;
        }

        protected void Send(string _name, object _message)
        {
            Server.SendTo(Server.Session, _name, _message);
        }

        protected void EnterWorld(string _map, params ServerBundle[] _bundles)
        {
            // The count is taken before sending, so a second entry waits for a new GameLoaded
            // rather than the earlier one.
            int loaded = Server.Count(ToRegion.GameLoadedMessage.MessageName);
            // An empty bundle list is sent as null.
            Send(WorldStateMessage.MessageName, new WorldStateMessage { WorldName = _map, AccessLevel = "Mortal", LoadingText = "Entering " + _map, ModBundleData = _bundles.Length > 0 ? _bundles : null });
            Pump(() => Server.Count(ToRegion.GameLoadedMessage.MessageName) > loaded, 2000);
        }

        protected LocalPlayer MakePlayer()
        {
            LocalPlayer player = new GameObject("Player").AddComponent<LocalPlayer>();
            App.Player = player;
            return player;
        }

        // The Loading scene's screen, as the Player shows it when the scene loads.
        private void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
        {
            if (_scene.name == "Loading")
            {
                UnityEngine.Object.Instantiate(Resources.Load("LoadingScreen")).name = "LoadingScreen";
            }
        }

        protected static string ActiveScene
        {
            get { return SceneManager.GetActiveScene().name; }
        }
    }

    public class SessionTests : SessionTest
    {
        // WorldStateMessage for a new map -> loading screen, map scene, MapData, camera,
        // ClientObjectManager and GameUI, settings applied, GameLoadedMessage, HUD once a player exists.
        [Fact]
        public void WorldStateLoadsTheMapAndShowsTheHudOnceThePlayerExists()
        {
            // Prefs are set before the world state so they are applied during the load. A uiScale
            // of 1 gives a root height of 768.
            PlayerPrefs.SetFloat("uiScale", 1f);
            PlayerPrefs.SetString("mouseControlScheme", "WASD");
            Send(WorldStateMessage.MessageName, new WorldStateMessage { WorldName = "Town", AccessLevel = "God", LoadingText = "Entering Town" });
            Pump(() => LoadingUI.Instance != null);
            Assert.Equal("Loading", ActiveScene);
            Assert.Equal("Entering Town", LoadingUI.Instance.bottomLabel.text);

            Pump(() => Server.Count(ToRegion.GameLoadedMessage.MessageName) == 1);
            Assert.Equal("Town", ActiveScene);
            Assert.Equal("Town", App.MapName);
            Assert.Equal("God", App.AccessLevel);
            Assert.Equal(ApplicationController.GameState.Game, App.CurGameState);
            Assert.NotNull(MapData.Instance);
            Assert.Same(MapData.Instance.transform, App.GameUI.transform.parent);
            Assert.Same(MapData.Instance.transform, ClientObjectManager.Instance.transform.parent);
            Assert.Equal("Main Camera", App.GameCamera.name);
            Assert.Same(InputController.Instance, App.InputController);
            Assert.Equal(768, App.GameUI.NGUIRoot.manualHeight);
            Assert.Equal(InputController.MouseControlScheme.WASD, InputController.Instance.CurControlScheme);

            // The loading screen must stay up while no player exists.
            StandInHost.RunFrames(10);
            Assert.True(LoadingUI.Instance);
            MakePlayer();
            Pump(() => !LoadingUI.Instance);
            Assert.True(App.GameUI.gameObject.activeSelf);
            Assert.False(LoadingUI.IsLoading);
        }

        // A mods folder holding one bundle file and its version file.
        private static string ModDir(string _file, string _version)
        {
            string dir = Path.Combine(StandInHost.PersistentDataPath, "mods");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, _file + ".bundle.version"), _version);
            File.WriteAllText(Path.Combine(dir, _file + ".bundle"), "bundle");
            return dir;
        }

        // A mod bundle is fetched (version file, then the bundle) before the map loads.
        [Fact]
        public void ModBundleIsLoadedBeforeTheMap()
        {
            string dir = ModDir("extras", "3");
            EnterWorld("Town", Bundle("Extras", dir));

            ModBundleData extras = App.CustomBundleLibrary.Bundles["Extras"];
            Assert.Null(extras.ModLoadError);
            Assert.NotNull(extras.LoadedBundle);
            Assert.Equal("Town", ActiveScene);
        }

        // A bundle first listed on a second map is loaded too, and when it cannot be fetched the
        // error is shown instead of a hang.
        [Fact]
        public void BundleAddedOnASecondMapThatFailsShowsItsErrorAndConfirmReturnsToLogin()
        {
            string dir = ModDir("extras", "1");
            EnterWorld("Town", Bundle("Extras", dir));
            StandInHost.RunFrames(20);

            // No "missing.bundle" is ever written, so fetching Missing fails. The count stays at
            // the first map's single GameLoaded.
            Send(WorldStateMessage.MessageName, new WorldStateMessage { WorldName = "Dungeon", ModBundleData = new[] { Bundle("Extras", dir), Bundle("Missing", dir) } });
            Pump(() => LoadingUI.Instance && LoadingUI.Instance.ErrorDialog.gameObject.activeSelf, 3000);
            Assert.True(App.CustomBundleLibrary.Bundles.ContainsKey("Missing"));
            string body = LoadingUI.Instance.ErrorDialog.transform.Find("BodyLabel").GetComponent<UILabel>().text;
            Assert.Contains("Missing", body);
            Assert.Equal(1, Server.Count(ToRegion.GameLoadedMessage.MessageName));

            // Confirming the error leaves the game for Login and drops the client module.
            NGUIStandInHost.Click(LoadingUI.Instance.ErrorDialog.transform.Find("Button").gameObject);
            StandInHost.RunFrames(2);
            Assert.Equal("Login", ActiveScene);
            Assert.Equal(ApplicationController.GameState.Login, App.CurGameState);
            Assert.Null(App.ClientModule);
        }

        [Fact]
        public void WorldStateWithAnEmptyBundleListStillLoadsTheMap()
        {
            // An empty array, unlike null, is still a list, and the map must load with no bundles.
            Send(WorldStateMessage.MessageName, new WorldStateMessage { WorldName = "Town", AccessLevel = "Mortal", LoadingText = "Entering Town", ModBundleData = new ServerBundle[0] });
            Pump(() => Server.Count(ToRegion.GameLoadedMessage.MessageName) == 1, 2000);
            Assert.Equal("Town", ActiveScene);
            Assert.Equal(ApplicationController.GameState.Game, App.CurGameState);
            Assert.Empty(App.CustomBundleLibrary.Bundles);
        }

        // A map served from a mod bundle that holds no scene is reported, not loaded.
        [Fact]
        public void BundleMapWithoutAScene_ShowsAnError()
        {
            string dir = ModDir("arena", "1");
            Send(WorldStateMessage.MessageName, new WorldStateMessage { WorldName = "Arena", ModBundleData = new[] { Bundle("Arena", dir) } });
            Pump(() => LoadingUI.Instance && LoadingUI.Instance.ErrorDialog.gameObject.activeSelf);
            Assert.Contains("does not contain any scenes. (Arena)", LoadingUI.Instance.ErrorDialog.transform.Find("BodyLabel").GetComponent<UILabel>().text);
            // No GameLoaded is sent when the map cannot be loaded.
            Assert.Equal(0, Server.Count(ToRegion.GameLoadedMessage.MessageName));
        }

        // A transfer to another map goes through the Loading scene and a new game link.
        [Fact]
        public void TransferToAnotherMapReloadsAndReconnects()
        {
            EnterWorld("Town");
            // The transfer reuses the same loopback address, so the new link counts as a second
            // connect and login.
            Send(TransferRegionMessage.MessageName, new TransferRegionMessage { ServerAddress = Server.Address, RegionAddress = "r2", WorldName = "Dungeon" });
            Pump(() => ActiveScene == "Loading");
            Assert.Equal("Dungeon", App.RegionTransferInfo.WorldName);
            Pump(() => Server.Connects == 2 && Server.Count(LoginMessage.MessageName) == 2);

            EnterWorld("Dungeon");
            Assert.Equal("Dungeon", ActiveScene);
            Assert.Equal("Dungeon", App.MapName);
            // Transfer info is cleared once the new map has been entered.
            Assert.Null(App.RegionTransferInfo);
            Assert.Equal(ApplicationController.GameState.Game, App.CurGameState);
        }

        // Within the same map, remote objects are purged (the player kept), the screen stays
        // frozen while transferring, and the new link's WorldState ends it.
        [Fact]
        public void TransferWithinTheMapPurgesRemoteObjectsAndFreezesTheScreenUntilDone()
        {
            EnterWorld("Town");
            LocalPlayer player = MakePlayer();
            Send(TransferInitiatedMessage.MessageName, new TransferInitiatedMessage());
            Pump(() => App.IsScreenFrozen);
            Assert.NotNull(App.GameUI.transform.Find("Camera/FrozenScreenTexture"));

            // Because the map is the same, the scene stays Town and the screen stays frozen until
            // the new link's world state.
            Send(TransferRegionMessage.MessageName, new TransferRegionMessage { ServerAddress = Server.Address, RegionAddress = "r2", WorldName = "Town" });
            Pump(() => Server.Connects == 2 && Server.Count(LoginMessage.MessageName) == 2);
            Assert.Equal("Town", ActiveScene);
            Assert.True(App.IsScreenFrozen);

            EnterWorld("Town");
            Pump(() => !App.IsScreenFrozen);
            Assert.Null(App.GameUI.transform.Find("Camera/FrozenScreenTexture"));
            // The local player survives the purge.
            Assert.True(player);
        }

        // A failed transfer unfreezes the screen.
        [Fact]
        public void FailedTransferUnfreezesTheScreen()
        {
            EnterWorld("Town");
            Send(TransferInitiatedMessage.MessageName, new TransferInitiatedMessage());
            Pump(() => App.IsScreenFrozen);
            Send(TransferFailedMessage.MessageName, new TransferFailedMessage());
            Pump(() => !App.IsScreenFrozen);
            Assert.False(App.ClientModule.IsTransferring);
        }

        private static ServerBundle Bundle(string _name, string _dir)
        {
            // The location is a file URI to the lowercased name plus ".bundle". "Extras" gives
            // ".../extras.bundle", matching ModDir("extras").
            return new ServerBundle { ModBundleName = _name, ModBundleLocation = new Uri(Path.Combine(_dir, _name.ToLowerInvariant() + ".bundle")).AbsoluteUri, ModBundleType = global::ModBundleData.BundleType.ClientObjects };
        }
    }
}
