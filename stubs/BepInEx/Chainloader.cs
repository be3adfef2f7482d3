// Stand-in for the plugin chainloader (BepInEx mod loader), written for the mods in this repo: loads their plugins in dependency order; LoadPlugins is the host's entry point.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("BepInEx");
        static GameObject manager;

        internal static BepInPlugin Metadata(Type t) => t.GetCustomAttribute<BepInPlugin>();

        public static void LoadPlugins(params Assembly[] assemblies)
        {
            var found = new Dictionary<string, (Type type, PluginInfo info)>();
            foreach (var asm in assemblies)
                foreach (var t in asm.GetTypes())
                {
                    var meta = Metadata(t);
                    // A GUID already seen is dropped silently in this stub, whereas BepInEx logs a
                    // warning when it skips a duplicate GUID.
                    if (meta == null || t.IsAbstract || !t.IsSubclassOf(typeof(BaseUnityPlugin))
                        || PluginInfos.ContainsKey(meta.GUID) || found.ContainsKey(meta.GUID))
                        continue;
                    found[meta.GUID] = (t, new PluginInfo
                    {
                        Metadata = meta,
                        Dependencies = t.GetCustomAttributes<BepInDependency>().ToArray(),
                        Location = asm.Location
                    });
                }

            var visited = new HashSet<string>();
            void Load(string guid)
            {
                if (!visited.Add(guid)) return;
                var (type, info) = found[guid];
                // Dependencies match by GUID alone here, but BepInEx's BepInDependency also
                // carries a minimum version that it checks before loading.
                foreach (var dep in info.Dependencies)
                    if (found.ContainsKey(dep.DependencyGUID)) Load(dep.DependencyGUID);
                foreach (var dep in info.Dependencies)
                    if (dep.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(dep.DependencyGUID))
                    {
                        Log.LogWarning($"Skipping {info.Metadata.Name} [{guid}]: missing dependency {dep.DependencyGUID}");
                        return;
                    }
                PluginInfos[guid] = info;
                if (!manager) manager = new GameObject("BepInEx_Manager");
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
            foreach (var guid in found.Keys.ToList()) Load(guid);
        }
    }
}
