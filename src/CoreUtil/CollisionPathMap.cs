// The client's collision and path map: a grid of 1-unit cells over the map's ground plane (server X/Z),
// blocked by static, permanent and dynamic collision entries, with A* path finding over the free cells.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AARect2 = CoreUtil.ShardEngineMath.AARect2;
using Rect2 = CoreUtil.ShardEngineMath.Rect2;
using Rect3 = CoreUtil.ShardEngineMath.Rect3;
using Vec2 = CoreUtil.ShardEngineMath.Vec2;
using Vec3 = CoreUtil.ShardEngineMath.Vec3;

namespace CoreUtil
{
    public class CollisionPathMap
    {
        private const float NodeSize = 1f;
        // Cells are tested slightly inset, so a footprint that only touches a cell's edge leaves it free.
        private const float CellInset = 0.01f;
        /// <summary>
        /// The search gives up, returning null, after closing this many nodes.
        /// </summary>
        private const int MaxSearchNodes = 100000;
        /// <summary>
        /// Sample spacing along sight lines, a quarter cell.
        /// </summary>
        private const float SightStep = 0.25f;

        private readonly int cellsX;
        private readonly int cellsY;

        private readonly List<CollisionEntry> staticEntries = new List<CollisionEntry>();
        private readonly Dictionary<uint, List<CollisionEntry>> permanentEntries = new Dictionary<uint, List<CollisionEntry>>();
        private readonly Dictionary<ulong, List<CollisionEntry>> dynamicEntries = new Dictionary<ulong, List<CollisionEntry>>();
        /// <summary>
        /// For each occupied cell key, the entries covering it. A cell with no key is free.
        /// </summary>
        private readonly Dictionary<long, List<CollisionEntry>> cellEntries = new Dictionary<long, List<CollisionEntry>>();

        public CollisionPathMap(Vec2 _mapExtents)
        {
            // Extents are rounded up: 10.5 wide gives 11 cells.
            cellsX = (int)Math.Ceiling(_mapExtents.X / NodeSize);
            cellsY = (int)Math.Ceiling(_mapExtents.Y / NodeSize);
        }

        #region Entries

        // Static data: little-endian Int32 count, then per entry four Single (x, z) corner pairs in
        // clockwise order followed by a Single height. Replaces any static entries loaded before.
        public void LoadStaticCollisionData(Stream _stream)
        {
            // Old static entries must leave the cell index first, or their cells would stay
            // blocked.
            foreach (CollisionEntry entry in staticEntries)
            {
                RemoveFromCells(entry);
            }
            staticEntries.Clear();

            // Disposing the reader also closes the stream.
            using (BinaryReader reader = new BinaryReader(_stream))
            {
                // A count of zero or less loads nothing. A truncated stream throws, leaving the
                // entries read so far in place.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    Vec2[] corners = new Vec2[4];
                    for (int c = 0; c < 4; ++c)
                    {
                        corners[c] = new Vec2(reader.ReadSingle(), reader.ReadSingle());
                    }
                    // Height is read after the four corners. The field order matters here.
                    CollisionEntry entry = new CollisionEntry()
                    {
                        CollisionBounds = new Rect2(corners[0], corners[1], corners[2], corners[3]),
                        Height = reader.ReadSingle()
                    };
                    staticEntries.Add(entry);
                    AddToCells(entry);
                }
            }
        }

        public void AddPermanentCollisionEntry(uint _permanentId, CollisionEntry _entry)
        {
            AddOwnedEntry(permanentEntries, _permanentId, _entry);
        }

        public void AddDynamicCollisionEntry(ulong _objectId, CollisionEntry _entry)
        {
            AddOwnedEntry(dynamicEntries, _objectId, _entry);
        }

        // The location is where the object stands; entries are kept per object, so it is not needed.
        public void RemoveCollisionEntriesForObject(ulong _objectId, Vec2 _location)
        {
            RemoveOwnedEntries(dynamicEntries, _objectId);
        }

