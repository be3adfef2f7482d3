// Stand-in for GameObject (Unity engine), written for the mods in this repo: components, activity and child lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> comps = new List<Component>();
        bool active = true;

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform())
        {
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Transform t)
        {
            this.name = name;
            all.Add(this);
            Attach(t);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            comps.Add(c);
            if (c is Transform t) transform = t;
        }

        internal void SetActiveRaw(bool value) => active = value;

        /// <summary>
        /// Only Awake is sent on activation in this stub; Unity also calls OnEnable when an object
        /// becomes active and OnDisable when it is deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (activeInHierarchy) Wake();
        }

        internal void Wake()
        {
            foreach (var c in comps.ToArray())
                if (c is MonoBehaviour m && !m.awoken && !m.dead)
                {
                    m.awoken = true;
                    EngineLoop.Send(m, "Awake");
                }
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf) child.gameObject.Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy) Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => comps.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in comps) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in comps) if (c is T t) list.Add(t);
            foreach (Transform child in transform) child.gameObject.Collect(list, includeInactive);
        }

        public static GameObject Find(string name) => all.Find(g => g.name == name && g.activeInHierarchy);

        internal override void Kill()
        {
            if (dead) return;
            foreach (Transform child in transform) child.gameObject.Kill();
            foreach (var c in comps.ToArray()) c.Kill();
            transform.parent?.kids.Remove(transform);
            all.Remove(this);
            dead = true;
        }
    }
}
