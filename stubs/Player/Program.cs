// The start: plays the engine player's part for the client. Command line: --login host:port, --user NAME,
// --password PW, --character NAME, --map NAME (a map scene of the build; repeatable), --frames N, --seconds S;
// --connect host:port and -stream are read by the client itself.
// --steam TICKET clicks Steam sign-in instead of login, the Steam stand-in issuing TICKET.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        private static string user;
        private static string password;
        private static string character;
        private static bool steam;
        private static bool loginClicked;
        private static bool serverLaunched;
        private static bool characterChosen;
        private static bool hudShown;
        private static readonly HashSet<ulong> objectsSeen = new HashSet<ulong>();

        public static int Main(string[] _args)
        {
            var scenes = new List<string> { "Intro", "Login", "Loading" };
            int frames = int.MaxValue;
            double seconds = double.MaxValue;
            for (int i = 0; i + 1 < _args.Length; i++)
            {
                string value = _args[i + 1];
                switch (_args[i])
                {
                    case "--login":
                        string[] address = value.Split(':');
                        ApplicationController.c_loginServer = address[0];
                        ApplicationController.c_loginPort = int.Parse(address[1]);
                        break;
                    case "--user":
                        user = value;
                        break;
                    case "--password":
                        password = value;
                        break;
                    case "--steam":
                        SteamModule.Instance.Ticket = value;
                        steam = true;
                        break;
                    case "--character":
                        character = value;
                        break;
                    case "--map":
                        scenes.Add(value);
                        break;
                    case "--frames":
                        frames = int.Parse(value);
                        break;
                    case "--seconds":
                        seconds = double.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        continue;
                }
                i++;
            }

            StandInHost.SceneNames = scenes.ToArray();
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.LoadScene(scenes[0]);

            Stopwatch clock = Stopwatch.StartNew();
            int frame = 0;
            for (; frame < frames && clock.Elapsed.TotalSeconds < seconds && !StandInHost.QuitRequested; frame++)
            {
                StandInHost.RunFrame();
                ActForUser();
                ReportWorld();
                int wait = (int)(((frame + 1) * StandInHost.FrameTime - clock.Elapsed.TotalSeconds) * 1000);
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
            if (!StandInHost.QuitRequested)
            {
                Application.Quit();
                StandInHost.RunFrame();
            }
            Say("ended after " + frame + " frames, " + clock.Elapsed.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " s");
            return 0;
        }

        private static void Say(string _text)
        {
            Console.WriteLine("[Player] " + _text);
        }

        // Creates the scene's root objects of the client's own classes, as the scene holds them.
        private static void OnSceneLoaded(Scene _scene, LoadSceneMode _mode)
        {
            Say("scene " + _scene.name + " loaded");
            switch (_scene.name)
            {
                case "Intro":
                    new GameObject("Intro").AddComponent<Intro>();
                    break;
                case "Login":
                    Show("ApplicationController");
                    Show("LoginScreen");
                    break;
                case "Loading":
                    Show("LoadingScreen");
                    break;
                default:
                    CreateMapRoots();
                    break;
            }
        }

        // A map scene's MapData spans the server stand-in's small world, with the ground under it, the
        // transparency controller LocalPlayer looks up, the time of day the server's TimeUpdate sets, the
        // map's camera with its post-processing profile, which LoadMap moves onto the camera rig, and a
        // permanent object (listed in MapData/NewCeladorPermanentObjects) whose bars its server state hides.
        private static void CreateMapRoots()
        {
            Vector2 extents = new Vector2(64f, 64f);
            new GameObject("MapData").AddComponent<MapData>().MapExtents = extents;
            GameObject ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Terrain") };
            ground.transform.position = new Vector3(extents.x / 2f, -0.5f, extents.y / 2f);
            ground.AddComponent<BoxCollider>().size = new Vector3(extents.x, 1f, extents.y);
            new GameObject("ObjectTransparencyController").AddComponent<ObjectTransparencyController>();
            new GameObject("DayNightCycle").AddComponent<DayNightCycle>();
            GameObject gate = new GameObject("Gate");
            gate.transform.position = new Vector3(16f, 0f, 16f);
            gate.AddComponent<ClientObject>().PermanentId = 1;
            GameObject bars = new GameObject("Bars");
            bars.transform.SetParent(gate.transform, false);
            gate.AddComponent<HideMeshStateHandler>().HideMesh = bars;
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        }

        private static void Show(string _view)
        {
            UnityEngine.Object.Instantiate(Resources.Load(_view)).name = _view;
        }

        // Prints what the user would see of the world: the HUD once it is up, and each object the client makes.
        private static void ReportWorld()
        {
            ClientObjectManager objects = ClientObjectManager.Instance;
            if (objects == null)
            {
                return;
            }
            foreach (DynamicObject obj in objects.AllObjects.Where(o => o != null && objectsSeen.Add(o.ObjectId)))
            {
                Say("sees " + obj.GetType().Name + " " + obj.ObjectId + " " + obj.DisplayName + (obj.ContainerId != 0 ? " in " + obj.ContainerId : " at " + obj.transform.position));
            }
            GameUI ui = GameObjectSingleton<ApplicationController>.Instance.GameUI;
            if (!hudShown && ui != null && ui.HUDParent.activeInHierarchy && LoadingUI.Instance == null)
            {
                hudShown = true;
                Say("HUD shown");
            }
        }

        // Types and clicks on the login screen where the command line says so.
        private static void ActForUser()
        {
            LoginUI login = UnityEngine.Object.FindObjectOfType<LoginUI>();
            if (login == null || (user == null && !steam))
            {
                return;
            }
            EULAPanel terms = UnityEngine.Object.FindObjectOfType<EULAPanel>();
            if (terms != null)
            {
                Say("clicks Accept on the terms");
                NGUIStandInHost.Click(terms.transform.Find("AcceptButton").gameObject);
                return;
            }
            if (!loginClicked && login.LoginPanel.activeInHierarchy && steam)
            {
                loginClicked = true;
                Say("clicks Steam sign-in");
                NGUIStandInHost.Click(login.LoginPanel.transform.Find("SteamButton").gameObject);
            }
            else if (!loginClicked && login.LoginPanel.activeInHierarchy)
            {
                loginClicked = true;
                login.UsernameInput.value = user;
                login.PasswordInput.value = password ?? "";
                Say("types user " + user + " and clicks login");
                NGUIStandInHost.Click(login.LoginPanel.transform.Find("LoginButton").gameObject);
            }
            else if (loginClicked && !serverLaunched && login.ServerList.gameObject.activeInHierarchy)
            {
                ServerEntryWidget row = login.ServerList.ServerEntries.FirstOrDefault(e => e.gameObject.activeSelf);
                if (row != null && !row.Selected)
                {
                    Say("clicks server " + row.transform.Find("ServerName").GetComponent<UILabel>().text);
                    NGUIStandInHost.Click(row.gameObject);
                }
                else if (row != null && login.ServerList.LaunchButton.isEnabled)
                {
                    serverLaunched = true;
                    Say("clicks " + login.ServerList.LaunchButton.name);
                    NGUIStandInHost.Click(login.ServerList.LaunchButton.gameObject);
                }
            }
            else if (loginClicked && !characterChosen && login.CharacterPanel.activeInHierarchy)
            {
                characterChosen = true;
                UILabel row = login.CharacterLabels.FirstOrDefault(l => l.gameObject.activeSelf && (character == null || l.text == character));
                if (row != null)
                {
                    Say("clicks character " + row.text);
                    NGUIStandInHost.Click(row.gameObject);
                }
                else
                {
                    login.CharacterNameInput.value = character ?? user;
                    Say("types character name " + login.CharacterNameInput.value + " and clicks create");
                    NGUIStandInHost.Click(login.CharacterPanel.transform.Find("CreateButton").gameObject);
                }
            }
        }
    }
}
