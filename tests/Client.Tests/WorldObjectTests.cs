using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CoreUtil.ShardEngineMath;
using ShardsMessages;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;
using ClientToRegion = ShardsMessages.ClientToRegion;

namespace Client.Tests
{
    // The game scene as LoadMap leaves it (ApplicationController in the Game state, MapData, camera, input,
    // ClientObjectManager and GameUI from their prefabs) and a game server peer on loopback.
    internal sealed class ObjectWorld : IDisposable
    {
        public readonly ApplicationController App;
        /// <summary>
        /// The peer records only these client message kinds; a test that reads another kind must
        /// add it here.
        /// </summary>
        public readonly LoopbackPeer Server = new LoopbackPeer("gameplay", ClientToRegion.ChatMessage.MessageName, ClientToRegion.RequestPickUpMessage.MessageName,
            ClientToRegion.RequestDropMessage.MessageName, ClientToRegion.CloseContainerMessage.MessageName, ClientToRegion.DynamicWindowResponseMessage.MessageName);
        /// <summary>
        /// Only exceptions are collected; warnings and errors logged as text are ignored.
        /// </summary>
        public readonly List<string> Errors = new List<string>();

        public ObjectWorld()
        {
            // Subscribed before anything is created so exceptions during setup count; the static
            // event is left again in Dispose.
            Application.logMessageReceived += OnLog;
            App = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("ApplicationController")).GetComponent<ApplicationController>();
            App.StartMultiplayer(Server.Address);
            // The state is set to Game only once the client has opened a session with the peer.
            Assert.True(Pump(() => Server.Listener.SessionIds.Count > 0));
            App.CurGameState = ApplicationController.GameState.Game;

            new GameObject("MapData").AddComponent<MapData>();
            InputController input = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/CameraPrefab")).GetComponent<InputController>();
            // Input handling and camera rotation are off; tests place the camera and call
            // InputController methods directly.
            input.enabled = false;
            input.GetComponentInChildren<CameraRotation>().enabled = false;
            App.InputController = input;
            // Instantiate names the copy with a "(Clone)" suffix; the plain prefab name is
            // restored.
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/ClientObjectManager")).name = "ClientObjectManager";
            BuildGameUI();
            // Two frames run before any test sends objects.
            StandInHost.RunFrames(2);
        }

        public ClientObjectManager Com => ClientObjectManager.Instance;

        private void BuildGameUI()
        {
            GameObject ui = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/GameUI"));
            ui.name = "GameUI";
            App.GameUI = ui.GetComponent<GameUI>();
        }

        public static GameObject Child(GameObject _parent, string _name)
        {
            GameObject go = NGUITools.AddChild(_parent);
            go.name = _name;
            return go;
        }

        private void OnLog(string _condition, string _stackTrace, LogType _type)
        {
            if (_type == LogType.Exception)
            {
                Errors.Add(_condition + "\n" + _stackTrace);
            }
        }

        // Runs frames until the condition holds; gives up after _maxFrames frames, but not before 10 s,
        // so a loopback link slowed by a busy machine is still waited for.
        public bool Pump(Func<bool> _condition, int _maxFrames = 2000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The loop ends only when both limits are spent: 100 frames on a fast machine still
            // wait up to 10 s. The condition is checked after each frame, so at least one frame
            // always runs.
            for (int i = 0; i < _maxFrames || watch.ElapsedMilliseconds < 10000; i++)
            {
                StandInHost.RunFrame();
                Server.ProcessMessages();
                if (_condition())
                {
                    return true;
                }
                Thread.Sleep(1);
            }
            return false;
        }

        public void Send(string _name, object _message)
        {
            Server.Send(_name, _message);
        }

        public void Objects(params ObjectUpdateData[] _updates)
        {
            Send(ObjectUpdateMessage.MessageName, new ObjectUpdateMessage { ObjectUpdates = _updates });
        }

        public void Events(params ObjectEventData[] _events)
        {
            Send(ObjectEventMessage.MessageName, new ObjectEventMessage { ObjectEvents = _events });
        }

        public GameObject WaitFor(ulong _id)
        {
            // Fails the test if the object is not created within Pump's limits.
            Assert.True(Pump(() => Com.GetObjectById(_id) != null), "object " + _id + " was not created");
            return Com.GetObjectById(_id);
        }

        public MobileInstance Spawn(ulong _id, uint _clientId, string _name, Vec3 _pos, bool _local = false, params ComponentEntity[] _extra)
        {
            Objects(Mobile(_id, _clientId, _name, _pos, _local, _extra));
            return WaitFor(_id).GetComponent<MobileInstance>();
        }

