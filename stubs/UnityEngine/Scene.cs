// Stand-in for the Unity engine, which can't be had here: the scene, its components and the
// player loop, as far as src/ calls them. What only feeds a renderer just holds what is set.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SN = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> doomed = new List<Object>();
        internal bool destroyed;
        public string name { get; set; }
        public static implicit operator bool(Object o) => o != null && !o.destroyed;
        // Destroy waits for the end of the frame, as in the engine.
        public static void Destroy(Object o) => doomed.Add(o);
        // A mesh copies its vertices and triangles in and out, so editing a copy's leaves the original as it was.
        public static T Instantiate<T>(T original) where T : Object => (T)original.MemberwiseClone();
        internal virtual void Remove() => destroyed = true;
        internal static void RemoveDoomed()
        {
            foreach (var o in doomed.ToList()) o.Remove();
            doomed.Clear();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public GameObject(string name) { this.name = name; scene.Add(this); transform = AddComponent<Transform>(); }
        public T AddComponent<T>() where T : Component, new() { var c = new T { gameObject = this }; components.Add(c); return c; }
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            // Unity gives a primitive's renderer a default material and adds a box, sphere or
            // capsule collider by type; here sharedMaterial stays null and the collider is the
            // base Collider.
            go.AddComponent<Collider>();
            return go;
        }

        internal override void Remove()
        {
            transform.SetParent(null, false);
            Leave();
        }

        void Leave()
        {
            destroyed = true; scene.Remove(this);
            foreach (var c in components) c.destroyed = true;
            foreach (Transform child in transform) child.gameObject.Leave();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal override void Remove() { destroyed = true; gameObject.components.Remove(this); }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent { get; private set; }
        SN.Matrix4x4 World => SN.Matrix4x4.CreateScale(localScale.N) * SN.Matrix4x4.CreateFromQuaternion(localRotation.q) * SN.Matrix4x4.CreateTranslation(localPosition.N) * (parent?.World ?? SN.Matrix4x4.Identity);
        public Matrix4x4 localToWorldMatrix => new Matrix4x4 { m = World };
        public Vector3 position
        {
            get => Vector3.From(World.Translation);
            set => localPosition = Vector3.From(SN.Vector3.Transform(value.N, ToLocal(parent)));
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : new Quaternion { q = SN.Quaternion.Inverse(parent.rotation.q) * value.q };
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var world = World;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            SN.Matrix4x4.Decompose(world * ToLocal(p), out var scale, out var turn, out var place);
            localScale = Vector3.From(scale); localRotation = new Quaternion { q = turn }; localPosition = Vector3.From(place);
        }

        static SN.Matrix4x4 ToLocal(Transform p)
        {
            SN.Matrix4x4.Invert(p?.World ?? SN.Matrix4x4.Identity, out var inverse);
            return inverse;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// There is no enabled flag here, so the player loop calls every behaviour, where Unity
        /// skips disabled ones.
        /// </summary>
        internal bool started;
    }

    /// <summary>The engine's player loop: the host runs it a frame at a time.</summary>
    public static class PlayerLoop
    {
        public static void RunFrame()
        {
            // What a Start makes starts in the same frame.
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (var b in fresh) { b.started = true; Call(b, "Start"); }
            foreach (var b in Behaviours()) Call(b, "Update");
            foreach (var b in Behaviours()) Call(b, "LateUpdate");
            Object.RemoveDoomed();
        }

        static List<MonoBehaviour> Behaviours() => GameObject.scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static void Call(MonoBehaviour b, string message) => b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
    }

    public class Camera : Component
    {
        /// <summary>
        /// Takes the first camera in the scene whatever its tag, where Unity's Camera.main needs
        /// the MainCamera tag.
        /// </summary>
        public static Camera main => GameObject.scene.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public class Renderer : Component { public Material sharedMaterial; }
    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class Collider : Component { }
    public class MeshCollider : Collider { public Mesh sharedMesh; }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public float widthMultiplier = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Light : Component
    {
        public LightType type;
        public Color color;
        public float intensity, shadowStrength, shadowBias;
        public LightShadows shadows;
    }

    public class TextMesh : Component
    {
        public string text;
        public float characterSize;
        public int fontSize;
        public TextAnchor anchor;
        public Color color;
    }
}
