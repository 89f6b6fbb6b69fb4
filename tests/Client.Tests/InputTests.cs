using System;
using System.Linq;
using CoreUtil;
using CoreUtil.ShardEngineMath;
using ShardsMessages.ClientToRegion;
using ShardsMessages.RegionToClient;
using ChatMessage = ShardsMessages.ClientToRegion.ChatMessage;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Every test starts with mobile 1 at the origin, added with the flag set; the HUD test below
    /// treats id 1 as the player.
    /// </summary>
    public class TargetingTests : EngineTest
    {
        private InputRig rig;

        public TargetingTests()
        {
            rig = new InputRig();
            rig.AddMobile(1, Vector3.zero, true);
        }

        public override void Dispose()
        {
            rig.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Puts the controller into a server target request, the way a region message would.
        /// RunUntil with a bound of 200 waits until the request is taken up, so the panel and key
        /// assertions that follow see the request state.
        /// </summary>
        private void Request(RequestClientTargetMessage.TargetType _type)
        {
            rig.Send(RequestClientTargetMessage.MessageName, new RequestClientTargetMessage { RequestType = _type });
            rig.FlushToClient();
            StandInHost.RunUntil(() => rig.Input.CurTargetRequestType != InputController.TargetRequestType.None, 200);
        }

        [Fact]
        public void TabTargetsTheNearestMobileAndServerRequestsAreAnsweredOrCancelled()
        {
            // The player is at the origin, so mobile 20 at distance 3 is nearer than mobile 21 at
            // distance 8, and Tab has to pick 20.
            MobileInstance near = rig.AddMobile(20, new Vector3(3f, 0f, 0f));
            rig.AddMobile(21, new Vector3(8f, 0f, 0f));

            InputRig.Tap(KeyCode.Tab);
            Assert.Same(near, rig.Input.CurrentTarget);
            // The client reports a target change to the server as a ".x" chat command carrying the
            // object id.
            Assert.Contains(".x targetObject 20", rig.Chat());
            Assert.NotNull(near.GetComponent<HighlightingSystem.Highlighter>());

            // An object request answered with Y returns the current target. That is why ObjectId
            // is 20, and the request state goes back to None.
            Request(RequestClientTargetMessage.TargetType.TargetServerDynObj);
            Assert.True(rig.UI.TargetObjPanel.activeSelf);
            InputRig.Tap(KeyCode.Y);
            var objAnswer = rig.Expect<ClientTargetResponseMessage>();
            Assert.True(objAnswer.Success);
            Assert.Equal(20ul, objAnswer.ObjectId);
            Assert.Equal(InputController.TargetRequestType.None, rig.Input.CurTargetRequestType);

            Request(RequestClientTargetMessage.TargetType.TargetLoc);
            Assert.True(rig.UI.TargetLocPanel.activeSelf);
            // The button is held for one frame and released, and two more frames let the click
            // reach the location request and its answer be sent.
            StandInHost.SetMousePosition(new Vector3(960f, 300f, 0f));
            StandInHost.SetMouseButton(0, true);
            StandInHost.RunFrame();
            StandInHost.SetMouseButton(0, false);
            StandInHost.RunFrames(2);
            var locAnswer = rig.Expect<ClientTargetResponseMessage>();
            Assert.True(locAnswer.Success);
            // A location answer carries no object, so ObjectId stays 0.
            Assert.Equal(0ul, locAnswer.ObjectId);

            // Escape cancels the request: the server gets Success false, and the target chosen
            // earlier is kept.
            Request(RequestClientTargetMessage.TargetType.TargetServerAnyObj);
            InputRig.Tap(KeyCode.Escape);
            Assert.False(rig.Expect<ClientTargetResponseMessage>().Success);
            Assert.Equal(InputController.TargetRequestType.None, rig.Input.CurTargetRequestType);
            Assert.Same(near, rig.Input.CurrentTarget);
        }

        [Fact]
        public void ALeftClickOnAUnitFrameTargetsItsMobile()
        {
            MobileInstance wolf = rig.AddMobile(20, new Vector3(3f, 0f, 0f));
            UnitFramePanel frame = (UnitFramePanel)FloatingPanelManager.Instance.AddPanel(FloatingPanelManager.Instance.UnitFramePrefab, "UnitFrame20");
            frame.Initialize(20, true);
            // The new unit frame gets 60 frames before it is clicked; only then is it expected to
            // take the click.
            StandInHost.RunFrames(60);
            Assert.True(NGUIStandInHost.Click(frame.gameObject));
            Assert.Same(wolf, rig.Input.CurrentTarget);
            Assert.Contains(".x targetObject 20", rig.Chat());
        }
    }
}

