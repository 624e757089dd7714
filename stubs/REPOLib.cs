// Stand-in for the item library (REPOLib): item registration, spawning, network prefab names and
// the library's own plugin, which fills a run's item dictionary.
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace REPOLib
{
    [BepInPlugin("REPOLib", "REPOLib", "4.2.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // The library puts its items into the dictionary that StatsManager.RunStartStats builds.
            new Harmony("REPOLib").Patch(AccessTools.Method(typeof(StatsManager), "RunStartStats"),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(Modules.Items), "RegisterItems")));
        }
    }
}

namespace REPOLib.Modules
{
    public static class NetworkPrefabs
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new();

        public static bool HasNetworkPrefab(string prefabId) => prefabs.ContainsKey(prefabId);
    }

    public static class Items
    {
        private static readonly List<Item> registered = new();

        /// <summary>Returns null when it refuses: no item, or a name that a live item already has.</summary>
        public static Item RegisterItem(ItemAttributes attributes)
        {
            var item = attributes ? attributes.item : null;
            registered.RemoveAll(i => !i || !i.prefab);
            if (!item || registered.Exists(i => i && i.name == item.name)) return null;
            item.prefab = attributes.gameObject;
            NetworkPrefabs.prefabs["Items/" + attributes.gameObject.name] = attributes.gameObject;
            registered.Add(item);
            return item;
        }

        public static GameObject SpawnItem(Item item, Vector3 position, Quaternion rotation)
            => item && item.prefab ? Object.Instantiate(item.prefab, position, rotation) : null;

        private static void RegisterItems()
        {
            foreach (var item in registered)
                if (item) StatsManager.instance.itemDictionary[item.name] = item;
        }
    }
}
