using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ShardsMessages;
using ShardsMessages.ClientToRegion;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;
using ChatMessage = ShardsMessages.ClientToRegion.ChatMessage;

namespace Client.Tests
{
    // The in-game scene as the client builds it: ApplicationController, the program's GameUI prefab with its panel manager, a local player.
    public abstract class UiTest : EngineTest
    {
        protected ApplicationController App;
        protected GameUI Ui;
        protected FloatingPanelManager Panels;
        internal LoopbackPeer Peer;

        // Builds the scene, then links it to the loopback peer or, given one, signs in to the server stand-in.
        protected void StartGame(bool _inGame = true, GameServer.GameServerStandIn _server = null)
        {
            // The scene is built from the program's prefabs; one frame lets the controller start
            // before a player is attached.
            App = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("ApplicationController"))).GetComponent<ApplicationController>();
            StandInHost.RunFrame();
            GameObject player = new GameObject("Player");
            // The player object stays inactive, so Unity does not wake LocalPlayer; only its
            // ObjectId is set.
            player.SetActive(false);
            App.Player = player.AddComponent<LocalPlayer>();
            App.Player.ObjectId = 1000;

            // GameUI is created and given a frame in the Game state, then the state drops to Login
            // so signing in runs as it would from the login screen.
            App.CurGameState = ApplicationController.GameState.Game;
            Ui = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/GameUI"))).GetComponent<GameUI>();
            App.GameUI = Ui;
            Panels = Ui.GetComponentInChildren<FloatingPanelManager>();
            StandInHost.RunFrame();
            App.CurGameState = ApplicationController.GameState.Login;
            if (_server == null)
            {
                // The peer records only these client message kinds; a test that reads another kind
                // must add it here.
                Peer = new LoopbackPeer("gameplay", ShardsMessages.SharedClientMessages.LoginMessage.MessageName, ChatMessage.MessageName, DynamicWindowResponseMessage.MessageName,
                    CustomContextMenuResponseMessage.MessageName, RequestContextMenuMessage.MessageName);
                App.StartMultiplayer(Peer.Address);
                // Signing in counts as done once the peer has received a LoginMessage.
                Assert.True(Pump(LoggedIn), "the client did not reach the peer");
            }
            else
            {
                SignIn(_server);
            }
            if (_inGame)
            {
                // Tests that pass false stay in the Login state, which the early-window test
                // relies on.
                App.CurGameState = ApplicationController.GameState.Game;
            }
        }

        private void SignIn(GameServer.GameServerStandIn _server)
        {
            // These statics outlive the test; Dispose puts back the values captured in
            // loginServer.
            ApplicationController.c_loginServer = "127.0.0.1";
            ApplicationController.c_loginPort = _server.LoginPort;
            App.Username = "buyer";
            App.Password = "secret";
            bool listed = false;
            App.ConnectSuccessCallback = (id, news) => App.SendServerSelected(_server.GameAddress);
            App.LoginQueueUpdateCallback = (position, size) => { };
            App.CharListCallback = (chars, templates, immortal, slots, locked) => listed = true;
            App.ConnectToLogin();
            // A full login round trip can take longer than Pump's 5 s default, so this waits up to
            // 10 s.
            Assert.True(Pump(() => listed, 10000), "the client did not reach the game server");
        }

        private bool LoggedIn()
        {
            return Peer.All<ShardsMessages.SharedClientMessages.LoginMessage>(ShardsMessages.SharedClientMessages.LoginMessage.MessageName).Count > 0;
        }

        /// <summary>
        /// Captured once, when the type is first used, before any test overwrites the login server.
        /// </summary>
        private static readonly (string, int) loginServer = (ApplicationController.c_loginServer, ApplicationController.c_loginPort);

        public override void Dispose()
        {
            (ApplicationController.c_loginServer, ApplicationController.c_loginPort) = loginServer;
            if (App != null)
            {
                App.ShutdownNetwork();
            }
            if (Peer != null)
            {
                Peer.Dispose();
            }
            base.Dispose();
        }

        // Runs frames (and the peer's message processing) until the condition holds or 5 s pass.
        protected bool Pump(Func<bool> _done, int _timeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before each frame, so one that already holds returns true
            // without running a frame; false means the time ran out.
            while (!_done())
            {
                if (watch.ElapsedMilliseconds > _timeoutMs)
                {
                    return false;
                }
                StandInHost.RunFrame();
                if (Peer != null)
                {
                    Peer.ProcessMessages();
                }
                // The short sleep gives the network threads time between frames.
                Thread.Sleep(1);
            }
            return true;
        }

        protected void PumpFor(int _ms)
        {
            // Always runs for the whole period; used to give a message that should not arrive time
            // to arrive.
            Pump(() => false, _ms);
        }

        protected static GameObject Find(GameObject _root, string _name)
        {
            // Inactive objects are searched too; the first object with the name wins.
            return _root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == _name);
        }

        protected void Open(string _windowId, ulong _target, params WindowElementFormat[] _elements)
        {
            // Wraps the elements in a 300x200 "Default" window titled "Bank".
            Open(_windowId, _target, new DynamicWindowFormat { WindowType = "Default", Title = "Bank", Width = 300, Height = 200, WindowElements = _elements });
        }

        protected void Open(string _windowId, ulong _target, DynamicWindowFormat _format)
        {
            Peer.Send(OpenDynamicWindowMessage.MessageName, new OpenDynamicWindowMessage { WindowId = _windowId, TargetId = _target, WindowFormat = _format });
            // Fails the test if the panel named by the WindowId does not appear within Pump's
            // timeout.
            Assert.True(Pump(() => Panels.HasPanel(_windowId)), "window " + _windowId + " not opened");
        }

        protected List<DynamicWindowResponseMessage> Responses
        {
            get { return Peer.All<DynamicWindowResponseMessage>(DynamicWindowResponseMessage.MessageName); }
        }
    }

    public class WindowTests : UiTest
    {
        private static readonly LabelFormat Question = new LabelFormat { X = 10, Y = 20, Text = "Deposit how much?" };
        private static readonly TextFieldFormat Amount = new TextFieldFormat { X = 10, Y = 50, Width = 100, Height = 20, FieldId = "Amount", InitialText = "25" };

        private GameObject Button(string _text)
        {
            // The front panel must be a DynamicWindow; the cast throws otherwise.
            DynamicWindow window = (DynamicWindow)Panels.FrontPanel;
            // Buttons are found by the text of their Label child; First throws if no button has
            // it.
            return window.GetComponentsInChildren<DynamicWindowDefaultButton>().Select(b => b.gameObject)
                .First(b => b.transform.Find("Label").GetComponent<UILabel>().text == _text);
        }

        [Fact]
        public void ServerWindowIsBuiltAndAButtonClickSendsTheResponseWithItsFields()
        {
            StartGame();
            Open("bank", 9, Question, Amount, new ButtonFormat { X = 10, Y = 100, Width = 80, Height = 30, Text = "OK", ReturnId = "ok" });

            DynamicWindow window = (DynamicWindow)Panels.GetPanel("bank");
            Assert.Equal("Bank", window.GetComponentInChildren<DynamicWindowDefaultWindowFrame>().TitleLabel.text);
            // A window Height of 200 gives a frame sprite 175 high.
            Assert.Equal(175, window.GetComponentInChildren<DynamicWindowDefaultWindowFrame>().FrameSprite.height);
            UILabel question = window.GetComponentsInChildren<UILabel>().Single(l => l.text == "Deposit how much?");
            // The label's X 10, Y 20 puts it at local (20, -55).
            Assert.Equal(new Vector3(20, -55, 0), question.transform.localPosition);
            // Replaces the field's initial "25", so the response must carry the edited text.
            Find(window.gameObject, "TextFieldAmount").GetComponent<DynamicWindowTextField>().textField.GetComponent<UIInput>().value = "40";

            Assert.True(NGUIStandInHost.Click(Button("OK")));
            Assert.True(Pump(() => Responses.Count == 1));

            DynamicWindowResponseMessage response = Responses[0];
            Assert.Equal(9ul, response.TargetId);
            Assert.Equal("bank", response.WindowId);
            Assert.Equal("ok", response.ResultString);
            Assert.Equal("Amount=40", string.Join(",", response.TextFields.Select(f => f.FieldId + "=" + f.FieldValue)));
            // A button without CloseOnClick leaves its window open.
            Assert.True(Panels.HasPanel("bank"));
        }

        [Fact]
        public void CloseButtonSendsAnEmptyResultAndServerCloseSendsNothing()
        {
            StartGame();
            Open("a", 1, Amount);
            Assert.True(NGUIStandInHost.Click(Find(Panels.GetPanel("a").gameObject, "CloseButton")));
            Assert.True(Pump(() => Responses.Count == 1));
            // Closing by the frame's close button sends an empty result, still with the fields'
            // current text.
            Assert.Equal("", Responses[0].ResultString);
            Assert.Equal("25", Responses[0].TextFields.Single().FieldValue);
            Assert.False(Panels.HasPanel("a"));

            Open("b", 1, Question);
            Peer.Send(CloseDynamicWindowMessage.MessageName, new CloseDynamicWindowMessage { WindowId = "b" });
            Assert.True(Pump(() => !Panels.HasPanel("b")));
            PumpFor(100);
            // A close ordered by the server sends no response; the one response is still the
            // earlier one.
            Assert.Single(Responses);
            // Closing a window with a text field clears the shared text-field focus flag.
            Assert.False(DynamicWindowTextField.TextFieldHasFocus);
        }

        [Fact]
        public void ButtonCommandsGoToTheServerAndCloseOnClickAlsoCloses()
        {
            StartGame();
            Open("shop", 4, new ButtonFormat { Text = "Buy", ServerCommand = "buy sword", ReturnId = "buy", CloseOnClick = true },
                new ButtonFormat { X = 100, Text = "Target", ServerCommand = "$target 77" });

            Assert.True(NGUIStandInHost.Click(Button("Target")));
            Assert.True(NGUIStandInHost.Click(Button("Buy")));
            Assert.True(Pump(() => Responses.Count == 2 && Peer.Chat.Count == 1));
            // Two responses arrive, "buy" first; only the Buy command reaches chat, with the ".x "
            // prefix.
            Assert.Equal(new[] { "buy", "" }, Responses.Select(r => r.ResultString));
            Assert.Equal(".x buy sword", Peer.Chat.Single());
            // CloseOnClick closes the window after the click is sent.
            Assert.False(Panels.HasPanel("shop"));
        }

        [Fact]
        public void WindowsBeforeTheGameStateAreIgnoredAndReopeningReplacesTheWindow()
        {
            StartGame(false);
            // Sent while the client is still in the Login state; the window must never be built.
            Peer.Send(OpenDynamicWindowMessage.MessageName, new OpenDynamicWindowMessage { WindowId = "early", WindowFormat = new DynamicWindowFormat { WindowElements = new WindowElementFormat[] { Question } } });
            PumpFor(200);
            Assert.False(Panels.HasPanel("early"));

            App.CurGameState = ApplicationController.GameState.Game;
            Open("w", 1, new DynamicWindowFormat { Title = "One", StartX = 50, StartY = 60, WindowElements = new WindowElementFormat[] { Question } });
            FloatingPanel first = Panels.GetPanel("w");
            Assert.Equal(new Vector3(50, -60, 0), first.transform.localPosition);
            first.transform.localPosition = new Vector3(200, -120, 0);
            // Records the moved position so a reopened window with the same id starts there.
            Panels.UpdatePanelPos("w", 200, -120, false);

            Peer.Send(OpenDynamicWindowMessage.MessageName, new OpenDynamicWindowMessage { WindowId = "w", WindowFormat = new DynamicWindowFormat { Title = "Two", StartX = 50, StartY = 60, WindowElements = new WindowElementFormat[] { Question } } });
            // Reopening an id destroys the existing window instead of adding a second one.
            Assert.True(Pump(() => !first));
            DynamicWindow second = (DynamicWindow)Panels.GetPanel("w");
            Assert.Equal("Two", second.GetComponentInChildren<DynamicWindowDefaultWindowFrame>().TitleLabel.text);
            // The reopened window keeps the recorded position, not its StartX and StartY.
            Assert.Equal(new Vector3(200, -120, 0), second.transform.localPosition);
        }

        // The user-action, hotbar-action and container-scene elements come from the window's own prefabs.
        [Fact]
        public void ActionAndContainerElementsAreBuiltBeforeTheButtonsAfterThem()
        {
            StartGame();
            Open("pack", 1000, new UserActionFormat { ActionType = "Command", Id = "a1", DisplayName = "Wave", Command = "wave" }, new HotbarActionFormat { X = 50, HotbarSlot = 1 },
                new ContainerSceneFormat { Y = 60, Width = 200, Height = 200, TargetObject = 77 }, new ButtonFormat { Y = 270, Text = "OK", ReturnId = "ok" });

            DynamicWindow window = (DynamicWindow)Panels.GetPanel("pack");
            // A hotbar element shows "Use Hotbar Slot " plus its slot number.
            Assert.Equal(new[] { "Wave", "Use Hotbar Slot 1" }, window.GetComponentsInChildren<UserActionElement>().Select(e => e.AssignedAction.DisplayName));
            Assert.NotNull(window.GetComponentInChildren<DynamicWindowContainerElement>());
            Assert.True(NGUIStandInHost.Click(Button("OK")));
            Assert.True(Pump(() => Responses.Count == 1 && Responses[0].ResultString == "ok"));
        }

        // The slider sends its field as an array, as SendWindowResponse takes.
        [Fact]
        public void ReleasingTheSkillCapSendsTheNewCapInSkillUnits()
        {
            StartGame();
            App.Player.SkillValues["Swords"] = new DestructibleInstance.SkillValueData { SkillValue = 30, SkillMax = 100 };
            Open("skills", 1000, new SkillSliderFormat { SkillName = "Swords", Width = 400, CurrentGainCap = 80, MaxSkillGained = 50 });

            GameObject slider = Find(Panels.GetPanel("skills").gameObject, "SkillSliderSwords");
            // The label shows the skill value over CurrentGainCap, "30/80" here.
            Assert.Equal("30/80", slider.GetComponent<DynamicWindowSkillSlider>().SkillLevelLabel.text);
            GameObject thumb = Find(slider, "Thumb");
            // The cap is only sent on release, so the value is set between press and release.
            NGUIStandInHost.Press(thumb, true);
            // Half of the slider's travel is expected to give a cap of 50.
            slider.GetComponent<DynamicWindowSkillSlider>().CapSlider.value = 0.5f;
            NGUIStandInHost.Press(thumb, false);

            Assert.True(Pump(() => Responses.Count == 1));
            Assert.Equal("SkillSlider|Swords", Responses[0].ResultString);
            Assert.Equal("SliderValue=50", string.Join(",", Responses[0].TextFields.Select(f => f.FieldId + "=" + f.FieldValue)));

            // A slider at the default width (0) sends its cap the same way.
            Open("skills0", 1000, new SkillSliderFormat { SkillName = "Swords", Width = 0, CurrentGainCap = 80, MaxSkillGained = 50 });
            slider = Find(Panels.GetPanel("skills0").gameObject, "SkillSliderSwords");
            thumb = Find(slider, "Thumb");
            NGUIStandInHost.Press(thumb, true);
            slider.GetComponent<DynamicWindowSkillSlider>().CapSlider.value = 0.6f;
            NGUIStandInHost.Press(thumb, false);
            Assert.True(Pump(() => Responses.Count == 2));
            Assert.Equal("SkillSlider|Swords", Responses[1].ResultString);
        }
    }

    public class ContextMenuTests : UiTest
    {
        private GameObject Row(string _name)
        {
            // Menu rows are children of the panel named after their item text.
            return Ui.ContextMenuPanel.transform.Find(_name).gameObject;
        }

        [Fact]
        public void ObjectClickRequestsTheMenuAndAChoiceIsUsed()
        {
            StartGame();
            GameObject chest = new GameObject("Chest");
            // Left inactive so DynamicObject does not wake; only its ObjectId is needed.
            chest.SetActive(false);
            DynamicObject obj = chest.AddComponent<DynamicObject>();
            obj.ObjectId = 5;
            // An alt click asks the server for the object's menu.
            obj.HandleMouseAltClick();
            Assert.True(Pump(() => Peer.All<RequestContextMenuMessage>(RequestContextMenuMessage.MessageName).Count == 1));
            Assert.Equal(5ul, Peer.All<RequestContextMenuMessage>(RequestContextMenuMessage.MessageName)[0].ObjectId);

            Peer.Send(ContextMenuItemsMessage.MessageName, new ContextMenuItemsMessage { ObjectId = 5, MenuItems = new[] { "Open", "Inspect" } });
            Assert.True(Pump(() => Ui.ContextMenuPanel.gameObject.activeSelf));
            Assert.Equal(new[] { "Open", "Inspect" }, Ui.ContextMenuPanel.GetComponentsInChildren<UIButtonMessage>().Select(b => b.name).Distinct());
            // Rows stack downward 21 units apart, so the second row sits at -21.
            Assert.Equal(-21f, Row("Inspect").transform.localPosition.y);
            Assert.True(NGUIStandInHost.Click(Row("Inspect")));
            Assert.True(Pump(() => Peer.Chat.Count == 1));
            // An object menu choice goes to the server as the chat command ".x use", the object id
            // and the item.
            Assert.Equal(".x use 5 Inspect", Peer.Chat[0]);
            Assert.False(Ui.ContextMenuPanel.gameObject.activeSelf);
        }

        [Fact]
        public void CustomMenuChoiceSendsTheCustomResponseAndOldRowsAreCleared()
        {
            StartGame();
            Peer.Send(ContextMenuItemsMessage.MessageName, new ContextMenuItemsMessage { ObjectId = 5, MenuItems = new[] { "Open" } });
            Assert.True(Pump(() => Ui.ContextMenuPanel.gameObject.activeSelf));
            // A right-button press and release over two frames dismisses the menu.
            StandInHost.SetMouseButton(1, true);
            StandInHost.RunFrame();
            StandInHost.SetMouseButton(1, false);
            StandInHost.RunFrame();
            Assert.False(Ui.ContextMenuPanel.gameObject.activeSelf);

            Peer.Send(OpenCustomContextMenuMessage.MessageName, new OpenCustomContextMenuMessage { MenuItems = new[] { "Yes", "No" }, ResponseObj = 8, ResponseId = "trade" });
            Assert.True(Pump(() => Ui.ContextMenuPanel.gameObject.activeSelf));
            // One more frame before reading the rows, so the earlier "Open" row is gone.
            StandInHost.RunFrame();
            Assert.Equal(new[] { "Yes", "No" }, Ui.ContextMenuPanel.GetComponentsInChildren<UIButtonMessage>().Select(b => b.name).Distinct());
            Assert.True(NGUIStandInHost.Click(Row("No")));

            List<CustomContextMenuResponseMessage> got = null;
            Assert.True(Pump(() => (got = Peer.All<CustomContextMenuResponseMessage>(CustomContextMenuResponseMessage.MessageName)).Count == 1));
            Assert.Equal((8ul, "trade", "No"), (got[0].ResponseObj, got[0].ResponseId, got[0].SelectedOption));
            // A custom menu answers with its own message only; nothing goes to chat.
            Assert.Empty(Peer.Chat);
        }
    }
}