namespace Client.Tests
{
    public class ActionTests : EngineTest
    {
        private InputRig rig;

        public ActionTests()
        {
            // These statics outlive a test instance. They are reset before each test, and
            // CurrentPage again afterwards, so one test's page switch or auto-target state cannot
            // leak into the next.
            HotbarItemAction.CurrentPage = 0;
            ToggleAutoTargetAction.IsActive = false;
            rig = new InputRig();
            rig.AddMobile(1, Vector3.zero, true);
        }

        public override void Dispose()
        {
            rig.Dispose();
            HotbarItemAction.CurrentPage = 0;
            base.Dispose();
        }

        [Fact]
        public void KeysRunTheirActions()
        {
            // Entry 12 is what Alpha2 runs further down once SwitchHotbarEnabled is off.
            rig.Script("UpdateUserAction", new ClientMessageData<ClientMessageData[]>(new[] { InputRig.HotbarEntry(1, "cast fireball"), InputRig.HotbarEntry(12, "cast heal") }));

            InputRig.Tap(KeyCode.Alpha1);
            InputRig.Tap(KeyCode.C);
            InputRig.Tap(KeyCode.K);
            InputRig.Tap(KeyCode.Space);
            // Chat() returns only the commands sent since its last call; the later exact-match
            // asserts rely on that.
            Assert.Equal(new[] { ".x cast fireball", ".x ToggleCharacterWindow", ".x toggleskillwindow", ".x toggleCombat" }, rig.Chat());

            UserActionElement slot = rig.UI.ActionPanel.HotbarSlots[0];
            // Clicking the hotbar slot runs the same command as its key and plays the hover sound.
            Assert.True(NGUIStandInHost.Click(slot.gameObject));
            Assert.Equal(new[] { ".x cast fireball" }, rig.Chat());
            Assert.Contains(FMODUnity.FMODHost.Instances, i => i.Path == rig.App.FMODButtonHoverPath);
            // 60 frames give the tooltip time to appear, and it names the slot's hotkey.
            StandInHost.RunFrames(60);
            Assert.Contains("Hotkey: 1", Tooltip.mDefaultTooltip.text.text);

            bool walking = rig.Player.IsWalking;
            InputRig.Tap(KeyCode.Period);
            Assert.NotEqual(walking, rig.Player.IsWalking);

            // With SwitchHotbarEnabled on, Alpha2 switches to page 1 and sends nothing. With it
            // off, the same key runs its slot.
            rig.Input.SwitchHotbarEnabled = true;
            InputRig.Tap(KeyCode.Alpha2);
            Assert.Equal(1, HotbarItemAction.CurrentPage);
            Assert.Empty(rig.Chat());
            rig.Input.SwitchHotbarEnabled = false;
            InputRig.Tap(KeyCode.Alpha2);
            Assert.Equal(new[] { ".x cast heal" }, rig.Chat());

            int names = (int)OverheadPanel.ShowNamesOptions;
            InputRig.Tap(KeyCode.Insert);
            // The current value is passed as the default, so a value that was never saved compares
            // equal and the assert fails.
            Assert.NotEqual(names, PlayerPrefs.GetInt("ShowNamesOptions", names));

            DebugUI fps = rig.UI.GetComponent<DebugUI>();
            Assert.False(fps.enabled);
            InputRig.Tap(KeyCode.F12);
            Assert.True(fps.enabled);
        }

        [Fact]
        public void TheHudShowsThePlayersCombatStateAndAStanceClickAsksTheServer()
        {
            // Combat mode and stance arrive as object properties of mobile 1. The HUD picks them
            // up within two frames.
            rig.Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage
            {
                ObjectUpdates = new[] { ObjectWorld.Update(1, ObjectWorld.Props(ObjectWorld.Bool("CombatMode", true), ObjectWorld.Str("CombatStance", "Aggressive"))) }
            });
            rig.FlushToClient();
            StandInHost.RunFrames(2);
            Assert.True(rig.UI.ActionCombatToggle.CombatElement.activeSelf);
            Assert.False(rig.UI.ActionCombatToggle.PeaceElement.activeSelf);
            Assert.True(rig.UI.AggressiveStanceElement.IsActive);
            Assert.False(rig.UI.PassiveStanceElement.IsActive);

