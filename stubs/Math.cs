// Stand-in for the engine (Unity 5): vectors, quaternions (the work is System.Numerics'), colours and
// the small value types that src/ calls.
using System;
using Numerics = System.Numerics;

namespace UnityEngine {
    public struct Vector2 {
        public float x;
        public float y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static float Distance(Vector3 a, Vector3 b) {
            return ((Numerics.Vector3) (a - b)).Length();
        }

        /// <summary>t is clamped to 0..1.</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
            return a + (b - a) * Mathf.Clamp01(t);
        }

        internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        internal static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }

        public static implicit operator Numerics.Vector3(Vector3 v) { return new Numerics.Vector3(v.x, v.y, v.z); }
        public static implicit operator Vector3(Numerics.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }
    }

    public struct Quaternion {
        private const float Deg2Rad = MathF.PI / 180f;
        private Numerics.Quaternion q;

        private Quaternion(Numerics.Quaternion q) {
            this.q = q;
        }

        public static Quaternion identity { get { return new Quaternion(Numerics.Quaternion.Identity); } }

        /// <summary>Degrees, applied about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) {
            return new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y * Deg2Rad, x * Deg2Rad, z * Deg2Rad));
        }

        public static Quaternion Euler(Vector3 euler) {
            return Euler(euler.x, euler.y, euler.z);
        }

        /// <summary>The angles that Euler takes back to this rotation, each in 0..360.</summary>
        public Vector3 eulerAngles {
            get {
                double x = q.X, y = q.Y, z = q.Z, w = q.W;
                double sinX = Math.Clamp(2 * (w * x - y * z), -1, 1);
                double pitch = Math.Asin(sinX), yaw, roll = 0;
                if (Math.Abs(sinX) < 0.999999) {
                    yaw = Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                    roll = Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                } else {
                    yaw = Math.Atan2(2 * (w * y - x * z), 1 - 2 * (y * y + z * z));
                }
                return new Vector3(Degrees(pitch), Degrees(yaw), Degrees(roll));
            }
        }

        private static float Degrees(double radians) {
            float degrees = (float) (radians * 180 / Math.PI % 360);
            return degrees < 0f ? degrees + 360f : degrees;
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
            return new Quaternion(Numerics.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
        }

        internal static Quaternion Inverse(Quaternion a) {
            return new Quaternion(Numerics.Quaternion.Inverse(a.q));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }
        public static Vector3 operator *(Quaternion a, Vector3 v) { return Numerics.Vector3.Transform(v, a.q); }
    }

    public static class Mathf {
        public const float PI = MathF.PI;
        public static float Sin(float f) { return MathF.Sin(f); }
        public static float Cos(float f) { return MathF.Cos(f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        internal static float Clamp01(float t) { return Math.Clamp(t, 0f, 1f); }
    }

    public struct Color {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

        /// <summary>t is clamped to 0..1.</summary>
        public static Color Lerp(Color a, Color b, float t) {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct Rect {
        /// <summary>
        /// The arguments are dropped, so the rectangle holds nothing in this stub, unlike Unity,
        /// where it keeps its position and size.
        /// </summary>
        public Rect(float x, float y, float width, float height) { }
    }

    public static class LayerMask {
        /// <summary>Only the built-in layer "Default" (layer 0) has a name here.</summary>
        public static int GetMask(params string[] layerNames) {
            return Array.IndexOf(layerNames, "Default") >= 0 ? 1 : 0;
        }
    }
}
