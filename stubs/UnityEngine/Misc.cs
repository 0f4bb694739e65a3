// Stand-in for the Unity engine: Camera, colliders and Physics queries, renderers, materials, textures, ParticleSystem,
// TextMesh, Social (a local platform), the Android bridge (absent off Android, as on a PC).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f, farClipPlane = 1000, orthographicSize = 5;
        public bool orthographic;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }
        public static Camera main
        {
            get
            {
                return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c._enabled && c.tag == "MainCamera");
            }
        }
        // Half extents of the view at distance 1 (perspective) or at any distance (orthographic).
        Vector2 HalfView(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformDirection(position - transform.position);
            Vector2 half = HalfView(p.z);
            if (half.y == 0) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + p.x / half.x * 0.5f, 0.5f + p.y / half.y * 0.5f, p.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfView(position.z);
            var p = new Vector3((position.x - 0.5f) * 2 * half.x, (position.y - 0.5f) * 2 * half.y, position.z);
            return transform.position + transform.TransformDirection(p);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        /// <summary>
        /// The base class never overlaps anything and is never hit by a ray, so in this stub only
        /// SphereCollider and BoxCollider are found by OverlapSphere, Raycast and Touch; any other
        /// collider is missed, whereas Unity tests every collider shape.
        /// </summary>
        internal virtual bool Overlaps(Vector3 center, float radius) { return false; }
        internal virtual bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) { distance = 0; normal = Vector3.zero; return false; }
        internal static bool Touch(Collider a, Collider b)
        {
            var sa = a as SphereCollider; var sb = b as SphereCollider;
            if (sa != null) return b.Overlaps(sa.WorldCenter, sa.WorldRadius);
            if (sb != null) return a.Overlaps(sb.WorldCenter, sb.WorldRadius);
            var ba = a as BoxCollider; var bb = b as BoxCollider;
            if (ba == null || bb == null) return false;
            Vector3 amin, amax, bmin, bmax; ba.WorldBox(out amin, out amax); bb.WorldBox(out bmin, out bmax);
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override bool Overlaps(Vector3 c, float r) { float d = WorldRadius + r; return (WorldCenter - c).sqrMagnitude <= d * d; }
        /// <summary>
        /// In this stub, a ray whose origin is inside the sphere reports a hit at distance 0, since
        /// c &lt;= 0 makes disc at least 0. Unity's Physics.Raycast does not detect a collider that
        /// contains the ray's origin.
        /// </summary>
        internal override bool Raycast(Vector3 o, Vector3 dir, out float distance, out Vector3 normal)
        {
            Vector3 m = o - WorldCenter;
            float r = WorldRadius, b = Vector3.Dot(m, dir), c = Vector3.Dot(m, m) - r * r;
            distance = 0; normal = Vector3.zero;
            if (c > 0 && b > 0) return false;
            float disc = b * b - c;
            if (disc < 0) return false;
            distance = Math.Max(0, -b - (float)Math.Sqrt(disc));
            normal = (o + dir * distance - WorldCenter).normalized;
            return true;
        }
    }

    // Axis-aligned in world space (the object's rotation is not applied).
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal void WorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center), s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            min = c - s; max = c + s;
        }
        internal override bool Overlaps(Vector3 c, float r)
        {
            Vector3 min, max; WorldBox(out min, out max);
            return (Vector3.Max(min, Vector3.Min(c, max)) - c).sqrMagnitude <= r * r;
        }
        /// <summary>
        /// In this stub, a ray whose origin is inside the box is still a hit: every axis gives t1
        /// below 0, so tmin stays 0, axis stays -1, and the hit is at distance 0 with normal -dir.
        /// Unity's Physics.Raycast skips a collider that contains the ray's origin.
        /// </summary>
        internal override bool Raycast(Vector3 o, Vector3 dir, out float distance, out Vector3 normal)
        {
            Vector3 min, max; WorldBox(out min, out max);
            float tmin = 0, tmax = float.MaxValue; int axis = -1; float sign = 0;
            distance = 0; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / dir[i], t2 = (max[i] - o[i]) / dir[i], s = -1;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            distance = tmin;
            if (axis >= 0) normal[axis] = sign; else normal = -dir;
            return true;
        }
    }

    // Sent as OnCollisionEnter(Collision) to both objects when two colliders (not triggers) begin to touch.
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4, AllLayers = -1;
        static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c => c.Overlaps(position, radius)).ToArray();
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
        {
            return Raycast(origin, direction, out hitInfo, distance, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = distance; bool hit = false;
            foreach (var c in Colliders(layerMask))
            {
                float d; Vector3 n;
                if (!c.Raycast(origin, dir, out d, out n) || d > best) continue;
                best = d; hit = true;
                hitInfo = new RaycastHit { collider = c, point = origin + dir * d, normal = n, distance = d };
            }
            return hit;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object { }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class ParticleSystem : Component
    {
        Particle[] _particles = new Particle[0];
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play and Stop only set isPlaying, and nothing is emitted or simulated in this stub.
        /// GetParticles returns only what SetParticles stored, whereas in Unity a playing system
        /// emits and moves its own particles.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { _particles = new Particle[0]; }
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Length);
            Array.Copy(_particles, particles, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            _particles = new Particle[Math.Max(0, Math.Min(size, particles.Length))];
            Array.Copy(particles, _particles, _particles.Length);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float size { get; set; }
            public Color32 color { get; set; }
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
        }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }
        public Color color { get; set; }
    }

    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }

    // The Android bridge: off Android there is no Java VM, and creating a Java object throws, as the engine does on a PC.
    public class AndroidJavaObject : IDisposable
    {
        protected AndroidJavaObject() { }
        public AndroidJavaObject(string className, params object[] args) { throw new Exception("JNI: Init'd AndroidJavaObject with null ptr!"); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { throw new Exception("JNI: null ptr"); }
        public void Call(string methodName, params object[] args) { throw new Exception("JNI: null ptr"); }
        public FieldType GetStatic<FieldType>(string fieldName) { throw new Exception("JNI: null ptr"); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { throw new Exception("JNI: null ptr"); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new Exception("JNI: Init'd AndroidJavaClass with null ptr!"); }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { return -1; }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // The engine's own platform off device: a local user who signs in; reports succeed once signed in and go nowhere.
    public class Local : ISocialPlatform, ILocalUser
    {
        public bool authenticated { get; private set; }
        public string id { get { return "1000"; } }
        public ILocalUser localUser { get { return this; } }
        public void Authenticate(Action<bool> callback) { authenticated = true; if (callback != null) callback(true); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(authenticated); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(authenticated); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}