        public void RemoveCollisionEntriesForPermanentObject(uint _permanentId, Vec2 _location)
        {
            RemoveOwnedEntries(permanentEntries, _permanentId);
        }

        // Drops the permanent entries whose footprint centre lies in the area (a streamed map chunk
        // being unloaded); the area's left and bottom edges belong to it, the others to its neighbours.
        public void RemoveAllPermanentEntries(AARect2 _area)
        {
            // Keys are copied because owners are removed inside the loop.
            foreach (uint permanentId in permanentEntries.Keys.ToList())
            {
                List<CollisionEntry> entries = permanentEntries[permanentId];
                // Copied because entries are removed from this list inside the loop.
                foreach (CollisionEntry entry in entries.Where(e => InHalfOpenArea(_area, CentreOf(e.CollisionBounds))).ToList())
                {
                    entries.Remove(entry);
                    RemoveFromCells(entry);
                }
                // Owners with no entries left are dropped so empty keys do not pile up.
                if (entries.Count == 0)
                {
                    permanentEntries.Remove(permanentId);
                }
            }
        }

        // Places local bounds in the world: scale, then rotate by Euler angles in degrees (Z, then X,
        // then Y, as Unity does), then move to the position.
        public static Rect3 GetWorldCollisionBounds(Vec3 _position, Vec3 _rotation, Vec3 _scale, Rect3 _localBounds)
        {
            // The Rect3 constructor re-sorts the corners, so the faces are chosen by world height
            // after rotation.
            return new Rect3(_localBounds.Points.Select(p =>
                Rotate(new Vec3(p.X * _scale.X, p.Y * _scale.Y, p.Z * _scale.Z), _rotation) + _position));
        }

        #endregion

        #region Nodes

        public CollisionNode GetNodeAt(Vec2 _location)
        {
            int cellX, cellY;
            if (!TryGetCell(_location, out cellX, out cellY))
            {
                return null;
            }
            // A cell is blocked if any entry covers it. Its height is the tallest entry's, or 0
            // when free.
            List<CollisionEntry> entries = GetCellEntries(cellX, cellY);
            return new CollisionNode()
            {
                WorldBounds = CellBounds(cellX, cellY),
                Blocked = entries.Count > 0,
                Height = entries.Count > 0 ? entries.Max(e => e.Height) : 0
            };
        }

        // The walkable path node holding the location, or null when it is off the map, blocked, or
        // taken by one of the mobiles.
        public AStarNode GetPathNodeAtLoc(Vec2 _location, MobileCollisionEntry[] _mobiles)
        {
            int cellX, cellY;
            if (!TryGetCell(_location, out cellX, out cellY))
            {
                return null;
            }
            return GetPathNode(cellX, cellY, _mobiles);
        }

        public bool IsPassable(Vec3 _location)
        {
            return GetPathNodeAtLoc(new Vec2(_location.X, _location.Z), null) != null;
        }

        #endregion

        #region Path finding