            // The click on the stance that is already active sends nothing, so only the defensive
            // stance appears in the expected commands.
            NGUIStandInHost.Click(rig.UI.AggressiveStanceElement.gameObject);
            NGUIStandInHost.Click(rig.UI.DefensiveStanceElement.gameObject);
            NGUIStandInHost.Click(rig.UI.ActionCombatToggle.gameObject);
            NGUIStandInHost.Click(UnityEngine.Object.FindObjectOfType<PetsWindowToggle>().gameObject);
            Assert.Equal(new[] { ".x stance defensive", ".x toggleCombat", ".x pets" }, rig.Chat());
        }

        [Fact]
        public void AClickedPointBehindAWallIsReachedAroundIt()
        {
            // The wall spans x 24..25 and z 26..35. A straight line from x 20.5 to x 28.5 at z
            // 30.5 would cross it, so the path needs more than one point.
            rig.Player.transform.position = new Vector3(20.5f, 0f, 30.5f);
            rig.Player.MovementSpeed = 10f;
            rig.Objects.CollisionPathMap = new CollisionPathMap(new Vec2(100f, 100f));
            rig.Objects.CollisionPathMap.AddDynamicCollisionEntry(99, new CollisionEntry
            {
                CollisionBounds = new Rect2(new Vec2(24f, 35f), new Vec2(25f, 35f), new Vec2(25f, 26f), new Vec2(24f, 26f)),
                Height = 2f
            });
            Func<float, float, bool> inWall = (x, z) => x > 24f && x < 25f && z > 26f && z < 35f;

            rig.Player.SetPathLocation(new Vector3(28.5f, 0f, 30.5f), false);
            // Only a move message with a non-empty path counts; empty ones are skipped.
            PlayerMoveMessage move = rig.Expect<PlayerMoveMessage>(m => m.Path.Length > 0);
            Assert.True(move.Path.Length > 1);
            Vec2 from = new Vec2(20.5f, 30.5f);
            foreach (Vec2 to in move.Path)
            {
                // Each leg is sampled at 21 evenly spaced points, its ends included. None of them
                // may lie inside the wall; Vec2.Y holds the world z.
                for (int i = 0; i <= 20; i++)
                {
                    Vec2 p = from + (to - from) * (i / 20f);
                    Assert.False(inWall(p.X, p.Y));
                }
                from = to;
            }
            Assert.Equal(new Vec2(28.5f, 30.5f), move.Path.Last());

            // The second half checks actual movement. The position is tested every frame until it
            // is within 0.01 of the goal, and any frame inside the wall fails the test.
            bool crossed = false;
            Assert.True(StandInHost.RunUntil(() =>
            {
                Vector3 at = rig.Player.transform.position;
                crossed |= inWall(at.x, at.z);
                return Vector2.Distance(new Vector2(at.x, at.z), new Vector2(28.5f, 30.5f)) < 0.01f;
            }, 2000));
            Assert.False(crossed);
        }
    }
}

namespace Client.Tests
{
    public class KeyControlTests : EngineTest
    {
        private InputRig rig;

        public KeyControlTests()
        {
            // The rig is created in Start rather than here, so tests can set preferences first and
            // pick an access level.
            ToggleAutoTargetAction.IsActive = false;
        }

        public override void Dispose()
        {
            // rig may still be null if a test failed before Start. Time.timeScale is global and
            // the freeze test sets it to 0, so it is put back to 1.
            rig?.Dispose();
            Time.timeScale = 1f;
            base.Dispose();
        }

        private void Start(string _accessLevel = "Mortal")
        {
            rig = new InputRig(_accessLevel);
            rig.AddMobile(1, Vector3.zero, true);
        }

        private UserActionElement Button(PlayerAction _action)
        {
            // Hotbar slot 9 is used as a scratch button to read the key text shown for any action.
            UserActionElement element = rig.UI.ActionPanel.HotbarSlots[9];
            element.AssignedAction = _action;
            return element;
        }

        [Fact]
        public void AKeyReboundInTheSettingsIsSavedLoadedAndUsed()
        {
            Start();
            GameObject settingsButton = UnityEngine.Object.FindObjectOfType<SettingsButton>().gameObject;
            NGUIStandInHost.Click(settingsButton);
            NGUIStandInHost.Click(settingsButton.transform.Find("ContextMenu/Settings").gameObject);
            StandInHost.RunFrame();
            SettingsPanel settings = rig.UI.SettingsPanel;
            Assert.True(settings.gameObject.activeInHierarchy);
            NGUIStandInHost.Click(settings.AudioButton.gameObject);
            // Dragging the master widget 100 to the left sets the master volume to 0.5, both on
            // the FMOD VCA and in PlayerPrefs.
            NGUIStandInHost.Drag(settings.MasterWidget.gameObject, new Vector2(-100f, 0f));
            Assert.Equal(0.5f, FMODUnity.FMODHost.VcaVolumes["vca:/MASTER"]);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("masterVolume"));

