// The client's shared message library: object updates, their component entities and shared properties.
using CoreUtil.ShardEngineMath;
using CoreUtil.ShardShared;

namespace ShardsMessages.RegionToClient
{
    public class ObjectUpdateData
    {
        /// <summary>
        /// The members take the implicit values 0, 1 and 2 in this order, so reordering them
        /// changes their numbers.
        /// </summary>
        public enum UpdateType
        {
            CREATE,
            DESTROY,
            UPDATE,
        }

        public ulong ObjectId;
        public UpdateType ObjectUpdateType;
        public GameUser AttachedUser;
        /// <summary>
        /// Each element is a ComponentEntity subclass. The runtime type, not a tag field, says
        /// which part of the object the element describes.
        /// </summary>
        public ComponentEntity[] ComponentEntities;
    }

    public class GameUser
    {
        public bool IsLocal;
    }

    /// <summary>
    /// Empty base for the component kinds below. An update lists only the components it carries.
    /// </summary>
    public class ComponentEntity
    {
    }

    public class BaseEntity : ComponentEntity
    {
        public string Name;
        public uint ClientId;
        public uint Hue;
        public uint Color;
        public Vec3 Scale;
        public bool IsCloaked;
        public string CustomAssetBundle;
    }

    public class WorldPositionEntity : ComponentEntity
    {
        public Vec3 WorldPos;
        public Vec3 Rotation;
        public ulong ContainerId;
        public bool IsEquipped;
    }

    public class MobilePositionEntity : ComponentEntity
    {
        public Vec3 StartPos;
        /// <summary>
        /// Here the rotation is a single angle, unlike the full Vec3 Rotation of
        /// WorldPositionEntity.
        /// </summary>
        public float Rotation;
        public ulong WorldContainerId;
        public Vec3[] Path;
        public float MoveSpeedModifier;
        public bool ForcePlayer;
        public bool WasBlocked;
        public MobileMovementType MovementType;
        public MobileFrozenState FrozenState;
    }

    public class MobileEntity : ComponentEntity
    {
        public string MobileType;
        public float MoveSpeedFeetPerSecond;
    }

    public class CollisionEntity : ComponentEntity
    {
        public Rect3[] CollisionBounds;
    }

    public class SharedPropertyEntity : ComponentEntity
    {
        public SharedObjectProperty[] ObjectProperties;
    }

    /// <summary>
    /// Only the Name is shared. The value and its type come from the subclass, so a reader has to
    /// switch on the runtime type to get the value.
    /// </summary>
    public class SharedObjectProperty
    {
        public string Name;
    }

    public class SharedObjectPropertyString : SharedObjectProperty
    {
        public string Value;
    }

    public class SharedObjectPropertyBool : SharedObjectProperty
    {
        public bool Value;
    }

    public class SharedObjectPropertyInt : SharedObjectProperty
    {
        public int Value;
    }

    public class SharedObjectPropertyDouble : SharedObjectProperty
    {
        public double Value;
    }

    public class ObjectStatsEntity : ComponentEntity
    {
        public StatEntry[] StatEntries;
    }

    public class StatEntry
    {
        public string Name;
        public double CurValue;
    }

    public class RegeneratingStatEntry : StatEntry
    {
        public double MaxValue;
        public double RegenRate;
    }
}
