// Stand-in for the Unity engine, which can't be had here: the maths that src/ calls.
using System;
using SN = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public void Normalize() { float m = MathF.Sqrt(sqrMagnitude); this = m > 1e-5f ? this * (1 / m) : zero; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a - b).sqrMagnitude);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
        internal SN.Vector3 N => new SN.Vector3(x, y, z);
        internal static Vector3 From(SN.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Quaternion
    {
        const float Rad = MathF.PI / 180;
        internal SN.Quaternion q;
        /// <summary>
        /// Internal here, where Unity's Quaternion.identity is public, and this stub has no public
        /// x, y, z or w.
        /// </summary>
        internal static Quaternion identity => new Quaternion { q = SN.Quaternion.Identity };
        // Turns about z, then x, then y, in degrees.
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { q = SN.Quaternion.CreateFromYawPitchRoll(y * Rad, x * Rad, z * Rad) };
        public static Quaternion LookRotation(Vector3 forward) => Euler(-MathF.Asin(forward.y / MathF.Sqrt(forward.sqrMagnitude)) / Rad, MathF.Atan2(forward.x, forward.z) / Rad, 0);
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            SN.Vector3 a = from.N, b = to.N, axis = SN.Vector3.Cross(a, b);
            float dot = SN.Vector3.Dot(a, b), sin = axis.Length();
            if (sin > 1e-6f * a.Length() * b.Length()) return Axis(axis, MathF.Atan2(sin, dot));
            // Opposite directions turn half round an axis across them; equal or zero ones don't turn.
            return dot < 0 ? Axis(SN.Vector3.Cross(a, a.X * a.X < a.Y * a.Y ? SN.Vector3.UnitX : SN.Vector3.UnitY), MathF.PI) : identity;
        }
        static Quaternion Axis(SN.Vector3 axis, float angle) => new Quaternion { q = SN.Quaternion.CreateFromAxisAngle(SN.Vector3.Normalize(axis), angle) };
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };
        public static Vector3 operator *(Quaternion r, Vector3 v) => Vector3.From(SN.Vector3.Transform(v.N, r.q));
    }

    public struct Matrix4x4
    {
        internal SN.Matrix4x4 m;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color Lerp(Color x, Color y, float t) => new Color(Mathf.Lerp(x.r, y.r, t), Mathf.Lerp(x.g, y.g, t), Mathf.Lerp(x.b, y.b, t), Mathf.Lerp(x.a, y.a, t));
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Clamp01(float t) => Math.Clamp(t, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); return Lerp(from, to, t * t * (3 - 2 * t)); }
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);

        /// <summary>Gradient noise: a hashed unit gradient at each whole point, blended smoothly; values in 0..1.</summary>
        public static float PerlinNoise(float x, float y)
        {
            // Values at a given point differ from Unity's Mathf.PerlinNoise, so heights and
            // patterns drawn from it won't match the engine's.
            int ix = (int)MathF.Floor(x), iy = (int)MathF.Floor(y);
            float fx = x - ix, fy = y - iy, u = fx * fx * fx * (fx * (fx * 6 - 15) + 10), v = fy * fy * fy * (fy * (fy * 6 - 15) + 10);
            float n = Lerp(Lerp(Gradient(ix, iy, fx, fy), Gradient(ix + 1, iy, fx - 1, fy), u),
                           Lerp(Gradient(ix, iy + 1, fx, fy - 1), Gradient(ix + 1, iy + 1, fx - 1, fy - 1), u), v);
            // Two-dimensional gradient noise stays within ±√½.
            return .5f + n * .7f;
        }

        static float Gradient(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)(ix * 374761393 + iy * 668265263);
            h = (h ^ (h >> 13)) * 1274126177; h ^= h >> 16;
            float angle = h * (2 * MathF.PI / uint.MaxValue);
            return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        /// <summary>
        /// A seed gives System.Random's sequence here, not the one Unity gives for the same seed,
        /// so seeded layouts differ from the engine's.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>
        /// Lies in [0, 1) here because NextDouble never returns 1, while Unity's Random.value can
        /// also return 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// Never reaches max in this stub, unlike Unity's float Range, which includes both ends.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        // Uniform over all rotations (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                float u = value, a = value * 2 * MathF.PI, b = value * 2 * MathF.PI, s = MathF.Sqrt(1 - u), t = MathF.Sqrt(u);
                return new Quaternion { q = new SN.Quaternion(s * MathF.Sin(a), s * MathF.Cos(a), t * MathF.Sin(b), t * MathF.Cos(b)) };
            }
        }
    }
}
