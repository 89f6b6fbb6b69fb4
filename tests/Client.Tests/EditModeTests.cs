using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreUtil;
using CoreUtil.ShardEngineMath;
using ShardsMessages.ClientToRegion;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;
using ToRegion = ShardsMessages.ClientToRegion;

namespace Client.Tests
{
    // A world entered in edit mode (WorldStateMessage.EditMode) from the game server.
    public class EditModeWorldTests : SessionTest
    {
        public override void Dispose()
        {
            // Both flags are static and are set by entering edit mode.
            ToggleGodView.IsOn = false;
            ToggleHidePlayer.IsHidden = false;
            base.Dispose();
        }

        [Fact]
        public void AnEditModeWorldShowsTheEditHudAndGodViewOnceThePlayerExists()
        {
            Send(WorldStateMessage.MessageName, new WorldStateMessage { WorldName = "Town", AccessLevel = "God", EditMode = true, LoadingText = "Building" });
            Pump(() => Server.Count(ToRegion.GameLoadedMessage.MessageName) > 0, 2000);
            StandInHost.RunFrames(3);
            // God view stays off until a player exists.
            Assert.False(ToggleGodView.IsOn);

            // The player is built from the prefab by hand, with no object update from the server.
            GameObject human = (GameObject)Object.Instantiate(Resources.Load("Prefabs/ClientObjects/Human"));
            human.transform.position = new Vector3(30f, 0f, 40f);
            LocalPlayer player = human.AddComponent<LocalPlayer>();
            App.Player = player;
            GameObject model = human.transform.Find("Model").gameObject;
            Pump(() => App.GameUI.EditModeHUDParent.activeSelf);

            Assert.True(ToggleGodView.IsOn);
            Assert.True(RtsCamera.Instance.enabled);
            Assert.Equal(player.transform.position, RtsCamera.Instance.LookAt);
            // In edit mode the player's model is hidden and no-draw objects are shown; the normal
            // HUD goes a few frames later.
            Assert.False(model.activeSelf);
            Assert.True(ClientObjectManager.Instance.ShowNoDraws);
            StandInHost.RunFrames(3);
            Assert.False(App.GameUI.HUDParent.activeSelf);
            Assert.True(ObjectHandleManager.Instance.gameObject.activeInHierarchy);
        }

        private void EnterEditMode()
        {
            Send(WorldStateMessage.MessageName, new WorldStateMessage { WorldName = "Town", AccessLevel = "God", EditMode = true, LoadingText = "Building" });
            Pump(() => Server.Count(ToRegion.GameLoadedMessage.MessageName) > 0, 2000);
            GameObject human = (GameObject)Object.Instantiate(Resources.Load("Prefabs/ClientObjects/Human"));
            App.Player = human.AddComponent<LocalPlayer>();
            Pump(() => App.GameUI.EditModeHUDParent.activeSelf);
            StandInHost.RunFrames(3);
        }

        // With the HUD hidden, Enter still opens the chat input and a typed command goes out.
        [Fact]
        public void InEditModeTheUserTypesACommand()
        {
            EnterEditMode();
            InputRig.Tap(KeyCode.Return);
            // Return still focuses the chat input while the HUD is hidden.
            Assert.True(App.GameUI.ChatWindow.EnterChatHasFocus);
            App.GameUI.ChatWindow.ChatEntryInput.value = "/help";
            InputRig.Tap(KeyCode.Return);
            Pump(() => Server.Chat.Count == 1);
            Assert.Equal(".x help", Server.Chat[0]);
        }

        // The god view's map fills the screen's top-right 256 pixels and spans 1024 world units each way
        // from the map's origin: 2 pixels right of and above its centre is 16 units east and north.
        [Fact]
        public void AClickOnTheGodViewMapMovesTheRtsCameraThere()
        {
            EnterEditMode();
            // A span of 2048 units over 256 pixels is 8 units a pixel. The map's centre is 128
            // pixels in from the corner, so 126 pixels in is 2 pixels past it, which is 16 units.
            StandInHost.SetMousePosition(new Vector3(Screen.width - 126f, Screen.height - 126f, 0f));
            Assert.True(NGUIStandInHost.Click(App.GameUI.EditModeHUDParent.transform.Find("GodViewMinimap/Map").gameObject));
            Assert.Equal(new Vector3(16f, 0f, 16f), RtsCamera.Instance.LookAt);
        }
    }