            NGUIStandInHost.Click(settings.MouseControlButton.gameObject);
            StandInHost.RunFrame();
            NGUIStandInHost.Click(settings.WASDButton.gameObject);
            Assert.Equal(InputController.MouseControlScheme.WASD, rig.Input.CurControlScheme);
            Assert.Equal("WASD", PlayerPrefs.GetString("mouseControlScheme"));
            Assert.True(settings.WASDControlsRoot.activeSelf);

            NGUIStandInHost.Click(settings.KeyboardControlButton.gameObject);
            StandInHost.RunFrame();
            KeyboardControlEntryWidget[] rows = settings.KeyboardControlListRoot.GetComponentsInChildren<KeyboardControlEntryWidget>(true);
            // The CustomAction2 row starts out hidden, below the visible part of the list.
            // Dragging the scroll bar down brings the last row into view before the row is
            // clicked.
            int index = System.Array.FindIndex(rows, r => r.InputMapping.id == "CustomAction2");
            Assert.False(rows[index].gameObject.activeSelf);
            NGUIStandInHost.Drag(settings.KeyboardControlScrollBar.foregroundWidget.gameObject, new Vector2(0f, -300f));
            StandInHost.RunFrame();
            Assert.True(rows[rows.Length - 1].gameObject.activeSelf);
            KeyboardControlEntryWidget widget = rows[index];
            Assert.True(NGUIStandInHost.Click(widget.gameObject));
            StandInHost.RunFrame();
            Assert.True(SettingsPanel.Instance.RemapDialog.activeSelf);
            // With the remap dialog open, the next key pressed becomes the binding.
            InputRig.Tap(KeyCode.F9);

            Assert.Equal("F9", widget.ControlMapping.text);
            Assert.False(SettingsPanel.Instance.RemapDialog.activeSelf);
            Assert.Equal("F9", PlayerPrefs.GetString("MappingCustomAction2"));
            Assert.Equal("F9", Button(new UseCustomAction(2)).KeyMappingStr);
            // An action with no key shows "None", while ClearTargetAction shows an empty string
            // (see the next test).
            Assert.Equal("None", Button(new UseCustomAction(1)).KeyMappingStr);
            Assert.Equal("M", Button(new ToggleMapWindowAction()).KeyMappingStr);

            // A second controller built from the camera prefab must read F9 back from PlayerPrefs.
            // InputController.Instance is then pointed back at the rig's controller, so the F9 tap
            // goes through it.
            InputController restarted = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/CameraPrefab")).GetComponent<InputController>();
            restarted.LoadCustomKeymappings();
            Assert.Equal(KeyCode.F9, restarted.GetKeyMappingById("CustomAction2").KeyCode);
            InputController.Instance = rig.Input;
            InputRig.Tap(KeyCode.F9);
            Assert.Contains(".x customAction2", rig.Chat());
        }

        [Fact]
        public void ActionButtonsShowTheKeyOfTheirOwnAction()
        {
            Start();
            Assert.Equal("Tab", Button(new CycleTargetAction()).KeyMappingStr);
            Assert.Equal("", Button(new ClearTargetAction()).KeyMappingStr);
        }

        [Fact]
        public void ARemappedGodKeyTogglesFreezeTimeOnceAfterARestart()
        {
            // The preference is written before the rig exists. LoadCustomKeymappings then reads it
            // in the way a restart would.
            PlayerPrefs.SetString("MappingToggleFreezeTime", "F5");
            Start("God");
            rig.Input.LoadCustomKeymappings();
            InputRig.Tap(KeyCode.F5);
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void TheAutoTargetButtonShowsAndSendsTheNewState()
        {
            Start();
            AutoTargetToggle toggle = UnityEngine.Object.FindObjectOfType<AutoTargetToggle>();
            Assert.False(toggle.OnElement.activeSelf);

            NGUIStandInHost.Click(toggle.gameObject);
            Assert.True(toggle.OnElement.activeSelf);
            Assert.False(toggle.OffElement.activeSelf);
            Assert.Contains(".x autotarget on", rig.Chat());
            Assert.Equal(1, PlayerPrefs.GetInt("AutotargetEnabled"));
        }
    }
}
