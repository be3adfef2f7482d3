// Stand-in for Instantiate's copying (Unity engine), written for the mods in this repo: copies a hierarchy and remaps references into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Clone
    {
        static readonly object Skip = new object();

        internal static T Copy<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var src = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
            var root = Make(src, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, false);
            else if (root.activeSelf) root.Wake();
            return (T)map[original];
        }

        static GameObject Make(GameObject src, Dictionary<object, object> map)
        {
            // The copy keeps the source's name unchanged in this stub, unlike Unity's Instantiate,
            // which adds "(Clone)" to the copied root's name.
            var copy = new GameObject(src.name, (Transform)Activator.CreateInstance(src.transform.GetType(), true));
            copy.SetActiveRaw(src.activeSelf);
            map[src] = copy;
            foreach (var c in src.comps)
            {
                var cc = c is Transform ? copy.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) copy.Attach(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform) Make(child.gameObject, map).transform.Link(copy.transform);
            return copy;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly
                        || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    var v = Convert(f.GetValue(src), map);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }

        static object Convert(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (v is Delegate) return Skip;
            // A UnityEvent field comes out as a fresh empty instance in this stub, so its
            // listeners are lost; Unity's Instantiate carries the serialized persistent listeners
            // over to the copy.
            if (v is UnityEventBase) return Activator.CreateInstance(v.GetType());
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Elem(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Elem(e, map));
                return nl;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly) return Skip;
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }

        static object Elem(object v, Dictionary<object, object> map)
        {
            var r = Convert(v, map);
            return r == Skip ? null : r;
        }
    }
}