        // Waypoints from the start to the end (the start itself left out, the end exact), or null when
        // the end cannot be reached. The start cell counts as free even when it is blocked.
        public Vec2[] FindPath(Vec2 _start, Vec2 _end, MobileCollisionEntry[] _mobiles)
        {
            int startX, startY;
            // The end cell must be on the map, free and not taken by a mobile.
            AStarNode goal = GetPathNodeAtLoc(_end, _mobiles);
            if (!TryGetCell(_start, out startX, out startY) || goal == null)
            {
                return null;
            }
            // The start node is built directly rather than through GetPathNode. This lets a
            // blocked or occupied start cell still be left.
            AStarNode start = new AStarNode(startX, startY, CellBounds(startX, startY));

            Dictionary<AStarNode, AStarNode> cameFrom = new Dictionary<AStarNode, AStarNode>();
            Dictionary<AStarNode, float> costSoFar = new Dictionary<AStarNode, float>();
            HashSet<AStarNode> closed = new HashSet<AStarNode>();
            PriorityQueue<AStarNode, float> open = new PriorityQueue<AStarNode, float>();
            costSoFar[start] = 0;
            open.Enqueue(start, Heuristic(start, goal));

            while (open.Count > 0 && closed.Count < MaxSearchNodes)
            {
                AStarNode current = open.Dequeue();
                // The goal is tested when dequeued, not when queued. With this heuristic the first
                // path found is then the cheapest.
                if (current.Equals(goal))
                {
                    return BuildPath(cameFrom, current, _start, _end, _mobiles);
                }
                // The queue cannot lower a priority, so a node may be queued several times. Only
                // its first dequeue expands it.
                if (!closed.Add(current))
                {
                    continue;
                }
                foreach (AStarNode next in GetNeighbours(current, _mobiles))
                {
                    // A diagonal step costs the square root of 2, a straight one 1.
                    float cost = costSoFar[current] + ((next.CellX != current.CellX && next.CellY != current.CellY) ? 1.41421356f : 1f);
                    float known;
                    if (!closed.Contains(next) && (!costSoFar.TryGetValue(next, out known) || cost < known))
                    {
                        costSoFar[next] = cost;
                        cameFrom[next] = current;
                        open.Enqueue(next, cost + Heuristic(next, goal));
                    }
                }
            }
            return null;
        }

        private IEnumerable<AStarNode> GetNeighbours(AStarNode _node, MobileCollisionEntry[] _mobiles)
        {
            for (int dx = -1; dx <= 1; ++dx)
            {
                for (int dy = -1; dy <= 1; ++dy)
                {
                    if (dx == 0 && dy == 0)
                    {
                        continue;
                    }
                    AStarNode next = GetPathNode(_node.CellX + dx, _node.CellY + dy, _mobiles);
                    // A diagonal step may not cut the corner of a blocked cell.
                    if (next != null && (dx == 0 || dy == 0 ||
                        (GetPathNode(_node.CellX + dx, _node.CellY, _mobiles) != null && GetPathNode(_node.CellX, _node.CellY + dy, _mobiles) != null)))
                    {
                        yield return next;
                    }
                }
            }
        }

        private static float Heuristic(AStarNode _a, AStarNode _b)
        {
            int dx = Math.Abs(_a.CellX - _b.CellX);
            int dy = Math.Abs(_a.CellY - _b.CellY);
            // Octile distance, never more than the true step cost. Example: dx 3, dy 1 gives 3 +
            // 0.414 = 3.414, which is one diagonal plus two straight steps.
            return Math.Max(dx, dy) + 0.41421356f * Math.Min(dx, dy);
        }

        private Vec2[] BuildPath(Dictionary<AStarNode, AStarNode> _cameFrom, AStarNode _last, Vec2 _start, Vec2 _end, MobileCollisionEntry[] _mobiles)
        {
            List<Vec2> cells = new List<Vec2>();
            AStarNode node = _last;
            // The start has no cameFrom entry, so the walk stops before it and the start is left
            // out.
            while (_cameFrom.ContainsKey(node))
            {
                cells.Add(node.Center);
                node = _cameFrom[node];
            }
            cells.Reverse();
            if (cells.Count > 0)
            {
                // The last cell centre is swapped for the exact end. When start and end share a
                // cell, the path is the end alone.
                cells[cells.Count - 1] = _end;
            }
            else
            {
                cells.Add(_end);
            }

            // Straighten: from each waypoint go to the farthest later one in plain sight.
            List<Vec2> path = new List<Vec2>();
            Vec2 from = _start;
            int index = 0;
            while (index < cells.Count)
            {
                int farthest = index;
                // Scans back from the far end, and the first clear line wins. If none is clear,
                // the next waypoint is taken, so the loop always advances.
                for (int i = cells.Count - 1; i > index; --i)
                {
                    if (IsClearLine(from, cells[i], _mobiles))
                    {
                        farthest = i;
                        break;
                    }
                }
                path.Add(cells[farthest]);
                from = cells[farthest];
                index = farthest + 1;
            }
            return path.ToArray();
        }