        public static ObjectUpdateData Item(ulong _id, uint _clientId, string _name, Vec3 _pos, ulong _container = 0, bool _equipped = false, params SharedObjectProperty[] _props)
        {
            return new ObjectUpdateData
            {
                ObjectId = _id,
                ObjectUpdateType = ObjectUpdateData.UpdateType.CREATE,
                ComponentEntities = new ComponentEntity[]
                {
                    Base(_name, _clientId),
                    new WorldPositionEntity { WorldPos = _pos, ContainerId = _container, IsEquipped = _equipped },
                    new SharedPropertyEntity { ObjectProperties = _props },
                },
            };
        }

        public static ObjectUpdateData Mobile(ulong _id, uint _clientId, string _name, Vec3 _pos, bool _local = false, params ComponentEntity[] _extra)
        {
            return new ObjectUpdateData
            {
                ObjectId = _id,
                ObjectUpdateType = ObjectUpdateData.UpdateType.CREATE,
                AttachedUser = _local ? new GameUser { IsLocal = true } : null,
                ComponentEntities = new ComponentEntity[]
                {
                    Base(_name, _clientId),
                    new MobilePositionEntity { StartPos = _pos },
                    new MobileEntity { MobileType = "Friendly", MoveSpeedFeetPerSecond = 6 },
                }.Concat(_extra).ToArray(),
            };
        }

        public static BaseEntity Base(string _name, uint _clientId)
        {
            return new BaseEntity { Name = _name, ClientId = _clientId, Color = 0xFFFFFFFF, Scale = new Vec3(1, 1, 1) };
        }

        public static ObjectUpdateData Update(ulong _id, params ComponentEntity[] _entities)
        {
            // An UPDATE carries only the given entities; the object keeps everything else it had.
            return new ObjectUpdateData { ObjectId = _id, ObjectUpdateType = ObjectUpdateData.UpdateType.UPDATE, ComponentEntities = _entities };
        }

        public static ObjectUpdateData Destroy(ulong _id)
        {
            return new ObjectUpdateData { ObjectId = _id, ObjectUpdateType = ObjectUpdateData.UpdateType.DESTROY };
        }

        public static SharedPropertyEntity Props(params SharedObjectProperty[] _props)
        {
            return new SharedPropertyEntity { ObjectProperties = _props };
        }

        public static SharedObjectProperty Str(string _name, string _value) => new SharedObjectPropertyString { Name = _name, Value = _value };
        public static SharedObjectProperty Bool(string _name, bool _value) => new SharedObjectPropertyBool { Name = _name, Value = _value };
        public static SharedObjectProperty Dbl(string _name, double _value) => new SharedObjectPropertyDouble { Name = _name, Value = _value };

