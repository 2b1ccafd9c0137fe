// Stand-in for the Unity engine's UnityEngine assembly, which no registry serves. It holds only what
// the plug-in calls: Vector2, Object (its bool conversion and DestroyImmediate) and MonoBehaviour.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 left => new Vector2(-1f, 0f);
        public static Vector2 right => new Vector2(1f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector2 other && this == other;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x + 0f:0.##}, {y + 0f:0.##})";
    }

    public class Object
    {
        private bool destroyed;

        // As in the engine, a destroyed object counts as false, like a null one.
        public static implicit operator bool(Object obj) => (object)obj != null && !obj.destroyed;

        public static void DestroyImmediate(Object obj)
        {
            obj.destroyed = true;
        }
    }

    public class MonoBehaviour : Object
    {
    }
}
