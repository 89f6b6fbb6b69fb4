// Stand-in for the game server's world: a few objects with positions, containers and properties, as object updates.
using System.Collections.Generic;
using System.Linq;
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;

namespace GameServer
{
    internal enum Kind
    {
        Mobile,
        Item,
        Container,
        Door,
    }

    internal class WorldObject
    {
        public ulong Id;
        public string Name;
        public uint ClientId;
        public Kind Kind;
        public Vec3 Pos;
        public Vec3 Rot;
        public Vec3 Scale = new Vec3(1, 1, 1);
        public ulong ContainerId;
        public bool Equipped;
        public string MobileType;
        public Character Owner;
        public bool Offline;
        public Dictionary<string, object> Props = new Dictionary<string, object>();

        public double Weight
        {
            get { return Props.TryGetValue("Weight", out object w) ? (double)w : -1; }
        }

        public bool IsContainer
        {
            get { return Props.ContainsKey("Capacity"); }
        }
    }

    internal class SmallWorld
    {
        // Indexes into the client's object table (ClientObjectManager.ClientObjectLibrary).
        public const uint PlayerClientId = 1;
        public const uint NpcClientId = 2;
        public const uint ChestClientId = 3;
        public const uint ItemClientId = 4;
        public const uint WeaponClientId = 5;
        public const uint DoorClientId = 6;
        public const uint BackpackClientId = 7;
        public const uint ThrownItemClientId = 28;

        public static readonly Vec3 Spawn = new Vec3(10, 0, 10);

        public readonly Dictionary<ulong, WorldObject> Objects = new Dictionary<ulong, WorldObject>();
        public readonly Dictionary<uint, byte> PermanentStates = new Dictionary<uint, byte> { { 1, 0 } };
        private ulong nextId = 1000;

        public SmallWorld()
        {
            Add("Guard", NpcClientId, Kind.Mobile, new Vec3(14, 0, 10), 0).MobileType = "Friendly";
            WorldObject chest = Add("Chest", ChestClientId, Kind.Container, new Vec3(10, 0, 14), 0, ("Capacity", 10.0), ("Weight", -1.0));
            Add("Gold Coins", ItemClientId, Kind.Item, new Vec3(0.2, 0, 0.2), chest.Id, ("Weight", 1.0));
            Add("Short Sword", WeaponClientId, Kind.Item, new Vec3(0.5, 0, 0.3), chest.Id, ("Weight", 3.0), ("EquipSlot", "RightHand"));
            Add("Door", DoorClientId, Kind.Door, new Vec3(6, 0, 10), 0, ("IsOpen", false), ("IsLocked", false), ("Weight", -1.0));
        }

        public WorldObject Add(string _name, uint _clientId, Kind _kind, Vec3 _pos, ulong _containerId, params (string, object)[] _props)
        {
            var obj = new WorldObject { Id = nextId++, Name = _name, ClientId = _clientId, Kind = _kind, Pos = _pos, ContainerId = _containerId };
            foreach (var (name, value) in _props)
            {
                obj.Props[name] = value;
            }
            Objects[obj.Id] = obj;
            return obj;
        }

        // A character's mobile is made on its first entry, with an equipped backpack holding a potion.
        public WorldObject PlayerFor(Character _character)
        {
            if (_character.Mobile == null)
            {
                WorldObject mobile = Add(_character.Name, PlayerClientId, Kind.Mobile, Spawn, 0,
                    ("CombatMode", false), ("IsDead", false), ("IsSneaking", false), ("CombatStance", "Passive"), ("Title", _character.Template ?? ""));
                mobile.MobileType = "Player";
                mobile.Owner = _character;
                WorldObject backpack = Add("Backpack", BackpackClientId, Kind.Container, Vec3.Zero, mobile.Id, ("Capacity", 20.0), ("Weight", 1.0), ("EquipSlot", "Backpack"));
                backpack.Equipped = true;
                Add("Healing Potion", ItemClientId, Kind.Item, new Vec3(0.1, 0, 0.1), backpack.Id, ("Weight", 0.5));
                _character.Mobile = mobile;
            }
            return _character.Mobile;
        }

        public WorldObject Get(ulong _id)
        {
            WorldObject obj;
            return Objects.TryGetValue(_id, out obj) ? obj : null;
        }

        public WorldObject TopLevel(WorldObject _obj)
        {
            while (_obj.ContainerId != 0 && Objects.ContainsKey(_obj.ContainerId))
            {
                _obj = Objects[_obj.ContainerId];
            }
            return _obj;
        }

