using System.Linq;
using System.Reflection;
using CoreUtil.ShardEngineMath;
using FMODUnity;
using ShardsMessages.RegionToClient;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    // Job 29: state handlers and object property scripts react to their object's changes.
    public class ObjectScriptTests : EngineTest
    {
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        private static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            go.SetActive(active);
            return go;
        }

        private static ClientObjectManager Manager()
        {
            new GameObject("MapData").AddComponent<MapData>().MapExtents = new Vector2(512f, 512f);
            ClientObjectManager manager = new GameObject("ClientObjectManager").AddComponent<ClientObjectManager>();
            StandInHost.RunFrame();
            return manager;
        }

        // A server object as the object manager makes it: the component, then Initialize with its entities.
        private static T Spawn<T>(GameObject go, params SharedObjectProperty[] props) where T : DynamicObject
        {
            T obj = go.AddComponent<T>();
            obj.ObjectId = 1;
            obj.Initialize(1, new ComponentEntity[]
            {
                new BaseEntity { Name = go.name, Scale = new Vec3(1, 1, 1) },
                new SharedPropertyEntity { ObjectProperties = props },
                new WorldPositionEntity { WorldPos = new Vec3(0, 0, 0), Rotation = new Vec3(0, 0, 0) }
            });
            return obj;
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

            Assert.True(StandInHost.RunUntil(() => manager.PermanentObjectLookup.ContainsKey(5), 120));
            manager.SetPermanentObjectState(5, 2);

            Assert.Equal(new[] { false, false, true }, meshes.Select(m => m.activeSelf));
            Assert.Equal(new[] { true, true }, bars.Select(m => m.activeSelf));
            Assert.Equal(Animator.StringToHash("Activate"), grooveAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.Equal(50, fillAnimator.GetInteger("FillPercent"));

            manager.SetPermanentObjectState(5, 1);
            Assert.Equal(new[] { false, true, false }, meshes.Select(m => m.activeSelf));
            Assert.Equal(new[] { true, false }, bars.Select(m => m.activeSelf));
            Assert.Equal(Animator.StringToHash("Deactivate"), grooveAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.Equal(0, fillAnimator.GetInteger("FillPercent"));
        }

        [Fact]
        public void DoorOpensClosesAndLocksWithItsProperties()
        {
            Manager();
            GameObject go = new GameObject("Object3-Door");
            DoorObject door = go.AddComponent<DoorObject>();
            door.FMODAudioPath = "event:/doors/wood";
            GameObject closed = Child(go, "door_closed");
            GameObject open = Child(go, "door_open", false);
            door.LockMesh = Child(go, "Lock", false);
            DoorInstance instance = Spawn<DoorInstance>(go, new SharedObjectPropertyBool { Name = "IsLocked", Value = true });
            StandInHost.RunFrame();
            Assert.True(door.LockMesh.activeSelf);

            instance.OnObjectPropertyChanged("IsOpen", true);
            Assert.True(open.activeSelf && !closed.activeSelf);
            Assert.Equal(1, FMODHost.Instances.Single(i => i.Path == "event:/doors/wood_open").StartCount);

            instance.OnObjectPropertyChanged("IsLocked", false);
            instance.OnObjectPropertyChanged("IsOpen", false);
            Assert.True(closed.activeSelf && !open.activeSelf && !door.LockMesh.activeSelf);
            Assert.Equal(1, FMODHost.Instances.Single(i => i.Path == "event:/doors/wood_close").StartCount);
        }

        [Fact]
        public void PropertyScriptsShowTheirPropertyAtStartAndOnChange()
        {
            Manager();
            GameObject sign = new GameObject("Object4-Sign");
            sign.AddComponent<ClientObject>();
            TextMesh label = Child(sign, "Label").AddComponent<TextMesh>();
            SetField(sign.AddComponent<TextMeshObjectProperty>(), "textMeshes", new[] { label });
            GameObject sapling = Child(sign, "Sapling", false);
            GameObject tree = Child(sign, "Tree", false);
            AlternateMeshObjectProperty stage = sign.AddComponent<AlternateMeshObjectProperty>();
            stage.propertyName = "Stage";
            stage.meshStates = new[]
            {
                new AlternateMeshObjectProperty.MeshState { Name = "Sapling", Meshes = new[] { sapling } },
                new AlternateMeshObjectProperty.MeshState { Name = "Tree", Meshes = new[] { tree } }
            };
            DynamicObject obj = Spawn<DynamicObject>(sign,
                new SharedObjectPropertyString { Name = "Text", Value = "Inn" },
                new SharedObjectPropertyString { Name = "Stage", Value = "Sapling" });
            StandInHost.RunFrame();
            Assert.Equal("Inn", label.text);
            Assert.True(sapling.activeSelf && !tree.activeSelf);

            obj.OnObjectPropertyChanged("Stage", "Tree");
            obj.OnObjectPropertyChanged("Text", "Closed");
            Assert.True(tree.activeSelf && !sapling.activeSelf);
            Assert.Equal("Closed", label.text);

            GameObject lamp = new GameObject("Object5-Lamp");
            lamp.AddComponent<ClientObject>();
            GameObject flame = Child(lamp, "Flame");
            ToggleMeshObjectProperty toggle = lamp.AddComponent<ToggleMeshObjectProperty>();
            toggle.propertyName = "IsLit";
            toggle.Meshes = new[] { flame };
            DynamicObject lampObj = Spawn<DynamicObject>(lamp, new SharedObjectPropertyBool { Name = "IsLit", Value = false });
            StandInHost.RunFrame();
            Assert.False(flame.activeSelf);
            lampObj.OnObjectPropertyChanged("IsLit", true);
            Assert.True(flame.activeSelf);
        }

        [Fact]
        public void VisualStateHandlerShowsTheNamedStateOrTheDefault()
        {
            Manager();
            GameObject pile = new GameObject("Object6-Pile");
            pile.AddComponent<ClientObject>();
            GameObject empty = Child(pile, "Empty"), half = Child(pile, "Half"), full = Child(pile, "Full");
            pile.AddComponent<DynamicObjectVisualStateHandler>().VisualStates = new[]
            {
                new DynamicObjectVisualStateHandler.VisualState { Key = "Empty", GameObject = empty },
                new DynamicObjectVisualStateHandler.VisualState { Key = "Half", GameObject = half },
                new DynamicObjectVisualStateHandler.VisualState { Key = "Full", GameObject = full }
            };
            DynamicObject obj = Spawn<DynamicObject>(pile, new SharedObjectPropertyString { Name = "VisualState", Value = "Half" });
            StandInHost.RunFrame();
            Assert.Equal(new[] { false, true, false }, new[] { empty, half, full }.Select(g => g.activeSelf));

            obj.OnObjectPropertyChanged("VisualState", "Rotten");
            Assert.Equal(new[] { true, false, false }, new[] { empty, half, full }.Select(g => g.activeSelf));
        }

        [Fact]
        public void GolemSwapsToItsPiecesToDieAndBackAfterSpawning()
        {
            GameObject golem = new GameObject("Object8-Golem");
            GameObject living = Child(golem, "Living");
            GameObject pieces = Child(golem, "Pieces", false);
            Animator piecesAnimator = pieces.AddComponent<Animator>();
            GolemCustomAnimations anims = golem.AddComponent<GolemCustomAnimations>();
            anims.LivingTrans = living.transform;
            anims.DeadTrans = pieces.transform;

            golem.SendMessage("PlayCustomAnimation", "die");
            Assert.True(pieces.activeSelf && !living.activeSelf);
            Assert.Equal(Animator.StringToHash("fallIntoPieces"), piecesAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            anims.AnimComplete();
            Assert.True(pieces.activeSelf);

            golem.SendMessage("PlayCustomAnimation", "Spawn");
            Assert.Equal(Animator.StringToHash("gatherIntoGolem"), piecesAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash);
            anims.AnimComplete();
            Assert.True(living.activeSelf && !pieces.activeSelf);
        }
    }
}
