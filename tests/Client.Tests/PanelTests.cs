using System.IO;
using System.Linq;
using CoreUtil.ShardEngineMath;
using ShardsMessages;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Floating panels, dialogs and tooltips on a fixed 1280x720 screen, driven by simulated mouse
    /// input.
    /// </summary>
    public class PanelTests : UiTest
    {
        /// <summary>
        /// The screen size is fixed because the tests turn panel positions into mouse coordinates
        /// with a screen height of 720.
        /// </summary>
        private void StartPanels()
        {
            StandInHost.SetScreenSize(1280, 720);
            StartGame();
            Object.Instantiate(Resources.Load("Prefabs/ClientObjectManager"));
            App.InputController = Object.Instantiate(Resources.Load<GameObject>("Prefabs/CameraPrefab")).GetComponent<InputController>();
        }

        /// <summary>
        /// Sets the cursor and the left button (0), then runs one frame so that frame sees the new
        /// input.
        /// </summary>
        private static void Mouse(float _x, float _y, bool _down)
        {
            StandInHost.SetMousePosition(new Vector3(_x, _y, 0));
            StandInHost.SetMouseButton(0, _down);
            StandInHost.RunFrame();
        }

        /// <summary>
        /// This is the NGUI panel depth. A higher depth draws in front.
        /// </summary>
        private static int Depth(FloatingPanel _panel)
        {
            return _panel.GetComponent<UIPanel>().depth;
        }

        [Fact]
        public void PanelsStackComeToFrontWhenClickedAndTheirDraggedPositionIsSaved()
        {
            StartPanels();
            LabelFormat label = new LabelFormat { Text = "x" };
            Open("a", 1, label);
            Open("b", 1, label);
            FloatingPanel a = Panels.GetPanel("a"), b = Panels.GetPanel("b");
            // Each newly opened panel is stacked 20 deeper than the last and cascaded 20 right and
            // 20 down.
            Assert.Equal((100, 120), (Depth(a), Depth(b)));
            Vector3 start = a.transform.localPosition;
            Assert.Equal(start + new Vector3(20, -20, 0), b.transform.localPosition);

            // Local y runs downward from the top edge, while mouse y counts up from the bottom. A
            // panel at (100, -80) is hit 5 px inside its corner at screen (105, 635).
            float x = start.x + 5, y = 720 + start.y - 5;
            Mouse(x, y, true);
            // Clicking the back panel swaps the two depths, so it comes to the front.
            Assert.Equal((120, 100), (Depth(a), Depth(b)));
            Assert.Same(a, Panels.FrontPanel);

            // The move with the button held drags the panel. The later move with the button up
            // must not move it, so only the 30, -20 delta counts.
            a.StartDragging();
            Mouse(x + 30, y - 20, true);
            Mouse(x + 30, y - 20, false);
            Mouse(x + 90, y - 90, false);
            Assert.Equal(start + new Vector3(30, -20, 0), a.transform.localPosition);

            // The layout is written on exit. Positions are stored as whole numbers.
            App.ExitGame(false, false);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, App.UserId, "1000", "WindowData.xml")));
            FloatingPanelXMLData saved = FloatingPanelXMLContainer.Read().FloatingPanels.Single(p => p.PanelId == "a");
            Assert.Equal(((int)start.x + 30, (int)start.y - 20, true), (saved.PanelPosX, saved.PanelPosY, saved.PanelOpen));
            // A panel never opened here is still written out, marked closed.
            Assert.Contains(FloatingPanelXMLContainer.Read().FloatingPanels, p => p.PanelId == "PlayerBackpack" && !p.PanelOpen);
        }

        [Fact]
        public void UnitFrameFollowsTheMouseAndIsReopenedFromTheSavedLayout()
        {
            StartPanels();
            // The cursor is placed before the frame opens because a new unit frame is put at the
            // cursor. Screen (200, 500) gives local (200 - 20, 500 - 720 + 20) = (180, -200).
            Mouse(200, 500, true);
            UnitFramePanel unit = (UnitFramePanel)Panels.AddPanel(Panels.UnitFramePrefab, "UnitFrame77");
            unit.Initialize(77, true);
            Assert.Equal(new Vector3(180, -200, -0.5f), unit.transform.localPosition);
            // While the button is held the frame follows the cursor, and it stays where the button
            // is released.
            Mouse(260, 450, true);
            Mouse(260, 450, false);
            Assert.Equal(new Vector3(240, -250, -0.5f), unit.transform.localPosition);
            Assert.Equal((0f, Color.gray), (unit.Slider.value, unit.NameLabel.color));

            unit.NameLabel.text = "Wolf";
            Panels.SaveFloatingPanelLayout();
            // A right-click (button 1) closes the frame. Press and release each need their own
            // frame.
            StandInHost.SetMousePosition(new Vector3(260, 450, 0));
            StandInHost.SetMouseButton(1, true);
            StandInHost.RunFrame();
            StandInHost.SetMouseButton(1, false);
            StandInHost.RunFrame();
            Assert.False(Panels.HasPanel("UnitFrame77"));

            // With cached positions cleared, the reopened frame has to come from the saved layout,
            // which includes its name text. Activating the player reopens it on the next frame. It
            // then sits at z 0, not the -0.5 used while following the cursor.
            Panels.ClearCachedPanelPositions();
            App.Player.gameObject.SetActive(true);
            StandInHost.RunFrame();
            UnitFramePanel reopened = (UnitFramePanel)Panels.GetPanel("UnitFrame77");
            Assert.Equal("Wolf", reopened.NameLabel.text);
            Assert.Equal(new Vector3(240, -250, 0), reopened.transform.localPosition);
        }

        [Fact]
        public void ShowDialogSendsTheChosenButtonWithItsTargetAndCloses()
        {
            StartGame();
            // The payload order is target id, dialog id, title, description, first button, second
            // button. The panel id is the target id followed by the dialog id.
            ClientMessageData[] values = { new ClientMessageData<ulong>(42), new ClientMessageData<string>("confirm"), new ClientMessageData<string>("Leave guild"),
                new ClientMessageData<string>("Are you sure?"), new ClientMessageData<string>("Yes"), new ClientMessageData<string>("No") };
            Peer.Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage { ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = "ShowDialog", MessageData = new ClientMessageData<ClientMessageData[]>(values) } } });
            Assert.True(Pump(() => Panels.HasPanel("42confirm")));
            TwoButtonDialog shown = (TwoButtonDialog)Panels.GetPanel("42confirm");
            Assert.Equal(("Leave guild", "Are you sure?", "Yes", "No"), (shown.TitleLabel.text, shown.DescLabel.text, shown.Button1Label.text, shown.Button2Label.text));

            Assert.True(NGUIStandInHost.Click(shown.button2.gameObject));
            Assert.True(Pump(() => Peer.Chat.Count == 1));
            // The second button is reported as 1, along with the target and dialog ids.
            Assert.Equal(".xo 42 dialogResult confirm 1", Peer.Chat[0]);
            Assert.False(Panels.HasPanel("42confirm"));
        }

        [Fact]
        public void TheDefaultTooltipShowsTextAndNotOverAnOpenMenu()
        {
            StartGame();
            Tooltip tip = Tooltip.mDefaultTooltip;
            Assert.Same(Ui.HUDParent.transform, tip.transform.parent);

            Tooltip.ShowText("Opens the vault", "ActionTooltip");
            // 60 frames are run so the text alpha has time to reach 1 before it is checked.
            StandInHost.RunFrames(60);
            Assert.Equal("Opens the vault", tip.text.text);
            Assert.Equal(1f, tip.text.color.a);

            // While the context menu is open, ShowText is ignored and the earlier text stays.
            Peer.Send(ContextMenuItemsMessage.MessageName, new ContextMenuItemsMessage { ObjectId = 5, MenuItems = new[] { "Open" } });
            Assert.True(Pump(() => Ui.ContextMenuPanel.gameObject.activeSelf));
            Tooltip.ShowText("Hidden while the menu is open");
            Assert.Equal("Opens the vault", tip.text.text);
        }

        [Fact]
        public void HoveringAWindowButtonShowsItsTooltip()
        {
            StartGame();
            Open("tip", 1, new ButtonFormat { Text = "OK", ReturnId = "ok", Tooltip = "Press it" });
            // The window's first element is named "0". Hovering it also starts the button hover
            // sound.
            NGUIStandInHost.Hover(Panels.GetPanel("tip").transform.Find("0").gameObject);
            StandInHost.RunFrames(60);
            Assert.Equal("Press it", Tooltip.mDefaultTooltip.text.text);
            Assert.Contains(FMODUnity.FMODHost.Instances, i => i.Path == App.FMODButtonHoverPath);
            Assert.Equal(1f, Tooltip.mDefaultTooltip.text.color.a);
            // Clearing the hover takes the tooltip alpha back to 0 within the same 60 frames.
            NGUIStandInHost.Hover(null);
            StandInHost.RunFrames(60);
            Assert.Equal(0f, Tooltip.mDefaultTooltip.text.color.a);
        }
    }

    // The game UI's target panel shows the target the server sets and hides when it is cleared.
    public class TargetPanelTests : SessionTest
    {
        [Fact]
        public void TheTargetPanelShowsTheCurrentTarget()
        {
            EnterWorld("Town");
            // Object 5, with the trailing true, is the player. The target's name carries NGUI
            // colour tags, which the panel label shows stripped.
            Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = new[] { ObjectWorld.Mobile(5, 1, "Hero", new Vec3(12, 0, 10), true), ObjectWorld.Mobile(7, 1, "[FF0000]Wolf[-]", new Vec3(10, 0, 10)) } });
            Pump(() => ClientObjectManager.Instance.GetMobileObjectById(7) != null && App.Player != null);
            TargetPanel panel = App.GameUI.TargetPanel;
            Assert.False(panel.gameObject.activeSelf);

            Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage { ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = "ChangeTarget", MessageData = new ClientMessageData<ulong>(7) } } });
            Pump(() => panel.gameObject.activeSelf);
            Assert.Equal("Wolf", panel.nameLabel.text);

            // ChangeTarget with no data clears the target and hides the panel.
            Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage { ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = "ChangeTarget" } } });
            Pump(() => !panel.gameObject.activeSelf);
        }

        // Another player off the screen gets an arrow on the screen's edge; it goes when the player does.
        [Fact]
        public void AnOffScreenPlayerGetsAnEdgeArrow()
        {
            EnterWorld("Town");
            // Setting AttachedUser marks the mobile as another player. At (60, 0, 60) it is far
            // from the player at (12, 0, 10).
            ObjectUpdateData other = ObjectWorld.Mobile(8, 1, "Dave", new Vec3(60, 0, 60));
            other.AttachedUser = new GameUser();
            Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = new[] { ObjectWorld.Mobile(5, 1, "Hero", new Vec3(12, 0, 10), true), other } });
            Transform arrows = App.GameUI.HUDParent.transform.Find("TrackingPanel");
            Assert.True(Pump(() => arrows.Find("Arrow8") != null));
            Assert.Equal(8ul, arrows.Find("Arrow8").GetComponent<TrackingArrow>().OwnerId);

            // Only a DESTROY update is needed to remove the arrow.
            Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = new[] { new ObjectUpdateData { ObjectId = 8, ObjectUpdateType = ObjectUpdateData.UpdateType.DESTROY } } });
            Assert.True(Pump(() => arrows.Find("Arrow8") == null));
        }
    }
}
