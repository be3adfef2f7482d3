// Stand-in for the host: what the mod loader and the game do at start-up, shared by the example and the tests.
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.EventSystems;

public static class GameHost
{
    // Loads Jotunn and the given plugins through the chainloader, then starts the game: item prefabs,
    // the local player with its HUD and inventory screen, and a chest nearby.
    public static Player Start(string configPath, params Assembly[] plugins)
    {
        Paths.ConfigPath = Path.GetFullPath(configPath);
        Chainloader.LoadPlugins(plugins.Prepend(typeof(Jotunn.Main).Assembly).ToArray());
        new GameObject("ObjectDB").AddComponent<ObjectDB>();
        new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        new GameObject("MessageHud").AddComponent<MessageHud>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Hud.Create();
        InventoryGui.Create();
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        new GameObject("piece_chest_wood", typeof(Piece), typeof(Container)).transform.position = new Vector3(3f, 0f, 0f);
        return Player.m_localPlayer;
    }

    public static void Frames(int count)
    {
        for (var i = 0; i < count; i++) EngineLoop.Update();
    }

    // Holds the keys for one frame, then lets them go.
    public static void Press(params KeyCode[] keys)
    {
        foreach (var key in keys) Input.SetKey(key, true);
        Frames(1);
        foreach (var key in keys) Input.SetKey(key, false);
        Frames(1);
    }
}