    // Object handles, the transform editor and placement previews in the game scene.
    public class EditToolTests : EngineTest
    {
        private readonly InputRig rig;

        public EditToolTests()
        {
            // The hotbar page is static, so it is reset before and after each test.
            HotbarItemAction.CurrentPage = 0;
            rig = new InputRig("God");
            rig.AddMobile(1, Vector3.zero, true);
        }

        public override void Dispose()
        {
            rig.Dispose();
            HotbarItemAction.CurrentPage = 0;
            base.Dispose();
        }

        private DynamicObject AddItem(ulong _id, string _name, Vector3 _pos, ulong _container = 0)
        {
            rig.Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage
            {
                ObjectUpdates = new[]
                {
                    new ObjectUpdateData
                    {
                        ObjectId = _id, ObjectUpdateType = ObjectUpdateData.UpdateType.CREATE,
                        ComponentEntities = new ComponentEntity[]
                        {
                            new BaseEntity { Name = _name, ClientId = 4, Scale = new Vec3(1f, 1f, 1f) },
                            new WorldPositionEntity { WorldPos = UnityUtil.ConvertToServerPos(_pos), ContainerId = _container },
                        }
                    }
                }
            });
            DynamicObject obj = null;
            // Each check sleeps 2 ms first, so real time passes while the sent message takes
            // effect; the check stops at the 3000 limit.
            Assert.True(StandInHost.RunUntil(() => Wait(() => (obj = rig.Objects.GetDynamicObjectById(_id)) != null), 3000), "object " + _id + " was not created");
            return obj;
        }

        private void Script(string _name, ClientMessageData _data, System.Func<bool> _done)
        {
            rig.Send(IncomingScriptClientMessage.MessageName, new IncomingScriptClientMessage { ClientMessages = new[] { new ScriptClientMessage { ClientMessageName = _name, MessageData = _data } } });
            Assert.True(StandInHost.RunUntil(() => Wait(_done), 3000), _name + " had no effect");
        }

        private static bool Wait(System.Func<bool> _done)
        {
            System.Threading.Thread.Sleep(2);
            return _done();
        }

        private static ClientMessageData Args(params ClientMessageData[] _args)
        {
            return new ClientMessageData<ClientMessageData[]>(_args);
        }

        [Fact]
        public void HoldingCtrlShowsHandlesForNamedWorldItemsAndHoldingOneRequestsAPickUp()
        {
            ObjectHandleManager handles = ObjectHandleManager.Instance;
            AddItem(10, "Sword", new Vector3(2f, 0f, 0f));
            AddItem(11, "Shield", new Vector3(2.1f, 0f, 0f));
            // The coin lies inside container 10 and item 13 has no name, so neither gets a handle,
            // and the mobile gets none either.
            AddItem(12, "Coin", new Vector3(-2f, 0f, 0f), 10);
            AddItem(13, "", new Vector3(-4f, 0f, 0f));
            rig.AddMobile(20, new Vector3(0f, 0f, 4f));

            StandInHost.SetKey(KeyCode.LeftControl, true);
            StandInHost.RunFrames(2);
            ObjectHandlePanel[] shown = handles.GetComponentsInChildren<ObjectHandlePanel>();
            Assert.Equal(new[] { "ObjectHandle10", "ObjectHandle11" }, shown.Select(h => h.name).OrderBy(n => n));
            Assert.Equal("Sword", shown.Single(h => h.ParentObj.ObjectId == 10).GetComponentInChildren<UILabel>().text);
            // Items 10 and 11 are only 0.1 apart, yet their handles must sit at least 30 apart on
            // screen.
            Assert.True(Mathf.Abs(shown[0].transform.localPosition.y - shown[1].transform.localPosition.y) >= 30f);

            StandInHost.SetMousePosition(new Vector3(500f, 500f, 0f));
            StandInHost.SetMouseButton(0, true);
            // Holding a handle for 20 frames with the button down requests a pick-up of that
            // object.
            Assert.True(NGUIStandInHost.Press(shown[0].gameObject, true));
            StandInHost.RunFrames(20);
            Assert.Equal(shown[0].ParentObj.ObjectId, rig.Expect<RequestPickUpMessage>().ObjectId);
            StandInHost.SetMouseButton(0, false);

            StandInHost.SetKey(KeyCode.LeftControl, false);
            StandInHost.RunFrames(2);
            Assert.Empty(handles.GetComponentsInChildren<ObjectHandlePanel>());
        }

