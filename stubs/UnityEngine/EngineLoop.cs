// Stand-in for the engine's frame loop, Time and Input (Unity engine), written for the mods in this repo: the host steps frames and sets keys.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Object> pending = new List<Object>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static int tick;

        public static void Update()
        {
            tick++;
            Call("Update");
            foreach (var c in routines.ToArray())
            {
                if (!routines.Contains(c) || c.frame >= tick) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy || !c.Step()) routines.Remove(c);
            }
            foreach (var o in pending.ToArray()) o?.Kill();
            pending.Clear();
            Input.Roll();
            ButtonControl.Roll();
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Time.unscaledTime += Time.deltaTime;
        }

        public static void FixedUpdate() => Call("FixedUpdate");

        static void Call(string message)
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in GameObject.all)
                foreach (var c in go.comps)
                    if (c is MonoBehaviour m) list.Add(m);
            foreach (var m in list)
                if (m.isActiveAndEnabled) Send(m, message);
        }

        internal static void Send(MonoBehaviour m, string message)
        {
            var key = (m.GetType(), message);
            if (!methods.TryGetValue(key, out var mi))
            {
                for (var t = key.Item1; mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    mi = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = mi;
            }
            mi?.Invoke(m, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime can be set by the host here and keeps that value every frame; in Unity it is
        /// read-only and measured by the engine each frame.
        /// </summary>
        public static float deltaTime { get; set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        static HashSet<KeyCode> now = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => now.Contains(key) && !last.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !now.Contains(key) && last.Contains(key);

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) now.Add(key);
            else now.Remove(key);
        }

        internal static void Roll() => last = new HashSet<KeyCode>(now);
    }
}
