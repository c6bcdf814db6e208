// Stand-in for the Unity engine, which can't be had here: objects, components and their lifetimes.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public class Object {
        public string name;
        internal bool destroyed;

        // A destroyed object counts as null, as in the engine.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        // A new root copy of original, with its children and components, at position and rotation.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject clone = original.Clone();
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        // Taken out of the scene at the end of the frame in which t seconds have passed.
        public static void Destroy(Object obj, float t = 0) {
            Engine.destroyAt.Add((obj, Time.time + t));
        }

        internal virtual void DestroyNow() {
            destroyed = true;
        }
    }

    public class GameObject : Object {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "New Game Object") {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here, unlike Unity, which calls OnEnable or OnDisable on the
        /// object's behaviours when its active state changes.
        /// </summary>
        public void SetActive(bool value) {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new() {
            return (T)Attach(new T());
        }

        Component Attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : class {
            foreach (var c in components)
                if (c is T t && !c.destroyed)
                    return t;
            return null;
        }

        // This object first, then its active children depth first, in order.
        public T GetComponentInChildren<T>() where T : class {
            if (!activeInHierarchy)
                return null;
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }

        // "A/B/C" walks down from an active root named A; a plain name is any active object of it.
        public static GameObject Find(string path) {
            string[] names = path.Split('/');
            foreach (var o in Engine.objects) {
                if (o.name != names[0] || !o.activeInHierarchy || (names.Length > 1 && o.transform.parent != null))
                    continue;
                Transform t = o.transform;
                for (int i = 1; t != null && i < names.Length; i++) {
                    Transform next = null;
                    foreach (var child in t.children)
                        if (next == null && child.gameObject.name == names[i] && child.gameObject.activeSelf)
                            next = child;
                    t = next;
                }
                if (t != null)
                    return t.gameObject;
            }
            return null;
        }

        internal GameObject Clone() {
            var copy = new GameObject(name) { tag = tag, active = active };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var c in components) {
                if (c is Transform)
                    continue;
                // Fields are copied as they stand, so a field that names an object inside the
                // original still names that object, unlike Unity, which points such fields at the
                // matching object in the clone.
                var cc = (Component)c.Copy();
                if (cc is MonoBehaviour mb)
                    mb.started = false;
                copy.Attach(cc);
            }
            foreach (var child in transform.children)
                child.gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }

        internal override void DestroyNow() {
            foreach (var child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            foreach (var c in components)
                c.destroyed = true;
            transform.SetParent(null, true);
            Engine.objects.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();

        internal object Copy() => MemberwiseClone();
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    // Start runs once, before the first Update, in the first frame that finds it active and enabled.
    public class MonoBehaviour : Behaviour {
        internal bool started;

        public static void print(object message) {
            Debug.Log(message);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message) {
            Console.WriteLine("Warning: " + message);
        }
    }
}
