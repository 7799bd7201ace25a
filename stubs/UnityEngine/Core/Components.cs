// Stand-in for UnityEngine's scene components other than scripts and animation: Camera (perspective projection
// on a fixed 1280x720 screen), Physics.Raycast against enabled BoxColliders, Collider/BoxCollider, silent
// AudioSource/AudioClip, CanvasGroup, Canvas, Renderer/LineRenderer, MeshFilter, ParticleSystem
// and Resources. Nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The fixed screen size of the headless player (Screen.width/height report the same).</summary>
        public const int ScreenWidth = 1280;
        public const int ScreenHeight = 720;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// Read-only here and fixed at 1280/720, whereas Unity's Camera.aspect can be set and
        /// follows the screen or target texture.
        /// </summary>
        public float aspect => (float)ScreenWidth / ScreenHeight;

        /// <summary>The first enabled camera on an active object tagged or named "MainCamera", else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in World.FindObjects(typeof(Camera), false))
                {
                    Camera c = (Camera)o;
                    if (!c.enabled)
                    {
                        continue;
                    }
                    // Unity matches only the "MainCamera" tag and gives null when no enabled
                    // camera has it; this stub also accepts the object name and otherwise falls
                    // back to the first enabled camera.
                    if (c.go.tag == "MainCamera" || c.go.name == "MainCamera")
                    {
                        return c;
                    }
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        float TanHalf
        {
            get { return (float)Math.Tan(fieldOfView * Math.PI / 360.0); }
        }

        /// <summary>A ray from the near plane through the screen point (pixels, origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / ScreenWidth, pos.y / ScreenHeight, 0f));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            float th = TanHalf;
            Vector3 local = new Vector3((pos.x * 2f - 1f) * th * aspect, (pos.y * 2f - 1f) * th, 1f);
            Quaternion rot = transform.rotation;
            Vector3 dir = VMath.Normalize(rot * local);
            Vector3 origin = transform.position + rot * (local * nearClipPlane);
            return new Ray(origin, dir);
        }

        /// <summary>Screen pixels (x, y) of a world point and its depth in front of the camera (z).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * ScreenWidth, v.y * ScreenHeight, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * VMath.Sub(position, transform.position);
            float z = local.z;
            if (Math.Abs(z) < 1e-6f)
            {
                z = 1e-6f;
            }
            float th = TanHalf;
            float x = (local.x / (z * th * aspect) + 1f) * 0.5f;
            float y = (local.y / (z * th) + 1f) * 0.5f;
            return new Vector3(x, y, local.z);
        }

    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// Colliders other than BoxCollider report a zero-size box at the object's position and
        /// never intersect, so only BoxColliders can be hit by Physics.Raycast here.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, new Vector3(0f, 0f, 0f));

        /// <summary>Distance along the ray to this collider's surface, or -1 when the ray misses.</summary>
        internal virtual float Intersect(Ray ray, float maxDistance) => -1f;
    }

    /// <summary>A box (center, size in local space) placed by the object's Transform, rotation and scale included.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = new Vector3(0f, 0f, 0f);

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        public override Bounds bounds
        {
            get
            {
                Vector3 c = center, h = new Vector3(size.x * 0.5f, size.y * 0.5f, size.z * 0.5f);
                float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
                float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(c.x + ((i & 1) == 0 ? -h.x : h.x), c.y + ((i & 2) == 0 ? -h.y : h.y), c.z + ((i & 4) == 0 ? -h.z : h.z));
                    Vector3 w = transform.TransformPoint(corner);
                    minX = Math.Min(minX, w.x); minY = Math.Min(minY, w.y); minZ = Math.Min(minZ, w.z);
                    maxX = Math.Max(maxX, w.x); maxY = Math.Max(maxY, w.y); maxZ = Math.Max(maxZ, w.z);
                }
                return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f),
                    new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
            }
        }

        internal override float Intersect(Ray ray, float maxDistance)
        {
            // Work in the box's local space, where it is axis-aligned; the ray parameter is the same in both spaces.
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = VMath.Sub(t.InverseTransformPoint(ray.origin + ray.direction), o);
            Vector3 c = center, s = size;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z };
            float[] lo = { c.x - Math.Abs(s.x) * 0.5f, c.y - Math.Abs(s.y) * 0.5f, c.z - Math.Abs(s.z) * 0.5f };
            float[] hi = { c.x + Math.Abs(s.x) * 0.5f, c.y + Math.Abs(s.y) * 0.5f, c.z + Math.Abs(s.z) * 0.5f };
            // Starting tmin at 0 reports a hit at distance 0 when the ray begins inside the box,
            // whereas Unity's Raycast does not detect colliders that contain the ray origin.
            float tmin = 0f, tmax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9f)
                {
                    if (oo[i] < lo[i] || oo[i] > hi[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (lo[i] - oo[i]) / dd[i], t2 = (hi[i] - oo[i]) / dd[i];
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                {
                    return -1f;
                }
            }
            return tmin;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray) => Raycast(ray, out RaycastHit hit, float.PositiveInfinity, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray, out RaycastHit hit, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>The nearest enabled BoxCollider of an active object on the layers in the mask that the ray hits.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Collider best = null;
            float bestDistance = float.PositiveInfinity;
            Ray r = new Ray(ray.origin, VMath.Normalize(ray.direction));
            foreach (Object o in World.FindObjects(typeof(Collider), false))
            {
                Collider c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.go.layer)) == 0)
                {
                    continue;
                }
                float d = c.Intersect(r, maxDistance);
                if (d >= 0f && d <= maxDistance && d < bestDistance)
                {
                    best = c;
                    bestDistance = d;
                }
            }
            if (best == null)
            {
                return false;
            }
            // Only collider, point and distance are filled; normal and the other fields stay
            // default, unlike Unity, which reports the surface normal.
            hitInfo = new RaycastHit { collider = best, point = r.origin + r.direction * bestDistance, distance = bestDistance };
            return true;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }

    }

    /// <summary>Silent: Play marks it playing until Stop, or until its clip's length passes (not looping).</summary>
    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null || !isActiveAndEnabled)
                {
                    return false;
                }
                if (!loop && Time.time - startedAt >= clip.length)
                {
                    playing = false;
                }
                return playing;
            }
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            playing = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            playing = false;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    /// <summary>A root canvas covers the 1280x720 screen.</summary>
    public sealed class Canvas : Behaviour
    {
        internal override void EngineAwake()
        {
            if (transform is RectTransform r && r.parent == null)
            {
                r.sizeDelta = new Vector2(Camera.ScreenWidth, Camera.ScreenHeight);
            }
        }

        /// <summary>
        /// Empty here, unlike Unity, which recalculates canvas layout.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>The mesh (an empty one when none is set).</summary>
        public Mesh mesh
        {
            // Returns the shared mesh itself, unlike Unity, whose mesh getter gives the object its
            // own copy of the shared mesh.
            get
            {
                if (sharedMesh == null)
                {
                    sharedMesh = new Mesh();
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>World box of the object's mesh (or a point at its position without one).</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null)
                {
                    return new Bounds(transform.position, new Vector3(0f, 0f, 0f));
                }
                Bounds b = f.sharedMesh.bounds;
                // The size is only scaled and ignores rotation, unlike Unity, which returns the
                // world-aligned box enclosing the rotated mesh.
                return new Bounds(transform.TransformPoint(b.center), VMath.Mul(b.size, transform.lossyScale));
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        List<Vector3> positions = new List<Vector3>();

        public int positionCount
        {
            get { return positions.Count; }
            set
            {
                while (positions.Count < value)
                {
                    positions.Add(new Vector3(0f, 0f, 0f));
                }
                if (positions.Count > value)
                {
                    positions.RemoveRange(value, positions.Count - value);
                }
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            // An index past the end grows the list here, while Unity rejects an index outside
            // positionCount.
            if (index >= positions.Count)
            {
                positionCount = index + 1;
            }
            positions[index] = position;
        }

    }

    /// <summary>Plays for its duration (forever when looping) from enable or Play; nothing is emitted.</summary>
    public sealed class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        [NonSerialized] float startedAt;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (playing && !loop && Time.time - startedAt >= duration)
                {
                    playing = false;
                }
                return playing && go.activeInHierarchy;
            }
        }

        public void Play()
        {
            playing = true;
            startedAt = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            playing = false;
        }
    }

    public sealed class Resources
    {
        /// <summary>Every live object of the type: inactive ones and prefabs included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in World.FindAll(typeof(T)))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Completes at once and unloads nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();

    }
}
