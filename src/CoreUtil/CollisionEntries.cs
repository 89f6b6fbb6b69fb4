// The collision and path map's entries and nodes (see CollisionPathMap).
using AARect2 = CoreUtil.ShardEngineMath.AARect2;
using Rect2 = CoreUtil.ShardEngineMath.Rect2;
using Vec2 = CoreUtil.ShardEngineMath.Vec2;

namespace CoreUtil
{
    // A footprint on the ground plane that blocks movement, up to Height.
    public class CollisionEntry
    {
        public Rect2 CollisionBounds;
        public float Height;
    }

    // A mobile standing in the way of a path: blocks the nodes its circle touches.
    public class MobileCollisionEntry
    {
        public Vec2 Location;
        public float Radius;
    }

    // One cell of the collision grid as it is now.
    public class CollisionNode
    {
        public AARect2 WorldBounds;
        public bool Blocked;
        public float Height;
    }

    // A walkable cell of the path grid; equal when it is the same cell.
    public class AStarNode
    {
        public readonly int CellX;
        public readonly int CellY;
        public AARect2 WorldBounds;

        public AStarNode(int _cellX, int _cellY, AARect2 _worldBounds)
        {
            CellX = _cellX;
            CellY = _cellY;
            WorldBounds = _worldBounds;
        }

        public Vec2 Center
        {
            get { return new Vec2(WorldBounds.X + WorldBounds.Width / 2, WorldBounds.Y + WorldBounds.Height / 2); }
        }

        public override bool Equals(object _obj)
        {
            AStarNode other = _obj as AStarNode;
            return other != null && other.CellX == CellX && other.CellY == CellY;
        }

        public override int GetHashCode()
        {
            return CellX * 73856093 ^ CellY * 19349663;
        }
    }
}
