// Stand-in for the Unity engine: the Rect and Bounds value types.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        private float _X;
        private float _Y;
        private float _Width;
        private float _Height;

        public Rect(float x, float y, float width, float height)
        {
            _X = x;
            _Y = y;
            _Width = width;
            _Height = height;
        }

        public float x { get => _X; set => _X = value; }
        public float y { get => _Y; set => _Y = value; }
        public float width { get => _Width; set => _Width = value; }
        public float height { get => _Height; set => _Height = value; }
        public Vector2 position { get => new Vector2(_X, _Y); set { _X = value.x; _Y = value.y; } }
        public Vector2 size { get => new Vector2(_Width, _Height); set { _Width = value.x; _Height = value.y; } }
        /// <summary>
        /// The centre and edge properties are read-only in this stub, while Unity's Rect also lets
        /// center, xMin, xMax, yMin and yMax be set.
        /// </summary>
        public Vector2 center => new Vector2(_X + _Width / 2f, _Y + _Height / 2f);

        // A negative width or height flips the rect; min and max stay ordered.
        public float xMin => MathF.Min(_X, _X + _Width);
        public float xMax => MathF.Max(_X, _X + _Width);
        public float yMin => MathF.Min(_Y, _Y + _Height);
        public float yMax => MathF.Max(_Y, _Y + _Height);

        // Min edge included, max edge excluded.
        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => Contains((Vector2)point);

        // Open intervals: rects that only touch along an edge do not overlap.
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

        public static bool operator ==(Rect a, Rect b) => a.Equals(b);
        public static bool operator !=(Rect a, Rect b) => !a.Equals(b);

        public bool Equals(Rect other) => _X.Equals(other._X) && _Y.Equals(other._Y) && _Width.Equals(other._Width) && _Height.Equals(other._Height);
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(_X, _Y, _Width, _Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", _X, _Y, _Width, _Height);
    }

    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 _Center;
        private Vector3 _Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _Center = center;
            _Extents = size * 0.5f;
        }

        public Vector3 center { get => _Center; set => _Center = value; }
        public Vector3 size { get => _Extents * 2f; set => _Extents = value * 0.5f; }
        public Vector3 min => _Center - _Extents;
        public Vector3 max => _Center + _Extents;

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public static bool operator ==(Bounds a, Bounds b) => a._Center == b._Center && a._Extents == b._Extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);

        public bool Equals(Bounds other) => _Center.Equals(other._Center) && _Extents.Equals(other._Extents);
        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(_Center, _Extents);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", _Center, _Extents);
    }
}