        /// <summary>
        /// The static log event is left first, so exceptions during shutdown do not reach a
        /// finished test.
        /// </summary>
        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Server.Dispose();
            App.ShutdownNetwork();
        }
    }

    /// <summary>
    /// Records each property-change notification an object receives.
    /// </summary>
    public class PropertyRecorder : MonoBehaviour
    {
        public readonly List<object[]> Seen = new List<object[]>();

        /// <summary>
        /// Nothing here calls this method; it is found by its name, so the name must stay as it is.
        /// </summary>
        private void NotifyObjectPropertyChanged(object[] _args)
        {
            Seen.Add(_args);
        }
    }

    public class WorldObjectTests : EngineTest
    {
        private readonly ObjectWorld world;

        public WorldObjectTests()
        {
            world = new ObjectWorld();
        }

        public override void Dispose()
        {
            world.Dispose();
            base.Dispose();
        }

        [Fact]
        public void ObjectUpdatesCreateFromTheClientObjectTableApplyPropertiesAndDestroy()
        {
            world.Objects(ObjectWorld.Item(10, 3, "Chest", new Vec3(5, 0, 7), 0, false, ObjectWorld.Str("DisplayName", "Old Chest"), ObjectWorld.Bool("IsLocked", false)));
            GameObject chest = world.WaitFor(10);
            DynamicObject dyn = chest.GetComponent<DynamicObject>();
            // Created objects are named "Object", the id, "-" and the sent name.
            Assert.Equal("Object10-Chest", chest.name);
            // The exact type is checked, so a subclass picked for this client id would fail.
            Assert.Equal(typeof(DynamicObject), dyn.GetType());
            Assert.Equal("Old Chest", dyn.DisplayName);
            // The Vec3's x and z are the object's ground position.
            Assert.Equal(new Vector2(5, 7), new Vector2(chest.transform.position.x, chest.transform.position.z));
            Assert.Contains(dyn, world.Com.AllWorldObjects);

            PropertyRecorder recorder = chest.AddComponent<PropertyRecorder>();
            world.Objects(ObjectWorld.Update(10, ObjectWorld.Props(ObjectWorld.Bool("IsLocked", true))));
            Assert.True(world.Pump(() => recorder.Seen.Count > 0));
            // Each notification carries the property name and its new value.
            Assert.Equal(new object[] { "IsLocked", true }, recorder.Seen[0]);
            Assert.True(dyn.GetObjectProperty<bool>("IsLocked"));

            world.Objects(ObjectWorld.Destroy(10));
            // chest == null uses Unity's destroyed-object check, so this waits for the destroy to
            // take effect.
            Assert.True(world.Pump(() => chest == null));
            Assert.Null(world.Com.GetObjectById(10));
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        // A property the object did not have at creation.
        [Fact]
        public void PropertyUpdateAddsAPropertyTheObjectDidNotHave()
        {
            world.Objects(ObjectWorld.Item(11, 3, "Chest", new Vec3(1, 0, 1)));
            GameObject chest = world.WaitFor(11);
            PropertyRecorder recorder = chest.AddComponent<PropertyRecorder>();

            world.Objects(ObjectWorld.Update(11, ObjectWorld.Props(ObjectWorld.Bool("IsOpen", true)), ObjectWorld.Base("Big Chest", 3)));
            // Although only 300 frames are asked for, Pump still waits up to 10 s.
            Assert.True(world.Pump(() => recorder.Seen.Count > 0, 300));
            Assert.True(chest.GetComponent<DynamicObject>().GetObjectProperty<bool>("IsOpen"));
            Assert.Equal("Big Chest", chest.GetComponent<DynamicObject>().DisplayName);
        }

        [Fact]
        public void AnObjectDestroyedBeforeItAppearsNeverShowsAndAnUpdateSentWithItsCreateIsApplied()
        {
            // Object 30 is destroyed in the same message that creates it, and 31's update comes
            // right after its create.
            world.Objects(ObjectWorld.Item(30, 3, "Chest", new Vec3(1, 0, 1)), ObjectWorld.Destroy(30),
                ObjectWorld.Item(31, 3, "Chest", new Vec3(2, 0, 2)), ObjectWorld.Update(31, ObjectWorld.Props(ObjectWorld.Bool("IsLocked", true))));
            GameObject chest = world.WaitFor(31);
            Assert.True(world.Pump(() => chest.GetComponent<DynamicObject>().GetObjectProperty<bool>("IsLocked"), 100));

            // The destroy comes the frame after the create, while the chest's prefab still loads.
            world.Objects(ObjectWorld.Item(32, 3, "Chest", new Vec3(3, 0, 3)));
            // The sleep and single frame let the create start before the destroy is sent.
            Thread.Sleep(200);
            StandInHost.RunFrame();
            world.Objects(ObjectWorld.Destroy(32));
            Thread.Sleep(200);
            StandInHost.RunFrames(10);
            Assert.Null(world.Com.GetObjectById(30));
            Assert.Null(world.Com.GetObjectById(32));
            // Only chest 31 is left among all DynamicObjects in the scene.
            Assert.Equal(new[] { chest }, UnityEngine.Object.FindObjectsOfType<DynamicObject>().Select(d => d.gameObject));
        }

        [Fact]
        public void AWorldContainerChestIsCreatedWithoutErrors()
        {
            world.Objects(ObjectWorld.Item(12, 3, "Chest", new Vec3(1, 0, 1), 0, false, ObjectWorld.Bool("WorldContainer", true)));
            GameObject chest = world.WaitFor(12);
            Assert.Contains(chest.GetComponent<DynamicObject>(), world.Com.AllWorldObjects);
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        [Fact]
        public void LocalPlayerIsMadeAtOnceAndSwitchedToAnotherMobile()
        {
            world.Objects(ObjectWorld.Mobile(2, 2, "Guard", new Vec3(4, 0, 0)), ObjectWorld.Mobile(1, 1, "Hero", new Vec3(0, 0, 0), true));
            // The local mobile is sent after the guard; the player must still be made from it.
            StandInHost.RunFrame();
            Assert.True(world.Pump(() => world.App.Player != null));
            LocalPlayer hero = world.App.Player;
            Assert.Equal(1ul, hero.ObjectId);
            // The local player's object is tagged "Player".
            Assert.Equal("Player", hero.tag);
            GameObject guard = world.WaitFor(2);
            Assert.Equal(typeof(MobileInstance), guard.GetComponent<MobileInstance>().GetType());

            world.Send(ChangeAttachedObjectMessage.MessageName, new ChangeAttachedObjectMessage { TargetId = 2 });
            // The switch replaces App.Player, so waiting for a different reference shows it has
            // happened.
            Assert.True(world.Pump(() => world.App.Player != hero));
            StandInHost.RunFrame();
            Assert.Equal(2ul, world.App.Player.ObjectId);
            Assert.Same(guard, world.App.Player.gameObject);
            // The old mobile loses its LocalPlayer but stays a MobileInstance with its own id.
            Assert.Null(hero.gameObject.GetComponent<LocalPlayer>());
            Assert.Equal(1ul, hero.gameObject.GetComponent<MobileInstance>().ObjectId);
            // The new LocalPlayer takes over the guard's display name.
            Assert.Equal("Guard", guard.GetComponent<LocalPlayer>().DisplayName);
        }

        [Fact]
        public void ThePickerFindsObjectsByTheirPickerBoundsAndAGroundClickShowsTheMouseRing()
        {
            MobileInstance guard = world.Spawn(2, 2, "Guard", new Vec3(10, 0, 10));
            world.Objects(ObjectWorld.Item(3, 3, "Chest", new Vec3(10, 0, 14)));
            GameObject chest = world.WaitFor(3);
            // A frame lets the chest finish appearing before it is picked.
            StandInHost.RunFrame();
            Camera cam = Camera.main;
            // The camera sits above and behind both objects and looks between them, so each
            // projects to a distinct screen point.
            cam.transform.position = new Vector3(10, 12, -4);
            cam.transform.LookAt(new Vector3(10, 0, 12));
            WorldObjectPicker picker = new WorldObjectPicker { SceneCamera = cam };

            // A point one unit above the guard's feet, within its picker bounds, must pick the
            // guard.
            picker.UpdateMouseOverObject(cam.WorldToScreenPoint(new Vector3(10, 1, 10)));
            Assert.Same(guard.ClientObjComp, picker.MouseOverObject);
            picker.UpdateMouseOverObject(cam.WorldToScreenPoint(new Vector3(10, 0.5f, 14)));
            Assert.Same(chest.GetComponent<ClientObject>(), picker.MouseOverObject);
            // Open ground picks nothing.
            picker.UpdateMouseOverObject(cam.WorldToScreenPoint(new Vector3(4, 0, 4)));
            Assert.Null(picker.MouseOverObject);

            // The ring is placed where the ground was clicked.
            world.App.InputController.PlaySurfaceClickEffect(new Vector3(4, 0, 4));
            AutoDestroyParticle ring = UnityEngine.Object.FindObjectsOfType<AutoDestroyParticle>().Single(p => p.name.StartsWith("MouseRing"));
            Assert.Equal(new Vector3(4, 0, 4), ring.transform.position);
        }

        [Fact]
        public void AStructuresPlacementPreviewIsOutlinedByThePlotBoundWalls()
        {
            world.App.InputController.CreatePlacementPreview(27, null, Vector3.zero, Vector3.one);
            // The preview must be outlined by four PlotBoundPreview walls.
            Assert.True(world.Pump(() => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("PlotBoundPreview")) == 4, 200));
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        [Fact]
        public void PermanentObjectStatesReachTheirStateHandlers()
        {
            GameObject lever = new GameObject("Lever");
            // A permanent object is registered from the scene, not by a server message; the Pump
            // waits for the manager to find it.
            lever.AddComponent<ClientObject>().PermanentId = 77;
            HideMeshStateHandler handler = lever.AddComponent<HideMeshStateHandler>();
            handler.HideMesh = ObjectWorld.Child(lever, "Mesh");
            Assert.True(world.Pump(() => world.Com.GetPermanentObjectById(77) != null));

            // An empty update first marks the permanent objects initialized; the state change is
            // sent only after that.
            world.Send(PermanentObjectStateUpdateMessage.MessageName, new PermanentObjectStateUpdateMessage { PermanentObjectStateUpdates = new PermanentObjectStateUpdateData[0] });
            Assert.True(world.Pump(() => world.Com.PermanentObjectsInitialized));
            world.Send(PermanentObjectStateUpdateMessage.MessageName, new PermanentObjectStateUpdateMessage
            {
                PermanentObjectStateUpdates = new[] { new PermanentObjectStateUpdateData { PermanentId = 77, StateIndex = 1 } },
            });
            // State 1 makes the handler hide its mesh.
            Assert.True(world.Pump(() => !handler.HideMesh.activeSelf));
        }

        [Fact]
        public void MobileMovesAlongItsPathAndShowsNameTitleStatsEquipmentAndDeath()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            MobileInstance guard = world.Spawn(2, 2, "Guard", new Vec3(10, 0, 0), false,
                ObjectWorld.Props(ObjectWorld.Str("Title", "Captain")),
                new ObjectStatsEntity { StatEntries = new StatEntry[] { new RegeneratingStatEntry { Name = "Health", CurValue = 50, MaxValue = 100 } } });
            OverheadPanel overhead = guard.OverheadPanelRef;
            Assert.Equal("Guard", overhead.transform.Find("DisplayName").GetComponent<UILabel>().text);
            Assert.Equal("Captain", overhead.transform.Find("Title").GetComponent<UILabel>().text);
            Assert.Equal(50, guard.GetStatByName("Health"));

            // The guard walks from x 10 toward x 20 along its path.
            world.Objects(ObjectWorld.Update(2, new MobilePositionEntity { StartPos = new Vec3(10, 0, 0), Path = new[] { new Vec3(20, 0, 0) }, MoveSpeedModifier = 1 }));
            Assert.True(world.Pump(() => guard.transform.position.x > 11));
            StandInHost.RunFrames(20);
            // After 20 more frames it is still on its way, short of the path's end.
            Assert.InRange(guard.transform.position.x, 11, 19.9f);
            // Walking toward +x gives a yaw of 90 degrees, compared to one decimal place.
            Assert.Equal(90, guard.transform.eulerAngles.y, 1);

            // The sword held by mobile 2 appears under its model as "Equipment" plus the item id.
            world.Objects(ObjectWorld.Item(3, 5, "Short Sword", new Vec3(0, 0, 0), 2, true));
            world.WaitFor(3);
            Transform model = guard.transform.Find("Model");
            Assert.NotNull(model.Find("Equipment3"));
            Animator animator = model.GetComponent<Animator>();
            // Equipping a one-handed weapon sets the animator's WeaponGrip.
            Assert.Equal((float)EquipmentObject.WeaponGripTypes.OneHanded, animator.GetFloat("WeaponGrip"));

            world.Objects(ObjectWorld.Update(2, ObjectWorld.Props(ObjectWorld.Bool("IsDead", true))));
            Assert.True(world.Pump(() => animator.GetBool("IsDead")));
            // A dead mobile's status bars are hidden.
            Assert.False(overhead.StatusBars.gameObject.activeSelf);
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        [Fact]
        public void MountCarriesTheRiderOnItsBone()
        {
            MobileInstance guard = world.Spawn(2, 2, "Guard", new Vec3(10, 0, 0));
            world.Objects(ObjectWorld.Mobile(4, 8, "Horse", new Vec3(10, 0, 0)));
            GameObject horse = world.WaitFor(4);
            // Equipping the horse to the guard makes the guard its parent.
            world.Objects(ObjectWorld.Update(4, new WorldPositionEntity { ContainerId = 2, IsEquipped = true }));
            Assert.True(world.Pump(() => horse.transform.parent == guard.transform));
            // The guard's model is either directly under the guard or moved into the horse's
            // saddle.
            Transform model = guard.transform.Find("Model") ?? horse.transform.Find("Model/Saddle/Model");
            Assert.Equal("Saddle", model.parent.name);
            // Riding this mount sets MountType to 1.
            Assert.Equal(1f, model.GetComponent<Animator>().GetFloat("MountType"));
        }

        // A mobile without a title keeps the name on its base line.
        [Fact]
        public void MobileWithoutTitleKeepsItsNameOnTheBaseLine()
        {
            MobileInstance guard = world.Spawn(2, 2, "Guard", new Vec3(10, 0, 0));
            Transform name = guard.OverheadPanelRef.transform.Find("DisplayName");
            Assert.Equal(0f, name.localPosition.y);
        }

        [Fact]
        public void ObjectEventsPlayAnimationsEffectsSoundsAndMusic()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            MobileInstance guard = world.Spawn(2, 2, "Guard", new Vec3(10, 0, 0));
            world.Events(
                new ObjectEventAnimationData { ObjectId = 2, AnimationName = "attack" },
                new ObjectEventEffectData { SourceObjectId = 2, EffectName = "Sparkle" },
                new ObjectEventEffectData { EffectName = "Sparkle", SourceLocation = new Vec3(3, 0, 4), DurationSecs = 2 },
                new ObjectEventEffectData { SourceObjectId = 1, TargetObjectId = 2, EffectName = "Arrow", VelocityUnitsPerSecond = 20, DurationSecs = 1, FlightSound = "" },
                new ObjectEventSoundData { ObjectId = 2, SoundName = "event:/Mobiles/Human_hit" },
                new ObjectEventMusicData { MusicName = "event:/Music/Town" });
            Transform hitPoint = guard.transform.Find("EffectHitPoint");
            Assert.True(world.Pump(() => hitPoint.Find("Sparkle") != null));
            Animator animator = guard.transform.Find("Model").GetComponent<Animator>();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("attack"));
            // An effect at a location is left at the root, while one on an object is parented
            // under its EffectHitPoint.
            GameObject atLocation = UnityEngine.Object.FindObjectsOfType<AutoDestroyParticle>().Select(p => p.gameObject).Single(g => g.transform.parent == null);
            Assert.Equal(new Vector3(3, 0, 4), atLocation.transform.position);
            ProjectileEffect arrow = UnityEngine.Object.FindObjectOfType<ProjectileEffect>();
            Assert.Same(guard.gameObject, arrow.TargetObject);
            // The sound and the music are each started exactly once.
            Assert.Contains(FMODUnity.FMODHost.Instances, i => i.Path == "event:/Mobiles/Human_hit" && i.StartCount == 1);
            Assert.Contains(FMODUnity.FMODHost.Instances, i => i.Path == "event:/Music/Town" && i.StartCount == 1);

            // Stopping an effect by name removes it from the source's hit point.
            world.Events(new ObjectEventStopEffectData { SourceObjectId = 2, EffectName = "Sparkle" });
            Assert.True(world.Pump(() => hitPoint.Find("Sparkle") == null));
            // The arrow destroys itself after its one-second flight.
            Assert.True(world.Pump(() => arrow == null));
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        [Fact]
        public void ChargedWeaponEffectOutlinesTheEquippedWeaponUntilItEnds()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            MobileInstance guard = world.Spawn(2, 2, "Guard", new Vec3(10, 0, 0));
            world.Objects(ObjectWorld.Item(3, 5, "Short Sword", new Vec3(0, 0, 0), 2, true));
            world.WaitFor(3);
            Renderer blade = guard.transform.Find("Model/Equipment3").GetComponentInChildren<Renderer>();
            Material before = blade.sharedMaterial;

            world.Events(new ObjectEventEffectData { SourceObjectId = 3, EffectName = "ChargedWeaponEffect", DurationSecs = 0.5f });
            // The outline shader is applied while the effect lasts and the weapon's Standard
            // shader returns when it ends.
            Assert.True(world.Pump(() => blade.sharedMaterial.shader.name == "Custom/weapon_outline"));
            Assert.True(world.Pump(() => UnityEngine.Object.FindObjectOfType<ChargedWeaponEffect>() == null));
            Assert.Equal("Standard", blade.sharedMaterial.shader.name);
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        // A thrown object's flight sound stops with it.
        [Fact]
        public void ThrownObjectStopsItsFlightSoundWhenDestroyed()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            world.Spawn(2, 2, "Guard", new Vec3(10, 0, 0));
            world.Events(new ObjectEventEffectData
            {
                SourceObjectId = 1, TargetObjectId = 2, EffectName = "ThrownObject", VelocityUnitsPerSecond = 20,
                DurationSecs = 0.5f, EffectArgs = "ClientId=4 Hue=FFFFFF", FlightSound = "event:/Projectiles/Whoosh",
            });
            Assert.True(world.Pump(() => FMODUnity.FMODHost.Instances.Any(i => i.Path == "event:/Projectiles/Whoosh")));
            Assert.True(world.Pump(() => UnityEngine.Object.FindObjectOfType<ThrownClientObjectEffect>() == null));
            // The flight sound is stopped exactly once when the thrown object goes.
            Assert.Equal(1, FMODUnity.FMODHost.Instances.Single(i => i.Path == "event:/Projectiles/Whoosh").StopCount);
        }

        [Fact]
        public void AThrownObjectFliesWithItsHue()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            world.Spawn(2, 2, "Guard", new Vec3(10, 0, 0));
            world.Events(new ObjectEventEffectData
            {
                SourceObjectId = 1, TargetObjectId = 2, EffectName = "ThrownObject", VelocityUnitsPerSecond = 20, DurationSecs = 0.5f, EffectArgs = "ClientId=28 Hue=FFC08040",
            });
            DynamicObject thrown = null;
            Assert.True(world.Pump(() => (thrown = UnityEngine.Object.FindObjectOfType<ThrownClientObjectEffect>()?.GetComponentInChildren<DynamicObject>()) != null));
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            thrown.GetComponentInChildren<Renderer>().GetPropertyBlock(block, 0);
            // Hue=FFC08040 is expected as red 0xC0, green 0x80, blue 0x40 with an alpha of 1.
            Assert.Equal(new Color(0xC0 / 255f, 0x80 / 255f, 0x40 / 255f, 1f), block.GetColor(Shader.PropertyToID("_Color")));
            Assert.True(world.Pump(() => thrown == null));
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        [Fact]
        public void AMonolithFadesToItsNewRatio()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            MobileInstance monolith = world.Spawn(2, 26, "Monolith", new Vec3(10, 0, 0), false, new ObjectStatsEntity { StatEntries = new[] { new StatEntry { Name = "Ratio", CurValue = 0 } } });
            Renderer model = monolith.transform.Find("Model").GetComponent<Renderer>();
            world.Objects(ObjectWorld.Update(2, new ObjectStatsEntity { StatEntries = new[] { new StatEntry { Name = "Ratio", CurValue = 1 } } }));
            // The fade from 0 to 1 is seen part way, between 0.2 and 0.9, before it reaches
            // exactly 1.
            Assert.True(world.Pump(() => model.sharedMaterial.GetFloat("_IncorporealRatio") > 0.2f));
            Assert.InRange(model.sharedMaterial.GetFloat("_IncorporealRatio"), 0.2f, 0.9f);
            Assert.True(world.Pump(() => model.sharedMaterial.GetFloat("_IncorporealRatio") == 1f));
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        // A character window's side panels hold its first two subwindows; labels sum stats and count down.
        [Fact]
        public void ServerWindowShowsStatsAndATimerInTheCharacterFrameAndSendsACheckedBox()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true, new ObjectStatsEntity { StatEntries = new[] { new StatEntry { Name = "Str", CurValue = 10.456 } } });
            world.Send(OpenDynamicWindowMessage.MessageName, new OpenDynamicWindowMessage
            {
                WindowId = "Character1", TargetId = 1, WindowFormat = new DynamicWindowFormat
                {
                    WindowType = "Character", Title = "Hero", Width = 300, Height = 300, WindowElements = new WindowElementFormat[]
                    {
                        new SubwindowFormat { Elements = new WindowElementFormat[] { new LabelFormat { Text = "Strength [STAT:Str+5]" } } },
                        new SubwindowFormat { Elements = new WindowElementFormat[] { new LabelFormat { Text = "Ends in [SHORTTIMER:90]" } } },
                        new ButtonFormat { Y = 50, ButtonType = "Check", Text = "Show helmet", ReturnId = "helmet" },
                    },
                },
            });
            Assert.True(world.Pump(() => FloatingPanelManager.Instance.HasPanel("Character1")));
            DynamicWindowCharacterWindowFrame frame = FloatingPanelManager.Instance.GetPanel("Character1").GetComponentInChildren<DynamicWindowCharacterWindowFrame>();
            UILabel stat = frame.LeftFrame.GetComponentInChildren<UILabel>();
            UILabel timer = frame.RightFrame.GetComponentInChildren<UILabel>();
            // Str 10.456 + 5 = 15.456 shows as "15.46"; a 90 s timer shows "1m 29s" once the first
            // second has passed.
            Assert.True(world.Pump(() => stat.text == "Strength 15.46" && timer.text == "Ends in 1m 29s"));
            // The timer keeps counting down, a second later "1m 28s".
            Assert.True(world.Pump(() => timer.text == "Ends in 1m 28s"));

            // A checked box sends its ReturnId as the window response.
            Assert.True(NGUIStandInHost.Click(frame.transform.parent.GetComponentInChildren<DynamicWindowCheckButton>().gameObject));
            Assert.True(world.Pump(() => world.Server.Count(ClientToRegion.DynamicWindowResponseMessage.MessageName) == 1));
            Assert.Equal("helmet", world.Server.All<ClientToRegion.DynamicWindowResponseMessage>(ClientToRegion.DynamicWindowResponseMessage.MessageName)[0].ResultString);
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }

        // A Simple button's click reaches its window as a default button's does; hovering a Backpack button shows the backpack's tooltip.
        [Fact]
        public void ASimpleButtonSendsItsResponseOrCommandAndAHoveredBackpackButtonShowsItsTooltip()
        {
            world.Spawn(1, 1, "Hero", new Vec3(0, 0, 0), true);
            world.Objects(ObjectWorld.Item(20, 7, "Backpack", new Vec3(0, 0, 0), 1, true, ObjectWorld.Dbl("Capacity", 20), ObjectWorld.Dbl("NumItems", 1)));
            world.WaitFor(20);
            world.Send(OpenDynamicWindowMessage.MessageName, new OpenDynamicWindowMessage
            {
                WindowId = "pack", TargetId = 1, WindowFormat = new DynamicWindowFormat
                {
                    Title = "Pack", Width = 300, Height = 100, WindowElements = new WindowElementFormat[]
                    {
                        new ButtonFormat { ButtonType = "Simple", Text = "Sell", ReturnId = "sell" },
                        new ButtonFormat { X = 100, ButtonType = "Backpack", ButtonState = "" },
                        new ButtonFormat { X = 200, ButtonType = "Simple", Text = "Bow", ServerCommand = "bow" },
                    },
                },
            });
            Assert.True(world.Pump(() => FloatingPanelManager.Instance.HasPanel("pack")));
            Transform window = FloatingPanelManager.Instance.GetPanel("pack").transform;
            // Buttons are named by their index among the window's elements.
            Assert.True(NGUIStandInHost.Click(window.Find("0").gameObject));
            Assert.True(NGUIStandInHost.Click(window.Find("2").gameObject));
            Assert.True(world.Pump(() => world.Server.Count(ClientToRegion.DynamicWindowResponseMessage.MessageName) == 1
                && world.Server.All<ClientToRegion.ChatMessage>(ClientToRegion.ChatMessage.MessageName).Any(m => m.ChatString == ".x bow")));
            Assert.Equal("sell", world.Server.All<ClientToRegion.DynamicWindowResponseMessage>(ClientToRegion.DynamicWindowResponseMessage.MessageName)[0].ResultString);

            NGUIStandInHost.Hover(window.Find("1").gameObject);
            // Capacity 20 and NumItems 1 give "Contains: 1 / 20 Items".
            Assert.True(world.Pump(() => Tooltip.mDefaultTooltip.text.text == "Contains: 1 / 20 Items"), Tooltip.mDefaultTooltip.text.text);
            Assert.Equal("Backpack", Tooltip.mDefaultTooltip.titleText.text);
            StandInHost.RunFrames(60);
            // After 60 frames of hovering the tooltip is fully shown, and 60 frames after the
            // hover ends it is fully faded.
            Assert.Equal(1f, Tooltip.mDefaultTooltip.text.color.a);
            NGUIStandInHost.Hover(null);
            StandInHost.RunFrames(60);
            Assert.Equal(0f, Tooltip.mDefaultTooltip.text.color.a);
            Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
        }
    }

    // Picking in the program's game scene: the hovered mobile chooses the cursor (the Cursors textures
    // InputController.Start loads) and a left click, past the double-click time after the start, targets it.
    public class PickingTests : EngineTest
    {
        [Fact]
        public void HoveringAMobileShowsItsCursorAndALeftClickTargetsIt()
        {
            using (InputRig rig = new InputRig())
            {
                rig.AddMobile(1, Vector3.zero, true);
                MobileInstance guard = rig.AddMobile(2, new Vector3(4f, 0f, 0f));
                StandInHost.RunFrames(2);
                // With nothing under the mouse the default pointer is shown.
                Assert.Equal("Cursor_Pointer_Default", StandInHost.CursorTexture.name);

                // The mouse is put over a point one unit above the guard's origin.
                StandInHost.SetMousePosition(rig.Camera.WorldToScreenPoint(guard.transform.position + Vector3.up));
                StandInHost.RunFrames(2);
                Assert.Equal("Cursor_MobileInteract", StandInHost.CursorTexture.name);
                // These frames pass the double-click time, so the click below counts as a single
                // click.
                StandInHost.RunFrames(60);
                StandInHost.SetMouseButton(0, true);
                StandInHost.RunFrame();
                StandInHost.SetMouseButton(0, false);
                // Targeting may take some frames; up to 60 are allowed.
                Assert.True(StandInHost.RunUntil(() => rig.Input.CurrentTarget == guard, 60));
            }
        }
    }
}
