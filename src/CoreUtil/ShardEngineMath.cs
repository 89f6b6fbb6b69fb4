// The client's shared maths types: server-space vectors and collision rectangles (no engine types).
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreUtil.ShardEngineMath
{
    public struct Vec2 : IEquatable<Vec2>
    {
        public float X;
        public float Y;

        /// <summary>
        /// Doubles are accepted but stored as float.
        /// </summary>
        public Vec2(double _x, double _y)
        {
            X = (float)_x;
            Y = (float)_y;
        }

        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y); }
        }

        public static Vec2 operator +(Vec2 _a, Vec2 _b) { return new Vec2(_a.X + _b.X, _a.Y + _b.Y); }
        public static Vec2 operator -(Vec2 _a, Vec2 _b) { return new Vec2(_a.X - _b.X, _a.Y - _b.Y); }
        public static Vec2 operator -(Vec2 _a) { return new Vec2(-_a.X, -_a.Y); }
        public static Vec2 operator *(Vec2 _a, float _s) { return new Vec2(_a.X * _s, _a.Y * _s); }
        public static Vec2 operator /(Vec2 _a, float _s) { return new Vec2(_a.X / _s, _a.Y / _s); }
        /// <summary>
        /// Exact float comparison. Equal values hash the same, so vectors can be dictionary keys.
        /// </summary>
        public static bool operator ==(Vec2 _a, Vec2 _b) { return _a.X == _b.X && _a.Y == _b.Y; }
        public static bool operator !=(Vec2 _a, Vec2 _b) { return !(_a == _b); }

        public bool Equals(Vec2 _other) { return this == _other; }
        public override bool Equals(object _obj) { return _obj is Vec2 && this == (Vec2)_obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y); }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    public struct Vec3 : IEquatable<Vec3>
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vec3 Zero = new Vec3(0.0, 0.0, 0.0);

        public Vec3(double _x, double _y, double _z)
        {
            X = (float)_x;
            Y = (float)_y;
            Z = (float)_z;
        }

        // Distance on the ground plane (X/Z), ignoring height.
        public float Distance2(Vec3 _other)
        {
            float dx = X - _other.X;
            float dz = Z - _other.Z;
            return (float)Math.Sqrt(dx * dx + dz * dz);
        }

        // Yaw in degrees from this point towards _other, in Unity's convention (0 = +Z, 90 = +X).
        public float YAngleTo(Vec3 _other)
        {
            // Example: from (0, 0, 0) to (1, 0, 1) gives 45.
            return (float)(Math.Atan2(_other.X - X, _other.Z - Z) * 180.0 / Math.PI);
        }

        public static Vec3 operator +(Vec3 _a, Vec3 _b) { return new Vec3(_a.X + _b.X, _a.Y + _b.Y, _a.Z + _b.Z); }
        public static Vec3 operator -(Vec3 _a, Vec3 _b) { return new Vec3(_a.X - _b.X, _a.Y - _b.Y, _a.Z - _b.Z); }
        public static Vec3 operator -(Vec3 _a) { return new Vec3(-_a.X, -_a.Y, -_a.Z); }
        public static Vec3 operator *(Vec3 _a, float _s) { return new Vec3(_a.X * _s, _a.Y * _s, _a.Z * _s); }
        public static Vec3 operator /(Vec3 _a, float _s) { return new Vec3(_a.X / _s, _a.Y / _s, _a.Z / _s); }
        public static bool operator ==(Vec3 _a, Vec3 _b) { return _a.X == _b.X && _a.Y == _b.Y && _a.Z == _b.Z; }
        public static bool operator !=(Vec3 _a, Vec3 _b) { return !(_a == _b); }

        public bool Equals(Vec3 _other) { return this == _other; }
        public override bool Equals(object _obj) { return _obj is Vec3 && this == (Vec3)_obj; }
        public override int GetHashCode() { return HashCode.Combine(X, Y, Z); }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }

    // Axis-aligned rectangle on the ground plane: X/Y is the minimum corner (Y is the server Z).
    public class AARect2
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public AARect2()
        {
        }

        public AARect2(double _x, double _y, double _width, double _height)
        {
            X = (float)_x;
            Y = (float)_y;
            Width = (float)_width;
            Height = (float)_height;
        }

        public float MaxX { get { return X + Width; } }
        public float MaxY { get { return Y + Height; } }

        public Vec2[] Points
        {
            // Clockwise from (X, MaxY), the same corner order Rect2 uses.
            get { return new[] { new Vec2(X, MaxY), new Vec2(MaxX, MaxY), new Vec2(MaxX, Y), new Vec2(X, Y) }; }
        }
    }

    // Convex quadrilateral on the ground plane (a possibly rotated rectangle), corners in clockwise order.
    public class Rect2
    {
        public Vec2 TopLeft;
        public Vec2 TopRight;
        public Vec2 BottomRight;
        public Vec2 BottomLeft;

        public Rect2()
        {
        }

        public Rect2(Vec2 _topLeft, Vec2 _topRight, Vec2 _bottomRight, Vec2 _bottomLeft)
        {
            TopLeft = _topLeft;
            TopRight = _topRight;
            BottomRight = _bottomRight;
            BottomLeft = _bottomLeft;
        }

        public Rect2(Rect3 _rect)
            : this(Flat(_rect.UpperTopLeft), Flat(_rect.UpperTopRight), Flat(_rect.UpperBottomRight), Flat(_rect.UpperBottomLeft))
        {
        }

        private static Vec2 Flat(Vec3 _v)
        {
            return new Vec2(_v.X, _v.Z);
        }

        public Vec2[] Points
        {
            get { return new[] { TopLeft, TopRight, BottomRight, BottomLeft }; }
        }

        public AARect2 GetBounds()
        {
            Vec2[] points = Points;
            float minX = points.Min(p => p.X);
            float minY = points.Min(p => p.Y);
            // The smallest axis-aligned rectangle holding all four corners.
            return new AARect2(minX, minY, points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY);
        }

        public bool Intersects(AARect2 _rect)
        {
            return Intersects(new Rect2(new Vec2(_rect.X, _rect.MaxY), new Vec2(_rect.MaxX, _rect.MaxY), new Vec2(_rect.MaxX, _rect.Y), new Vec2(_rect.X, _rect.Y)));
        }

        public bool Intersects(Rect2 _other)
        {
            // The test runs both ways, with each shape's edges as candidate axes. Touching counts
            // as intersecting because the gap test is strict, which is why cells are tested inset.
            return !HasSeparatingAxis(Points, _other.Points) && !HasSeparatingAxis(_other.Points, Points);
        }

        private static bool HasSeparatingAxis(Vec2[] _a, Vec2[] _b)
        {
            for (int i = 0; i < _a.Length; ++i)
            {
                // The edge normal is left unnormalised, which is fine since both shapes are
                // projected onto the same axis.
                Vec2 edge = _a[(i + 1) % _a.Length] - _a[i];
                Vec2 axis = new Vec2(-edge.Y, edge.X);
                float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                foreach (Vec2 p in _a)
                {
                    float d = p.X * axis.X + p.Y * axis.Y;
                    minA = Math.Min(minA, d);
                    maxA = Math.Max(maxA, d);
                }
                foreach (Vec2 p in _b)
                {
                    float d = p.X * axis.X + p.Y * axis.Y;
                    minB = Math.Min(minB, d);
                    maxB = Math.Max(maxB, d);
                }
                // Strict, so shapes that only touch are not separated.
                if (maxA < minB || maxB < minA)
                {
                    return true;
                }
            }
            return false;
        }
    }

    // Box given by its eight corners: an upper and a lower face, each clockwise seen from above
    // (Top = +Z, Left = -X when axis-aligned).
    public class Rect3
    {
        public Vec3 UpperTopLeft;
        public Vec3 UpperTopRight;
        public Vec3 UpperBottomRight;
        public Vec3 UpperBottomLeft;
        public Vec3 LowerTopLeft;
        public Vec3 LowerTopRight;
        public Vec3 LowerBottomRight;
        public Vec3 LowerBottomLeft;

        public Rect3()
        {
        }

        // Any order of the eight corners: the four highest make the upper face.
        public Rect3(IEnumerable<Vec3> _vertices)
        {
            // Exactly eight corners are required, or this throws. The four highest become the
            // upper face.
            Vec3[] byHeight = _vertices.OrderByDescending(v => v.Y).ToArray();
            if (byHeight.Length != 8)
            {
                throw new ArgumentException("Rect3 needs 8 vertices, got " + byHeight.Length);
            }
            Vec3[] upper = Clockwise(byHeight.Take(4));
            Vec3[] lower = Clockwise(byHeight.Skip(4));
            UpperTopLeft = upper[0];
            UpperTopRight = upper[1];
            UpperBottomRight = upper[2];
            UpperBottomLeft = upper[3];
            LowerTopLeft = lower[0];
            LowerTopRight = lower[1];
            LowerBottomRight = lower[2];
            LowerBottomLeft = lower[3];
        }

        private static Vec3[] Clockwise(IEnumerable<Vec3> _face)
        {
            Vec3[] face = _face.ToArray();
            float cx = face.Average(v => v.X);
            float cz = face.Average(v => v.Z);
            // Descending angle is clockwise seen from above, starting at the -X, +Z corner.
            // Example: corners (±1, ±1) give 135°, 45°, -45°, -135°, which is top-left, top-right,
            // bottom-right, bottom-left.
            return face.OrderByDescending(v => Math.Atan2(v.Z - cz, v.X - cx)).ToArray();
        }

        public Vec3[] Points
        {
            get
            {
                return new[] { UpperTopLeft, UpperTopRight, UpperBottomRight, UpperBottomLeft,
                               LowerTopLeft, LowerTopRight, LowerBottomRight, LowerBottomLeft };
            }
        }

        public float GetMaxY()
        {
            return Points.Max(v => v.Y);
        }
    }
}
