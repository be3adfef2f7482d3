// Stand-in for Object, Component, Behaviour and MonoBehaviour (Unity engine), written for the mods in this repo: lifetime, lookup and cloning.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool dead;
        public virtual string name { get; set; }

        static bool Alive(Object o) => (object)o != null && !o.dead;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj) => EngineLoop.pending.Add(obj);
        public static void DestroyImmediate(Object obj) => obj.Kill();
        internal virtual void Kill() => dead = true;

        public static T Instantiate<T>(T original) where T : Object => Clone.Copy(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone.Copy(original, parent);

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in GameObject.all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (var c in go.comps) if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        internal override void Kill()
        {
            if (dead) return;
            if (this is MonoBehaviour m && m.awoken) EngineLoop.Send(m, "OnDestroy");
            go.comps.Remove(this);
            dead = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isActiveAndEnabled => !dead && m_Enabled && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;

        /// <summary>
        /// This stub starts the routine and runs it to its first yield even when the game object is
        /// inactive; Unity refuses to start a coroutine there and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { e = routine, owner = this };
            if (c.Step()) EngineLoop.routines.Add(c);
            return c;
        }

        public void StopAllCoroutines() => EngineLoop.routines.RemoveAll(c => c.owner == this);
    }

    public sealed class Coroutine
    {
        internal IEnumerator e;
        internal MonoBehaviour owner;
        internal int frame;

        internal bool Step()
        {
            frame = EngineLoop.tick;
            return e.MoveNext();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
