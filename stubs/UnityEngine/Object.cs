// Stand-in for the Unity engine: objects, components and transforms. No drawing, no sound.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : base.Equals(other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Destruction takes effect at once here, while Unity defers Destroy until the end of the
        /// current frame, so code that touches the object later in that frame behaves differently.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go) go.DestroyTree();
            else if (o is Component c && !c.destroyed) { c.destroyed = true; c.gameObject.components.Remove(c); }
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? ((Component)o).gameObject;
            go.transform.root.gameObject.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.InScene && g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().ToArray();
        }

        // Copies the whole hierarchy with every component's fields; references into the original
        // point into the copy. The copy joins the scene and its behaviours wake at once.
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, null, map);
            foreach (var pair in map.ToList())
            {
                if (!(pair.Key is Component from) || from is Transform) continue;
                for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    // The engine's own bookkeeping (Awake, Start, coroutines) starts anew.
                    if (type == typeof(MonoBehaviour)) continue;
                    // Every instance field is copied, private ones included, while Unity's
                    // Instantiate copies only serialized fields and leaves the rest at their
                    // defaults.
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(from);
                        field.SetValue(pair.Value, value is Object o && map.ContainsKey(o) ? map[o] : value);
                    }
                }
            }
            Engine.Wake();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject from, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the original's name, whereas Unity appends "(Clone)" to an
            // instantiated object's name.
            var to = new GameObject(from.name) { tag = from.tag, activeSelf = from.activeSelf };
            map[from] = to;
            map[from.transform] = to.transform;
            to.transform.SetParentLocal(parent, from.transform.localPosition, from.transform.localRotation);
            foreach (var c in from.components.Where(c => !(c is Transform)))
                map[c] = to.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (var child in from.transform.children.ToList()) CopyTree(child.gameObject, to.transform, map);
            return to;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab, kept;
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            all.Add(this);
        }

        // For the host: a prefab stays out of the scene, gets no callbacks and is only copied.
        public static GameObject Prefab(string name) { return new GameObject(name) { prefab = true }; }

        internal bool InScene { get { return !destroyed && !transform.root.gameObject.prefab; } }
        internal bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>
        /// Only the flag changes; Unity also runs OnEnable or OnDisable on the object's behaviours.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = (T)Attach(new T());
            Engine.Wake();
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public void SendMessage(string methodName)
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToList()) Engine.Call(mb, methodName);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            destroyed = true;
            all.Remove(this);
            foreach (var c in components) c.destroyed = true;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            transform.parent?.children.Remove(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so setting it runs no OnEnable or OnDisable, unlike Unity's
        /// property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Engine.Routine> routines = new List<Engine.Routine>();

        public void StartCoroutine(System.Collections.IEnumerator routine)
        {
            var r = new Engine.Routine { body = routine };
            routines.Add(r);
            Engine.Step(this, r);
        }
    }

    public enum Space { World }

    // Position and rotation in world space over local ones; no scale.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                var p = position;
                var r = rotation;
                SetParentLocal(value, localPosition, localRotation);
                position = p;
                rotation = r;
            }
        }

        internal void SetParentLocal(Transform value, Vector3 position, Quaternion rotation)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            localPosition = position;
            localRotation = rotation;
        }

        internal Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        /// <summary>
        /// Only direct children are matched by exact name, whereas Unity's Find also accepts a
        /// slash-separated path.
        /// </summary>
        public Transform FindChild(string childName) { return children.FirstOrDefault(c => c.gameObject.name == childName); }

        public void Translate(float x, float y, float z) { position = position + rotation * new Vector3(x, y, z); }

        public void Rotate(float x, float y, float z, Space relativeTo)
        {
            rotation = Quaternion.Euler(x, y, z) * rotation;
        }
    }
}
