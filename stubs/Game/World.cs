// Stand-in for the game's world services, written for the mods in this repo: containers, pieces, global keys, packages, text, messages and input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object o) => o is Vector2i v && v == this;
    public override int GetHashCode() => x * 397 ^ y;
    public override string ToString() => $"({x}, {y})";
}

public class Container : MonoBehaviour
{
    public string m_name = "Chest";
    public int m_width = 6, m_height = 4;
    Inventory m_inventory;

    public Inventory GetInventory() => m_inventory ??= new Inventory(m_name, null, m_width, m_height);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StackAll() => GetInventory().StackAll(Player.m_localPlayer.GetInventory(), true);
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1, m_amountPerLevel = 1;
    }

    static readonly List<Piece> s_allPieces = new List<Piece>();

    void Awake() => s_allPieces.Add(this);

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        s_allPieces.RemoveAll(x => x == null);
        pieces.AddRange(s_allPieces.FindAll(x => Vector3.Distance(x.transform.position, p) < radius));
    }
}

public enum GlobalKeys
{
    Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9, Key10, Key11, Key12, Key13, Key14, Key15,
    Key16, Key17, Key18, Key19, Key20, Key21, Key22, Key23, Key24, Key25, Key26, Key27, Key28, Key29, Key30
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    void Awake() => instance = this;

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
    public void SetGlobalKey(GlobalKeys key) => m_globalKeys.Add(key);
    public void RemoveGlobalKey(GlobalKeys key) => m_globalKeys.Remove(key);
}

public class ZPackage
{
    readonly MemoryStream m_stream = new MemoryStream();
    readonly BinaryWriter m_writer;
    readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(string base64) : this()
    {
        m_stream.Write(Convert.FromBase64String(base64));
        m_stream.Position = 0;
    }

    public void Write(int v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v);
    public void Write(bool v) => m_writer.Write(v);
    public void Write(float v) => m_writer.Write(v);
    public int ReadInt() => m_reader.ReadInt32();
    public string ReadString() => m_reader.ReadString();
    public bool ReadBool() => m_reader.ReadBoolean();
    public float ReadSingle() => m_reader.ReadSingle();
    public string GetBase64() => Convert.ToBase64String(m_stream.ToArray());
}

public class Localization
{
    public static Localization instance = new Localization();
    public Dictionary<string, string> m_translations = new Dictionary<string, string> { ["$ammo_arrows"] = "Arrows", ["$ammo_bolts"] = "Bolts" };

    /// <summary>
    /// Only a whole string that starts with "$" and is in the table is translated here; the game's
    /// Localization also replaces "$" tokens inside longer text.
    /// </summary>
    public string Localize(string text) => text.StartsWith("$") && m_translations.TryGetValue(text, out var t) ? t : text;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public List<string> m_shown = new List<string>();

    void Awake() => instance = this;

    /// <summary>
    /// This stub shows nothing on screen: it ignores type, amount and icon and only appends the
    /// localized text to m_shown.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null) => m_shown.Add(Localization.instance.Localize(text));
}

public enum GamepadType { None, Xbox, DualShock, DualSense, SwitchPro, JoyCon, JoyCon2Mouse }

public class ZInput
{
    public class Definition
    {
        public GamepadType m_gamepadType;
        public GamepadType GetConnectedGamepadType() => m_gamepadType;
    }

    public static ZInput instance = new ZInput();
    public Definition m_definition = new Definition();

    public ZInput() => instance = this;

    public static bool IsGamepadActive() => Gamepad.current != null;

    /// <summary>
    /// This stub reads the gamepad shoulder buttons directly and knows only these two names, so any
    /// other name gives false; the game's ZInput looks buttons up in its own bindings.
    /// </summary>
    public static bool GetButtonDown(string name) =>
        name == "JoyTabLeft" ? Gamepad.current?.leftShoulder.wasPressedThisFrame == true
        : name == "JoyTabRight" && Gamepad.current?.rightShoulder.wasPressedThisFrame == true;
}

[Serializable]
public class EffectList
{
    /// <summary>
    /// This stub spawns nothing and always returns an empty array, unlike the game's EffectList,
    /// which instantiates its effect prefabs at the given position.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) => new GameObject[0];
}