        private bool IsClearLine(Vec2 _from, Vec2 _to, MobileCollisionEntry[] _mobiles)
        {
            Vec2 delta = _to - _from;
            // At least one sample. Example: a length of 1.1 gives ceil(4.4) = 5 samples. The start
            // point itself is not sampled.
            int steps = Math.Max(1, (int)Math.Ceiling(delta.Length / SightStep));
            for (int i = 1; i <= steps; ++i)
            {
                if (GetPathNodeAtLoc(_from + delta * ((float)i / steps), _mobiles) == null)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Cells

        private AStarNode GetPathNode(int _cellX, int _cellY, MobileCollisionEntry[] _mobiles)
        {
            // Off-map or covered cells never become nodes.
            if (_cellX < 0 || _cellY < 0 || _cellX >= cellsX || _cellY >= cellsY || GetCellEntries(_cellX, _cellY).Count > 0)
            {
                return null;
            }
            AARect2 bounds = CellBounds(_cellX, _cellY);
            // A null array or null mobile blocks nothing.
            if (_mobiles != null && _mobiles.Any(m => m != null && CircleTouches(bounds, m.Location, m.Radius)))
            {
                return null;
            }
            return new AStarNode(_cellX, _cellY, bounds);
        }

        private bool TryGetCell(Vec2 _location, out int _cellX, out int _cellY)
        {
            // Floor, not truncation, so -0.5 maps to cell -1 and fails rather than landing in cell
            // 0.
            _cellX = (int)Math.Floor(_location.X / NodeSize);
            _cellY = (int)Math.Floor(_location.Y / NodeSize);
            return _cellX >= 0 && _cellY >= 0 && _cellX < cellsX && _cellY < cellsY;
        }

        private static AARect2 CellBounds(int _cellX, int _cellY)
        {
            return new AARect2(_cellX * NodeSize, _cellY * NodeSize, NodeSize, NodeSize);
        }

        private static long CellKey(int _cellX, int _cellY)
        {
            // The Y is cast to uint so a negative value cannot sign-extend over the X half of the
            // key.
            return ((long)_cellX << 32) | (uint)_cellY;
        }

        private List<CollisionEntry> GetCellEntries(int _cellX, int _cellY)
        {
            List<CollisionEntry> entries;
            // A missing cell yields a fresh empty list, and anything added to it is not stored.
            return cellEntries.TryGetValue(CellKey(_cellX, _cellY), out entries) ? entries : new List<CollisionEntry>();
        }

        // Calls _action for every cell of the map the entry's footprint overlaps.
        private void ForEachCoveredCell(CollisionEntry _entry, Action<long> _action)
        {
            if (_entry == null || _entry.CollisionBounds == null)
            {
                return;
            }
            AARect2 bounds = _entry.CollisionBounds.GetBounds();
            // Clamped to the map, so parts of a footprint off the map mark no cells.
            int minX = Math.Max(0, (int)Math.Floor(bounds.X / NodeSize));
            int minY = Math.Max(0, (int)Math.Floor(bounds.Y / NodeSize));
            // Floor of the max edge: a footprint ending exactly at 3.0 reaches into cell 3's
            // range. The inset test then leaves that cell free.
            int maxX = Math.Min(cellsX - 1, (int)Math.Floor(bounds.MaxX / NodeSize));
            int maxY = Math.Min(cellsY - 1, (int)Math.Floor(bounds.MaxY / NodeSize));
            for (int x = minX; x <= maxX; ++x)
            {
                for (int y = minY; y <= maxY; ++y)
                {
                    AARect2 cell = new AARect2(x * NodeSize + CellInset, y * NodeSize + CellInset, NodeSize - 2 * CellInset, NodeSize - 2 * CellInset);
                    if (_entry.CollisionBounds.Intersects(cell))
                    {
                        _action(CellKey(x, y));
                    }
                }
            }
        }

        private void AddToCells(CollisionEntry _entry)
        {
            ForEachCoveredCell(_entry, key =>
            {
                List<CollisionEntry> entries;
                if (!cellEntries.TryGetValue(key, out entries))
                {
                    entries = new List<CollisionEntry>();
                    cellEntries[key] = entries;
                }
                entries.Add(_entry);
            });
        }

        private void RemoveFromCells(CollisionEntry _entry)
        {
            ForEachCoveredCell(_entry, key =>
            {
                List<CollisionEntry> entries;
                // Removes one occurrence. A cell's key goes once its list is empty, so a missing
                // key means a free cell.
                if (cellEntries.TryGetValue(key, out entries) && entries.Remove(_entry) && entries.Count == 0)
                {
                    cellEntries.Remove(key);
                }
            });
        }

        private void AddOwnedEntry<T>(Dictionary<T, List<CollisionEntry>> _owners, T _ownerId, CollisionEntry _entry)
        {
            List<CollisionEntry> entries;
            if (!_owners.TryGetValue(_ownerId, out entries))
            {
                entries = new List<CollisionEntry>();
                _owners[_ownerId] = entries;
            }
            // Adding the same entry twice lists it twice in the cells. Removal by owner removes
            // each copy.
            entries.Add(_entry);
            AddToCells(_entry);
        }

        private void RemoveOwnedEntries<T>(Dictionary<T, List<CollisionEntry>> _owners, T _ownerId)
        {
            List<CollisionEntry> entries;
            if (_owners.TryGetValue(_ownerId, out entries))
            {
                foreach (CollisionEntry entry in entries)
                {
                    RemoveFromCells(entry);
                }
                _owners.Remove(_ownerId);
            }
        }

        #endregion

        #region Geometry

        private static Vec3 Rotate(Vec3 _v, Vec3 _eulerDegrees)
        {
            double rx = _eulerDegrees.X * Math.PI / 180.0;
            double ry = _eulerDegrees.Y * Math.PI / 180.0;
            double rz = _eulerDegrees.Z * Math.PI / 180.0;

            // Rotation about Z first, then X, then Y.
            double x = _v.X * Math.Cos(rz) - _v.Y * Math.Sin(rz);
            double y = _v.X * Math.Sin(rz) + _v.Y * Math.Cos(rz);
            double z = _v.Z;

            double y2 = y * Math.Cos(rx) - z * Math.Sin(rx);
            double z2 = y * Math.Sin(rx) + z * Math.Cos(rx);

            double x3 = x * Math.Cos(ry) + z2 * Math.Sin(ry);
            double z3 = -x * Math.Sin(ry) + z2 * Math.Cos(ry);
            return new Vec3(x3, y2, z3);
        }

        private static Vec2 CentreOf(Rect2 _rect)
        {
            Vec2[] points = _rect.Points;
            return new Vec2(points.Average(p => p.X), points.Average(p => p.Y));
        }

        private static bool InHalfOpenArea(AARect2 _area, Vec2 _point)
        {
            // Example: with an area from X 0 to 64, a centre at 64 belongs to the next area.
            return _point.X >= _area.X && _point.X < _area.MaxX && _point.Y >= _area.Y && _point.Y < _area.MaxY;
        }

        private static bool CircleTouches(AARect2 _rect, Vec2 _centre, float _radius)
        {
            float dx = _centre.X - Math.Max(_rect.X, Math.Min(_centre.X, _rect.MaxX));
            float dy = _centre.Y - Math.Max(_rect.Y, Math.Min(_centre.Y, _rect.MaxY));
            // Strict test: a circle that only touches the cell's edge leaves it free.
            return dx * dx + dy * dy < _radius * _radius;
        }

        #endregion
    }
}