        public bool IsInside(WorldObject _obj, WorldObject _container)
        {
            for (WorldObject o = _obj; o != null; o = o.ContainerId != 0 ? Get(o.ContainerId) : null)
            {
                if (o == _container)
                {
                    return true;
                }
            }
            return false;
        }

        public WorldObject Equipped(WorldObject _mobile, string _slot)
        {
            return Objects.Values.FirstOrDefault(o => o.ContainerId == _mobile.Id && o.Equipped && Equals(o.Props.GetValueOrDefault("EquipSlot"), _slot));
        }

        // Keeps a container's NumItems property (shown in its tooltip) up to date.
        public int CountItems(WorldObject _container)
        {
            int count = Objects.Values.Count(o => o.ContainerId == _container.Id && !o.Equipped);
            if (_container.IsContainer)
            {
                _container.Props["NumItems"] = (double)count;
            }
            return count;
        }

        // The object and everything inside it, each container before its contents.
        public List<WorldObject> Tree(WorldObject _root)
        {
            var list = new List<WorldObject> { _root };
            for (int i = 0; i < list.Count; ++i)
            {
                list.AddRange(Objects.Values.Where(o => o.ContainerId == list[i].Id));
            }
            return list;
        }

        public List<WorldObject> Visible()
        {
            return Objects.Values.Where(o => o.ContainerId == 0 && !o.Offline).SelectMany(Tree).ToList();
        }

        public ObjectUpdateData Create(WorldObject _obj, Character _viewer)
        {
            CountItems(_obj);
            var entities = new List<ComponentEntity>
            {
                Base(_obj),
                PropsEntity(_obj, _obj.Props.Keys.ToArray()),
            };
            if (_obj.Kind == Kind.Mobile)
            {
                entities.Add(new MobileEntity { MobileType = _obj.MobileType, MoveSpeedFeetPerSecond = 12 });
                entities.Add(new MobilePositionEntity { StartPos = _obj.Pos, Rotation = _obj.Rot.Y, MoveSpeedModifier = 1 });
                entities.Add(new ObjectStatsEntity
                {
                    StatEntries = new StatEntry[]
                    {
                        new RegeneratingStatEntry { Name = "Health", CurValue = 100, MaxValue = 100 },
                        new RegeneratingStatEntry { Name = "Mana", CurValue = 100, MaxValue = 100 },
                        new RegeneratingStatEntry { Name = "Stamina", CurValue = 100, MaxValue = 100 },
                    }
                });
            }
            else
            {
                entities.Add(PositionEntity(_obj));
            }
            return new ObjectUpdateData
            {
                ObjectId = _obj.Id,
                ObjectUpdateType = ObjectUpdateData.UpdateType.CREATE,
                AttachedUser = _obj.Owner != null ? new GameUser { IsLocal = _obj.Owner == _viewer } : null,
                ComponentEntities = entities.ToArray(),
            };
        }

        public static ObjectUpdateData Update(WorldObject _obj, params ComponentEntity[] _entities)
        {
            return new ObjectUpdateData { ObjectId = _obj.Id, ObjectUpdateType = ObjectUpdateData.UpdateType.UPDATE, ComponentEntities = _entities };
        }

        public static ObjectUpdateData Destroy(WorldObject _obj)
        {
            return new ObjectUpdateData { ObjectId = _obj.Id, ObjectUpdateType = ObjectUpdateData.UpdateType.DESTROY };
        }

        public static BaseEntity Base(WorldObject _obj)
        {
            return new BaseEntity { Name = _obj.Name, ClientId = _obj.ClientId, Color = 0xFFFFFFFF, Scale = _obj.Scale };
        }

        public static WorldPositionEntity PositionEntity(WorldObject _obj)
        {
            return new WorldPositionEntity { WorldPos = _obj.Pos, Rotation = _obj.Rot, ContainerId = _obj.ContainerId, IsEquipped = _obj.Equipped };
        }

        public static SharedPropertyEntity PropsEntity(WorldObject _obj, params string[] _names)
        {
            return new SharedPropertyEntity { ObjectProperties = _names.Select(n => Property(n, _obj.Props[n])).ToArray() };
        }

        private static SharedObjectProperty Property(string _name, object _value)
        {
            switch (_value)
            {
                case bool b:
                    return new SharedObjectPropertyBool { Name = _name, Value = b };
                case int i:
                    return new SharedObjectPropertyInt { Name = _name, Value = i };
                case double d:
                    return new SharedObjectPropertyDouble { Name = _name, Value = d };
                default:
                    return new SharedObjectPropertyString { Name = _name, Value = (string)_value };
            }
        }
    }
}
