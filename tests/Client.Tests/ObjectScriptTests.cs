using System.Linq;
using System.Reflection;
using CoreUtil.ShardEngineMath;
using FMODUnity;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    // State handlers and object property scripts react to their object's changes.
    public class ObjectScriptTests : EngineTest
    {
        /// <summary>
        /// Reaches non-public serialized fields. An unknown name returns no field and the SetValue
        /// call throws.
        /// </summary>
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// A child made inactive starts hidden, so each handler's first switch is visible in the
        /// asserts.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// MapData with 512 x 512 extents is created before the manager prefab, so it exists when
        /// the manager starts.
        /// </summary>
        private static ClientObjectManager Manager()
        {
            new GameObject("MapData").AddComponent<MapData>().MapExtents = new Vector2(512f, 512f);
            ClientObjectManager manager = Object.Instantiate(Resources.Load<GameObject>("Prefabs/ClientObjectManager")).GetComponent<ClientObjectManager>();
            StandInHost.RunFrame();
            return manager;
        }

        [Fact]
        public void PermanentObjectStateDrivesItsStateHandlers()
        {
            ClientObjectManager manager = Manager();
            GameObject gate = new GameObject("Gate");
            gate.AddComponent<ClientObject>().PermanentId = 5;
            GameObject[] meshes = { Child(gate, "Closed"), Child(gate, "Open", false), Child(gate, "Broken", false) };
            Child(gate, "Meshes").AddComponent<AlternateMeshStateHandler>().StateMeshes = meshes;
            GameObject[] bars = { Child(gate, "Bar1"), Child(gate, "Bar2") };
            Child(gate, "Bars").AddComponent<DeadGateStateHandler>().StateMeshes = bars;
            GameObject groove = Child(gate, "Groove");
            Animator grooveAnimator = groove.AddComponent<Animator>();
            groove.AddComponent<MonolithGrooveStateHandler>();
            GameObject fill = Child(gate, "Fill");
            Animator fillAnimator = fill.AddComponent<Animator>();
            SetField(fill.AddComponent<AnimatorIntHandler>(), "animationIntStates", new[] { 0, 50, 100 });

            // Registering the gate's PermanentId takes frames; setting state before it is
            // registered would reach no handler.
            Assert.True(StandInHost.RunUntil(() => manager.PermanentObjectLookup.ContainsKey(5), 120));
            manager.SetPermanentObjectState(5, 2);

            // State 2 shows meshes[2] and keeps both bars. The int handler gets 50, which is
            // animationIntStates[1].
            Assert.Equal(new[] { false, false, true }, meshes.Select(m => m.activeSelf));
            Assert.Equal(new[] { true, true }, bars.Select(m => m.activeSelf));
            Assert.Equal(Animator.StringToHash("Activate"), grooveAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.Equal(50, fillAnimator.GetInteger("FillPercent"));

            manager.SetPermanentObjectState(5, 1);
            // State 1 shows meshes[1] and only the first bar. The int handler gets 0, which is
            // animationIntStates[0].
            Assert.Equal(new[] { false, true, false }, meshes.Select(m => m.activeSelf));
            Assert.Equal(new[] { true, false }, bars.Select(m => m.activeSelf));
            Assert.Equal(Animator.StringToHash("Deactivate"), grooveAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.Equal(0, fillAnimator.GetInteger("FillPercent"));
        }

        // Server objects made from the client-object table, their properties then changed by the server.
        private static GameObject Create(ObjectWorld _world, ulong _id, uint _clientId, params SharedObjectProperty[] _props)
        {
            // The object's x is taken from its id. One more frame runs after it appears, before
            // its first state is asserted.
            _world.Objects(ObjectWorld.Item(_id, _clientId, "Object", new Vec3(_id, 0, 1), 0, false, _props));
            GameObject go = _world.WaitFor(_id);
            StandInHost.RunFrame();
            return go;
        }

        private static void Change(ObjectWorld _world, ulong _id, params SharedObjectProperty[] _props)
        {
            // An update carries only the listed properties; the others keep their values.
            _world.Objects(ObjectWorld.Update(_id, ObjectWorld.Props(_props)));
        }

        [Fact]
        public void DoorOpensClosesAndLocksWithItsProperties()
        {
            using (ObjectWorld world = new ObjectWorld())
            {
                Transform door = Create(world, 3, 6, ObjectWorld.Bool("IsOpen", false), ObjectWorld.Bool("IsLocked", true)).transform;
                Assert.IsType<DoorInstance>(door.GetComponent<DynamicObject>());
                Assert.True(door.Find("Lock").gameObject.activeSelf);

                Change(world, 3, ObjectWorld.Bool("IsOpen", true));
                Assert.True(world.Pump(() => door.Find("door_open").gameObject.activeSelf && !door.Find("door_closed").gameObject.activeSelf));
                // Exactly one start: the open sound must fire once per change, not on each frame.
                Assert.Equal(1, FMODHost.Instances.Single(i => i.Path == "event:/Objects/Door_open").StartCount);

                // Unlock and close arrive in one update, and both must take effect.
                Change(world, 3, ObjectWorld.Bool("IsLocked", false), ObjectWorld.Bool("IsOpen", false));
                Assert.True(world.Pump(() => door.Find("door_closed").gameObject.activeSelf && !door.Find("door_open").gameObject.activeSelf));
                Assert.False(door.Find("Lock").gameObject.activeSelf);
                Assert.Equal(1, FMODHost.Instances.Single(i => i.Path == "event:/Objects/Door_close").StartCount);
                Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
            }
        }

        [Fact]
        public void PropertyScriptsShowTheirPropertyAtStartAndOnChange()
        {
            using (ObjectWorld world = new ObjectWorld())
            {
                TextMesh label = Create(world, 4, 17, ObjectWorld.Str("Text", "Inn")).transform.Find("Label").GetComponent<TextMesh>();
                Transform stage = Create(world, 5, 9, ObjectWorld.Str("Variation", "A")).transform;
                Transform lamp = Create(world, 6, 18, ObjectWorld.Bool("IsLit", false)).transform;
                Transform pile = Create(world, 7, 12, ObjectWorld.Str("VisualState", "Stage2")).transform;
                Assert.Equal("Inn", label.text);
                Assert.True(stage.Find("A").gameObject.activeSelf && !stage.Find("B").gameObject.activeSelf);
                Assert.False(lamp.Find("Flame").gameObject.activeSelf);
                // The stages add up: Stage2 shows Stage1 and Stage2.
                Assert.Equal(new[] { true, true, false }, new[] { "Stage1", "Stage2", "Stage3" }.Select(n => pile.Find(n).gameObject.activeSelf));

                Change(world, 4, ObjectWorld.Str("Text", "Closed"));
                Change(world, 5, ObjectWorld.Str("Variation", "B"));
                Change(world, 6, ObjectWorld.Bool("IsLit", true));
                Change(world, 7, ObjectWorld.Str("VisualState", "Stage3"));
                // Only the last change is pumped for; the asserts below expect the three earlier
                // updates to be handled by then.
                Assert.True(world.Pump(() => pile.Find("Stage3").gameObject.activeSelf));
                Assert.Equal("Closed", label.text);
                Assert.True(stage.Find("B").gameObject.activeSelf && !stage.Find("A").gameObject.activeSelf);
                Assert.True(lamp.Find("Flame").gameObject.activeSelf);
                Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
            }
        }

        [Fact]
        public void ToggleSoundFollowsItsPropertyAndIgnoresOtherProperties()
        {
            using (ObjectWorld world = new ObjectWorld())
            {
                Transform brazier = Create(world, 9, 19, ObjectWorld.Bool("IsLit", true)).transform;
                FMODHost.Instance fire = FMODHost.Instances.Single(i => i.Path == "event:/Objects/Fire");
                Assert.Equal(brazier, fire.AttachedTo);
                Assert.Equal(1, fire.StartCount);

                // The Variation change in the same update must not touch the sound. IsLit false
                // stops it once and releases it.
                Change(world, 9, ObjectWorld.Str("Variation", "Iron"), ObjectWorld.Bool("IsLit", false));
                Assert.True(world.Pump(() => fire.StopCount == 1));
                Assert.True(fire.Released);
                Assert.True(world.Errors.Count == 0, string.Join("\n", world.Errors.Take(2)));
            }
        }

        [Fact]
        public void VisualStateHandlerShowsTheNamedStateOrTheDefault()
        {
            using (ObjectWorld world = new ObjectWorld())
            {
                Transform pile = Create(world, 6, 21, ObjectWorld.Str("VisualState", "Half")).transform;
                GameObject[] states = new[] { "Empty", "Half", "Full" }.Select(n => pile.Find(n).gameObject).ToArray();
                Assert.Equal(new[] { false, true, false }, states.Select(g => g.activeSelf));

                // An unknown state name falls back to the first state, Empty.
                Change(world, 6, ObjectWorld.Str("VisualState", "Rotten"));
                Assert.True(world.Pump(() => states[0].activeSelf));
                Assert.Equal(new[] { true, false, false }, states.Select(g => g.activeSelf));

                Change(world, 6, ObjectWorld.Str("VisualState", "Full"));
                // Full must show first, so that the empty name below is seen falling back from a
                // real state.
                Assert.True(world.Pump(() => states[2].activeSelf));
                Change(world, 6, ObjectWorld.Str("VisualState", ""));
                Assert.True(world.Pump(() => states[0].activeSelf));
                Assert.Equal(new[] { true, false, false }, states.Select(g => g.activeSelf));
            }
        }

        [Fact]
        public void GolemSwapsToItsPiecesToDieAndBackAfterSpawning()
        {
            using (ObjectWorld world = new ObjectWorld())
            {
                MobileInstance golem = world.Spawn(8, 25, "Golem", new Vec3(3, 0, 3));
                GameObject living = golem.transform.Find("Model").gameObject;
                GameObject pieces = golem.transform.Find("Pieces").gameObject;
                Animator piecesAnimator = pieces.GetComponent<Animator>();
                GolemCustomAnimations anims = golem.GetComponent<GolemCustomAnimations>();

                // "die" swaps the living model for the pieces and plays fallIntoPieces. The pieces
                // stay shown after that animation completes.
                world.Events(new ObjectEventAnimationData { ObjectId = 8, AnimationName = "die" });
                Assert.True(world.Pump(() => pieces.activeSelf));
                Assert.False(living.activeSelf);
                Assert.Equal(Animator.StringToHash("fallIntoPieces"), piecesAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
                anims.AnimComplete();
                Assert.True(pieces.activeSelf);

                // "Spawn" plays gatherIntoGolem on the pieces; completing it brings back the
                // living model.
                world.Events(new ObjectEventAnimationData { ObjectId = 8, AnimationName = "Spawn" });
                Assert.True(world.Pump(() => piecesAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("gatherIntoGolem")));
                anims.AnimComplete();
                Assert.True(living.activeSelf && !pieces.activeSelf);
            }
        }
    }
}