        private ClientObjectTransformEditor BuildTransformEditor()
        {
            return rig.UI.ClientObjectTransformEditorParent;
        }

        private static bool Pressed(ClientObjectTransformEditor _editor, string _button)
        {
            return _editor.TransformPanel.transform.Find(_button).GetComponent<UIImageButton>().forcePressed;
        }

        private void Edit(ClientObjectTransformEditor _editor, DynamicObject _obj, bool _stayOpen)
        {
            // The arguments are the object, a number the replies echo after ".xo", the tag "door",
            // and whether the panel stays open after a confirm.
            Script("EditObjectTransform", Args(new ClientMessageData<ulong>(_obj.ObjectId), new ClientMessageData<ulong>(77), InputRig.Data("door"), new ClientMessageData<bool>(_stayOpen)),
                () => _editor.SelectedObjects.Contains(_obj.gameObject));
        }

        [Fact]
        public void AnObjectsTransformIsEditedAndTheConfirmedValuesAreSent()
        {
            ClientObjectTransformEditor editor = BuildTransformEditor();
            DynamicObject door = AddItem(10, "Door", new Vector3(2f, 0f, 3f));
            Edit(editor, door, true);
            Assert.True(editor.TransformPanel.activeSelf);
            Assert.True(Pressed(editor, "TranslateButton"));

            DragGizmo(Camera.main.WorldToScreenPoint(door.transform.position), Camera.main.WorldToScreenPoint(new Vector3(5f, 0f, 7f)));
            NGUIStandInHost.Click(editor.TransformPanel.transform.Find("RotateButton").gameObject);
            Assert.Equal(RTEditor.GizmoType.Rotation, RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType);
            Assert.True(Pressed(editor, "RotateButton"));
            Assert.False(Pressed(editor, "TranslateButton"));
            Vector3 handle = Camera.main.WorldToScreenPoint(door.transform.position);
            // A 180-pixel drag on the rotation gizmo turns the door to 90 degrees about y; the
            // 100-pixel scale drag gives a scale of 2.
            DragGizmo(handle, handle + new Vector3(180f, 0f, 0f));
            NGUIStandInHost.Click(editor.TransformPanel.transform.Find("ScaleButton").gameObject);
            DragGizmo(handle, handle + new Vector3(100f, 0f, 0f));

            NGUIStandInHost.Click(editor.TransformPanel.transform.Find("CommitButton").gameObject);
            string[] sent = rig.Chat().Single().Split(' ');
            Assert.Equal(new[] { ".xo", "77", "transform", "10", "door", "confirm" }, sent.Take(6));
            // After the six words come nine numbers: position, Euler angles and scale, here 5 0 7,
            // 0 90 0 and 2 2 2 once rounded to hundredths.
            float[] values = sent.Skip(6).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(new[] { 5f, 0f, 7f, 0f, 90f, 0f, 2f, 2f, 2f }, values.Select(v => Mathf.Round(v * 100f) / 100f));
            Assert.True(editor.TransformPanel.activeSelf);
            Assert.Contains(door.gameObject, editor.SelectedObjects);
        }

