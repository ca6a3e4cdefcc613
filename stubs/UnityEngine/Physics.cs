// Stand-in for the Unity engine's physics and cameras: BoxCollider, Rigidbody, Physics.Raycast,
// LayerMask, one perspective Camera on a screen the size of Display.main.
// Written for OA-App from its callers; Unity is not on these machines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal bool enabledField = true;
        public bool enabled { get => enabledField; set => enabledField = value; }
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Gives a world-axis-aligned box that ignores the transform's rotation; a Unity
        /// BoxCollider turns with its transform, so rotated boxes are hit and overlapped
        /// differently.
        /// </summary>
        internal (Vector3 min, Vector3 max) Bounds()
        {
            var c = transform.TransformPoint(center);
            var s = Vector3.Scale(transform.lossyScale, size);
            var half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) / 2;
            return (c - half, c + half);
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>
        /// Moves the transform at once; Unity applies MovePosition during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform => collider.transform;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Header", "Webview", "ControlWindow" };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | (1 << i));
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static IEnumerable<BoxCollider> Colliders() =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<BoxCollider>().Where(c => c.enabled);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hit = default;
            float best = maxDistance;
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var (min, max) = c.Bounds();
                if (Intersect(ray, min, max, out float d) && d <= best)
                {
                    best = d;
                    hit = new RaycastHit { collider = c, distance = d, point = ray.origin + ray.direction * d };
                }
            }
            return hit.collider != null;
        }

        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        /// <summary>OnTriggerEnter and OnTriggerExit, as the engine sends them after a physics step:
        /// between a trigger and another collider when one of the two has a Rigidbody.</summary>
        internal static void SendTriggerMessages()
        {
            var all = Colliders().ToList();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            foreach (var trigger in all.Where(c => c.isTrigger))
                foreach (var other in all)
                    if (other != trigger && (trigger.GetComponentInParent<Rigidbody>() != null || other.GetComponentInParent<Rigidbody>() != null) && Overlap(trigger, other))
                        now.Add((trigger, other));
            // Only enter and exit are sent here; Unity also sends OnTriggerStay on each step that
            // a pair keeps touching.
            foreach (var (trigger, other) in now.Except(touching)) Send("OnTriggerEnter", trigger, other);
            foreach (var (trigger, other) in touching.Except(now)) Send("OnTriggerExit", trigger, other);
            touching = now;
        }

        static void Send(string message, BoxCollider trigger, BoxCollider other)
        {
            if (trigger == null || other == null) return;
            foreach (var b in trigger.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Call(b, message, other);
            foreach (var b in other.gameObject.components.OfType<MonoBehaviour>().ToList()) Engine.Call(b, message, trigger);
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            var (amin, amax) = a.Bounds();
            var (bmin, bmax) = b.Bounds();
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance);

        static bool Intersect(Ray ray, Vector3 min, Vector3 max, out float distance)
        {
            // tmin starts at 0, so a ray starting inside a box hits it at distance 0; Unity's
            // raycasts do not detect colliders that contain the origin.
            float tmin = 0, tmax = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            distance = tmin;
            return tmin <= tmax;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// A fixed 1920 by 1080 here; Unity reports the monitor's native resolution.
        /// </summary>
        public int systemWidth = 1920;
        public int systemHeight = 1080;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        float TanHalf => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        float Aspect => (float)Display.main.systemWidth / Display.main.systemHeight;

        /// <summary>
        /// Pixels are measured against Display.main even when targetTexture is set; Unity measures
        /// against the camera's render target.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 screen)
        {
            float nx = screen.x / Display.main.systemWidth * 2 - 1, ny = screen.y / Display.main.systemHeight * 2 - 1;
            return new Ray(transform.position, transform.rotation * new Vector3(nx * TanHalf * Aspect, ny * TanHalf, 1));
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / (local.z * TanHalf * Aspect) + 1) / 2, (local.y / (local.z * TanHalf) + 1) / 2, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Display.main.systemWidth, v.y * Display.main.systemHeight, v.z);
        }
    }
}
