// Stand-in for the Unity engine: vectors, rotations, maths, random numbers and raycasts.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 back { get { return new Vector3(0, 0, -1); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { return this / magnitude; } }
        internal float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }

        // A critically damped spring toward the target, one axis at a time.
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            var result = new float[3];
            var velocity = new float[3];
            for (int i = 0; i < 3; i++) result[i] = Damp(current[i], target[i], currentVelocity[i], smoothTime, maxSpeed, deltaTime, out velocity[i]);
            currentVelocity = new Vector3(velocity[0], velocity[1], velocity[2]);
            return new Vector3(result[0], result[1], result[2]);
        }

        static float Damp(float current, float target, float velocity, float smoothTime, float maxSpeed, float dt, out float newVelocity)
        {
            float omega = 2f / Math.Max(0.0001f, smoothTime), x = omega * dt;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float maxChange = maxSpeed * smoothTime;
            float change = Mathf.Clamp(current - target, -maxChange, maxChange);
            float temp = (velocity + omega * change) * dt;
            newVelocity = (velocity - omega * temp) * decay;
            float output = current - change + (change + temp) * decay;
            // Never overshoot the target.
            if ((target - current > 0) == (output > target)) { newVelocity = 0; return target; }
            return output;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        static Quaternion Axis(float degrees, float ax, float ay, float az)
        {
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        // Degrees, applied as the engine does: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) { return Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1); }
        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            if (t >= 1) return b;
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0) { dot = -dot; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            float wa = 1 - t, wb = t;
            if (dot < 0.9995f)
            {
                double angle = Math.Acos(dot), sin = Math.Sin(angle);
                wa = (float)(Math.Sin((1 - t) * angle) / sin);
                wb = (float)(Math.Sin(t * angle) / sin);
            }
            var q = new Quaternion(wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z, wa * a.w + wb * b.w);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0, 1); }
        public static float Abs(float value) { return Math.Abs(value); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        // The top is excluded.
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Vector3 size { get { return extents * 2; } }
    }

    /// <summary>
    /// Collider has no members in this stub; Unity's Collider has bounds, an enabled flag and an
    /// attachedRigidbody.
    /// </summary>
    public class Collider : Component
    {
    }

    // An oriented box: center and size about its transform.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        // The world-aligned box around it.
        public Bounds bounds
        {
            get
            {
                var e = Vector3.zero;
                var axes = new[] { Vector3.right, Vector3.up, Vector3.forward };
                for (int i = 0; i < 3; i++)
                {
                    var r = transform.rotation * axes[i] * (size[i] / 2);
                    e = e + new Vector3(Math.Abs(r.x), Math.Abs(r.y), Math.Abs(r.z));
                }
                return new Bounds { center = transform.position + transform.rotation * center, extents = e };
            }
        }

        // Distance along the ray to the box, or -1; a ray that starts inside does not hit it.
        internal float Hit(Ray ray)
        {
            var inverse = Quaternion.Inverse(transform.rotation);
            var o = inverse * (ray.origin - (transform.position + transform.rotation * center));
            var d = inverse * ray.direction;
            double near = double.NegativeInfinity, far = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                double h = size[i] / 2;
                if (Math.Abs(d[i]) < 1e-9) { if (Math.Abs(o[i]) > h) return -1; continue; }
                double t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near >= 0 ? (float)near : -1;
        }
    }

    public static class Physics
    {
        // The nearest active box that the ray meets within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            // Only BoxColliders are tested here; in Unity, any collider shape can be hit.
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                float d = box.Hit(ray);
                if (d >= 0 && d <= maxDistance && d < hitInfo.distance) hitInfo = new RaycastHit { collider = box, distance = d };
            }
            return hitInfo.collider != null;
        }
    }
}