        [Fact]
        public void WhenTheServerMovesTheObjectBeingEditedItShowsThereAndStaysInTheEdit()
        {
            ClientObjectTransformEditor editor = BuildTransformEditor();
            DynamicObject door = AddItem(10, "Door", new Vector3(2f, 0f, 3f));
            Edit(editor, door, true);
            // The scale is changed locally to show that a server position update leaves the rest
            // of the pose alone.
            door.transform.localScale = new Vector3(4f, 4f, 4f);

            rig.Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage
            {
                ObjectUpdates = new[] { ObjectWorld.Update(10, new WorldPositionEntity { WorldPos = UnityUtil.ConvertToServerPos(new Vector3(6f, 0f, 5f)) }) }
            });
            rig.FlushToClient();
            // A move from the server sends nothing back.
            Assert.Empty(rig.Chat());
            Assert.True(Vector3.Distance(new Vector3(6f, 0f, 5f), door.transform.position) < 0.01f, door.transform.position.ToString());
            Assert.Equal(new Vector3(4f, 4f, 4f), door.transform.localScale);
            Assert.Contains(door.gameObject, editor.SelectedObjects);
            Assert.True(editor.TransformPanel.activeSelf);
        }

        // A left-button drag from the selection's handle, as the user makes it.
        private static void DragGizmo(Vector3 _from, Vector3 _to)
        {
            StandInHost.SetMousePosition(_from);
            StandInHost.RunFrame();
            StandInHost.SetMouseButton(0, true);
            StandInHost.RunFrame();
            StandInHost.SetMousePosition(_to);
            StandInHost.RunFrames(2);
            StandInHost.SetMouseButton(0, false);
            StandInHost.RunFrame();
        }

        [Fact]
        public void ANewEditCancelsThePendingOneAndCancelRestoresThePose()
        {
            ClientObjectTransformEditor editor = BuildTransformEditor();
            DynamicObject first = AddItem(10, "Door", new Vector3(2f, 0f, 3f));
            DynamicObject second = AddItem(11, "Gate", new Vector3(-2f, 0f, 3f));

            Edit(editor, first, true);
            first.transform.localScale = new Vector3(4f, 4f, 4f);
            // Starting a second edit cancels the first, restores its scale and drops it from the
            // selection.
            Edit(editor, second, false);
            Assert.Equal(new[] { ".xo 77 transform 10 door cancel" }, rig.Chat());
            Assert.Equal(Vector3.one, first.transform.localScale);
            Assert.DoesNotContain(first.gameObject, editor.SelectedObjects);

            second.transform.localEulerAngles = new Vector3(0f, 30f, 0f);
            second.transform.localScale = new Vector3(3f, 3f, 3f);
            NGUIStandInHost.Click(editor.TransformPanel.transform.Find("CancelButton").gameObject);
            // Cancel sends the cancel with the tag from the request, restores rotation and scale,
            // and closes the panel.
            Assert.Equal(new[] { ".xo 77 transform 11 door cancel" }, rig.Chat());
            Assert.Equal(Quaternion.identity, second.transform.localRotation);
            Assert.Equal(Vector3.one, second.transform.localScale);
            Assert.False(editor.TransformPanel.activeSelf);
            Assert.Empty(editor.SelectedObjects);
        }

        private static void AddGround()
        {
            GameObject ground = new GameObject("Ground");
            // A box 1 high centred at -0.5 puts its top face at y 0, where the clicks land.
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        }

        private void Click(Vector3 _ground)
        {
            StandInHost.SetMousePosition(rig.Camera.WorldToScreenPoint(_ground));
            StandInHost.RunFrame();
            StandInHost.SetMouseButton(0, true);
            StandInHost.RunFrame();
            StandInHost.SetMouseButton(0, false);
            StandInHost.RunFrames(2);
        }

        // On the ground with the mouse over _mouse, the server asks for a location with this preview; returns the object shown.
        private Transform ShowPreview(uint _previewId, Vector3 _mouse, Vec3 _rot, Vec3 _scale)
        {
            AddGround();
            StandInHost.SetMousePosition(rig.Camera.WorldToScreenPoint(_mouse));
            rig.Send(RequestClientTargetMessage.MessageName, new RequestClientTargetMessage { RequestType = RequestClientTargetMessage.TargetType.TargetLoc, PreviewId = _previewId, rot = _rot, scale = _scale });
            PlacementPreview preview = null;
            // The preview counts as shown only once it holds a child object.
            Assert.True(StandInHost.RunUntil(() => Wait(() => (preview = Object.FindObjectOfType<PlacementPreview>()) != null && preview.transform.childCount > 0), 3000));
            return preview.transform.GetChild(0);
        }

        [Fact]
        public void ALocationRequestWithAPreviewShowsTheObjectOnTheGroundUnderTheMouseUntilItIsAnswered()
        {
            Transform shown = ShowPreview(3, new Vector3(1f, 0f, 3f), new Vec3(0f, 45f, 0f), new Vec3(2f, 2f, 2f));
            StandInHost.RunFrame();
            Assert.NotNull(shown.GetComponent<DynamicObject>());
            Assert.Same(shown.GetComponent<DynamicObject>(), shown.GetComponent<ClientObject>().DynamicInst);
            Assert.Equal(new Vector3(2f, 2f, 2f), shown.localScale);
            Assert.Equal(45f, shown.localEulerAngles.y, 2);
            Assert.True(Vector3.Distance(new Vector3(1f, 0f, 3f), shown.position) < 0.01f, shown.position.ToString());

            // A click moves the preview to the clicked point and answers the request with it; the
            // preview is gone a frame later.
            Click(new Vector3(4f, 0f, 3f));
            Assert.True(Vector3.Distance(new Vector3(4f, 0f, 3f), shown.position) < 0.01f, shown.position.ToString());
            ClientTargetResponseMessage answer = rig.Expect<ClientTargetResponseMessage>();
            Assert.True(answer.Success);
            Assert.True(Vector3.Distance(new Vector3(4f, 0f, 3f), UnityUtil.CreateFromVec3(answer.Loc)) < 0.01f, answer.Loc.ToString());
            StandInHost.RunFrame();
            Assert.Null(Object.FindObjectOfType<PlacementPreview>());
        }

        // A structure's preview keeps to the ground under the mouse, not to its own plot bounds.
        [Fact]
        public void AStructuresPreviewStaysOnTheGroundUnderTheMouseAndAClickAnswersThatPoint()
        {
            Transform shown = ShowPreview(27, new Vector3(2f, 0f, 4f), new Vec3(0f, 0f, 0f), new Vec3(1f, 1f, 1f));
            for (int i = 0; i < 10; i++)
            {
                StandInHost.RunFrame();
                Assert.True(Vector3.Distance(new Vector3(2f, 0f, 4f), shown.position) < 0.01f, i + ": " + shown.position);
            }

            Click(new Vector3(5f, 0f, 2f));
            ClientTargetResponseMessage answer = rig.Expect<ClientTargetResponseMessage>();
            Assert.True(Vector3.Distance(new Vector3(5f, 0f, 2f), UnityUtil.CreateFromVec3(answer.Loc)) < 0.01f, answer.Loc.ToString());
        }

        // In the same scene: a carried potion clicked onto open ground goes to the ground point under the mouse.
        [Fact]
        public void ACarriedItemClickedOntoTheGroundIsDroppedAtTheGroundPointUnderTheMouse()
        {
            AddGround();
            // Container 1 is the hero, so the potion starts as the carried item.
            AddItem(10, "Healing Potion", Vector3.zero, 1);
            Assert.NotNull(rig.Objects.GetCarriedObject());

            Click(new Vector3(4f, 0f, 3f));
            RequestDropMessage drop = rig.Expect<RequestDropMessage>();
            Assert.Equal(10ul, drop.ObjectId);
            // A DropObject of 0 means the item was dropped on the ground, not on an object.
            Assert.Equal(0ul, drop.DropObject);
            Assert.True(Vector3.Distance(new Vector3(4f, 0f, 3f), UnityUtil.CreateFromVec3(drop.DropLocation)) < 0.01f, drop.DropLocation.ToString());
        }

        [Fact]
        public void TheCollisionMapIsDrawnAroundThePlayerWithBlockedCellsApart()
        {
            rig.Player.transform.position = new Vector3(20.5f, 0f, 30.5f);
            rig.Objects.CollisionPathMap = new CollisionPathMap(new Vec2(100f, 100f));
            rig.Objects.CollisionPathMap.AddDynamicCollisionEntry(99, new CollisionEntry
            {
                CollisionBounds = new Rect2(new Vec2(22f, 32f), new Vec2(23f, 32f), new Vec2(23f, 31f), new Vec2(22f, 31f)),
                Height = 2f
            });
            CollisionMapVisualizer visualizer = new GameObject("CollisionMapVisualizer").AddComponent<CollisionMapVisualizer>();
            visualizer.NodePrefab = rig.UI.VisualizerCubePrefab;
            visualizer.BlockedPrefab = rig.UI.VisualizerCubePrefab;

            VisualizerCube[] cubes = null;
            // The blocked cells and the passable cells are drawn as two cubes, told apart by their
            // point counts.
            StandInHost.RunUntil(() => (cubes = Object.FindObjectsOfType<VisualizerCube>()).Length == 2, 60);
            VisualizerCube blocked = cubes.OrderBy(c => c.Points.Length).First();
            VisualizerCube passable = cubes.OrderBy(c => c.Points.Length).Last();
            // Each cell has 8 points: the blocked entry fills 4 cells, and the other 396 of the
            // 400 drawn around the player are passable.
            Assert.Equal(4 * 8, blocked.Points.Length);
            Assert.All(blocked.Points, p => Assert.InRange(p.x, 22f, 23f));
            Assert.All(blocked.Points, p => Assert.InRange(p.z, 31f, 32f));
            Assert.Equal(2f, blocked.Points.Max(p => p.y), 2);
            Assert.Equal(396 * 8, passable.Points.Length);
        }

        [Fact]
        public void TheServersLandPreviewIsDrawnAsATranslucentBox()
        {
            // With these arguments the first corner is (12, 3, 10) and the seventh is (22, -3,
            // 20), so the box reaches 3 above and 3 below the ground. FF0000 is drawn at 0.2
            // alpha.
            Script("UpdateLocalLandPreview", Args(InputRig.Data("plot"), InputRig.Data("FF0000"), new ClientMessageData<double>(10), new ClientMessageData<double>(12),
                new ClientMessageData<double>(20), new ClientMessageData<double>(22), new ClientMessageData<double>(3)), () => Object.FindObjectOfType<VisualizerCube>() != null);
            VisualizerCube plot = Object.FindObjectOfType<VisualizerCube>();
            Assert.Equal(new Vector3(12f, 3f, 10f), plot.Points[0]);
            Assert.Equal(new Vector3(22f, -3f, 20f), plot.Points[6]);
            Assert.Equal(new Color(1f, 0f, 0f, 0.2f), plot.CubeColor);
        }

        // Hotbar drag and drop: an action dragged from a hotbar slot on page 3 and let go off
        // the hotbar is dropped with no slot; let go over another slot it names that slot.
        [Fact]
        public void AnActionDraggedOffTheHotbarIsDroppedWithoutASlot()
        {
            // Page index 2 is page 3. With 10 slots a page, on-screen slot 3 is HotbarActions[23]
            // and action slot 24, and slot 5 is action slot 26.
            HotbarItemAction.CurrentPage = 2;
            var entry = new Dictionary<ClientMessageData, ClientMessageData>
            {
                { InputRig.Data("Slot"), new ClientMessageData<double>(24) },
                { InputRig.Data("ID"), InputRig.Data("fireball") },
                { InputRig.Data("ActionType"), InputRig.Data("Spell") },
                { InputRig.Data("Enabled"), new ClientMessageData<bool>(true) },
            };
            Script("UpdateUserAction", Args(new ClientMessageData<Dictionary<ClientMessageData, ClientMessageData>>(entry)), () => rig.Player.HotbarActions[23] != null);
            UserActionElement from = rig.UI.ActionPanel.HotbarSlots[3];
            UserActionElement to = rig.UI.ActionPanel.HotbarSlots[5];

            Drag(from);
            // Leaving the slot before release drops the action with no slot; entering another slot
            // first names that slot.
            UICamera.Notify(from.gameObject, "OnMouseExit", null);
            StandInHost.SetMouseButton(0, false);
            StandInHost.RunFrames(2);
            Drag(from);
            UICamera.Notify(from.gameObject, "OnMouseExit", null);
            UICamera.Notify(to.gameObject, "OnMouseEnter", null);
            StandInHost.SetMouseButton(0, false);
            StandInHost.RunFrames(2);
            Assert.Equal(new[] { ".xo 1 pickupAction hotbar Spell fireball 24", ".xo 1 dropAction hotbar Spell fireball", ".xo 1 pickupAction hotbar Spell fireball 24", ".xo 1 dropAction hotbar Spell fireball 26" }, rig.Chat());
        }

        [Fact]
        public void DraggingFromAnEmptyHotbarSlotPicksNothingUpAndLogsNoError()
        {
            var errors = new List<string>();
            Application.LogCallback onLog = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
            UserActionElement empty = rig.UI.ActionPanel.HotbarSlots[2];
            Application.logMessageReceived += onLog;
            Drag(empty);
            UICamera.Notify(empty.gameObject, "OnMouseExit", null);
            StandInHost.SetMouseButton(0, false);
            StandInHost.RunFrames(2);
            Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
            Assert.Empty(rig.Chat());
            // An empty slot opens no cursor panel.
            Assert.Null(Object.FindObjectOfType<CursorActionPanel>());
        }

        private static void Drag(UserActionElement _slot)
        {
            // The mouse enters the slot, presses, and moves 100 pixels right over two frames; the
            // caller chooses where the button is let go.
            StandInHost.SetMousePosition(new Vector3(100f, 100f, 0f));
            UICamera.Notify(_slot.gameObject, "OnMouseEnter", null);
            StandInHost.SetMouseButton(0, true);
            UICamera.Notify(_slot.gameObject, "OnMouseDown", null);
            StandInHost.RunFrame();
            StandInHost.SetMousePosition(new Vector3(200f, 100f, 0f));
            StandInHost.RunFrames(2);
        }
    }
}
