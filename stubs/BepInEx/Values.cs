// Stand-in for acceptable values and KeyboardShortcut (BepInEx mod loader), written for the mods in this repo: clamped settings and hotkeys read from Input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
        public override bool IsValid(object value) => Clamp(value).Equals(value);
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        readonly T[] values;

        public AcceptableValueList(params T[] acceptableValues) => values = acceptableValues;

        public override object Clamp(object value) => IsValid(value) ? value : values[0];
        public override bool IsValid(object value) => value is T t && values.Contains(t);
    }

    public struct KeyboardShortcut
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        readonly KeyCode[] keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) => keys = modifiers.Prepend(mainKey).ToArray();

        KeyCode[] Keys => keys ?? new[] { KeyCode.None };
        public KeyCode MainKey => Keys[0];
        public IEnumerable<KeyCode> Modifiers => Keys.Skip(1);

        /// <summary>
        /// Only the listed modifiers are checked, so extra held keys don't block the shortcut,
        /// whereas BepInEx fails the test when keys outside the shortcut are held.
        /// </summary>
        bool ModifiersHeld() => Modifiers.All(Input.GetKey);
        public bool IsDown() => Input.GetKeyDown(MainKey) && ModifiersHeld();
        public bool IsPressed() => Input.GetKey(MainKey) && ModifiersHeld();
        public bool IsUp() => Input.GetKeyUp(MainKey) && ModifiersHeld();

        public override string ToString() => string.Join(" + ", Keys);

        public static KeyboardShortcut Deserialize(string str)
        {
            // An unknown key name throws here, whereas BepInEx logs an error and returns Empty.
            var parsed = str.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(s => Enum.Parse<KeyCode>(s, true)).ToArray();
            return parsed.Length == 0 ? Empty : new KeyboardShortcut(parsed[0], parsed.Skip(1).ToArray());
        }

        public override bool Equals(object obj) => obj is KeyboardShortcut other && Keys.SequenceEqual(other.Keys);
        public override int GetHashCode() => (int)MainKey;
    }
}
