/*
 * Checks how the plugin comes up. Loading writes every setting to the config file and pulls bad
 * values back to defaults. The first RunManager builds the bazooka and its test copy once, and
 * starting a run registers both items in the stats dictionary. Destroying a spawned copy must
 * leave the shared icon intact.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using RepoBazooka;
using UnityEngine;
using Xunit;

namespace Tests;

public class PluginTests
{
    [Fact]
    public void PluginLoadsAsTheLoaderLoadsIt()
    {
        // MaxDamage 9999, StartingRockets 0 and the key Banana are rejected and come back as 500,
        // 1 and F7, while Radius 4.5 is kept.
        Host.Load("[Damage]\nRadius = 4.5\nMaxDamage = 9999\n\n[Ammo]\nStartingRockets = 0\n\n[Testing]\nInfiniteAmmoSpawnKey = Banana\n");
        string config = File.ReadAllText(Host.ConfigPath);
        foreach (var line in new[] { "Price = 5000", "StartingRockets = 1", "EnableInfiniteAmmoSpawn = False", "InfiniteAmmoSpawnKey = F7",
            "SpawnCooldownSeconds = 3", "Radius = 4.5", "MaxDamage = 500", "DistanceFalloff = True", "RequireLineOfSight = True",
            "MinimumDamageFraction = 0.25", "EnableFriendlyFire = False", "AllowSelfDamage = False", "PlayerMaxDamage = 60",
            "PlayerDamageRadius = 3", "DiagnosticLog = False" })
            Assert.Contains(line, config);
        Assert.Equal(4.5f, Plugin.BlastRadius.Value);
        Assert.Equal(500, Plugin.BlastMaxDamage.Value);
        Assert.Equal(1, Plugin.StartingAmmo.Value);
        // The Shoot patch must be registered under the plugin's Id.
        Assert.Contains(Plugin.Id, Harmony.GetPatchInfo(AccessTools.Method(typeof(ItemGun), "Shoot")).Owners);
        Assert.Contains("Bazooka 0.3.0 ready", Host.Log);
    }

    [Fact]
    public void RunManagerWakeBuildsTheBazookaOnce()
    {
        Host.Load();
        Example.Run.Start();
        var prefab = PrefabFactory.Prefab;
        Assert.True(BazookaRuntime.Instance);
        var meshes = prefab.transform.Find("bazooka_Visual").GetComponentsInChildren<MeshFilter>(true);
        Assert.NotEmpty(meshes);
        Assert.All(meshes, m => Assert.True(m.sharedMesh.vertexCount > 0));
        // The prefab must carry two grab colliders and exactly two solid colliders, body first,
        // then grip.
        Assert.Equal(2, prefab.GetComponentsInChildren<PhysGrabObjectCollider>(true).Length);
        Assert.Equal(new[] { "BodyCollider", "GripCollider" }, prefab.GetComponentsInChildren<Collider>(true).Where(c => !c.isTrigger).Select(c => c.name));
        Assert.Equal(0.67f, prefab.GetComponent<ItemGun>().gunMuzzle.localPosition.z);
        Assert.Equal(6, prefab.GetComponent<ItemBattery>().batteryBars);
        Assert.Equal(3.2f, prefab.GetComponent<Rigidbody>().mass);
        Assert.Equal(Assets.ItemIcon(), prefab.GetComponent<ItemAttributes>().icon);
        Assert.Equal(Assets.ItemIcon(), prefab.GetComponent<ItemEquippable>().ItemIcon);
        // The test prefab is the infinite-ammo variant, and both item ids must be registered as
        // network prefabs.
        Assert.True(PrefabFactory.TestPrefab.GetComponent<BazookaBehaviour>().InfiniteAmmo);
        Assert.True(REPOLib.Modules.NetworkPrefabs.HasNetworkPrefab("Items/" + PrefabFactory.ItemId));
        Assert.True(REPOLib.Modules.NetworkPrefabs.HasNetworkPrefab("Items/" + PrefabFactory.TestItemId));
        Assert.Contains("BAZOOKA_PREFAB_READY", Host.Log);

        // A second RunManager must reuse the existing prefab and runtime rather than build new
        // ones.
        new GameObject("Run again").AddComponent<RunManager>();
        Assert.Same(prefab, PrefabFactory.Prefab);
        Assert.Single(Object.FindObjectsOfType<BazookaRuntime>());
    }

    [Fact]
    public void RunStartStatsPutsBothItemsIntoTheDictionary()
    {
        Host.Load("[Shop]\nPrice = 8000\n");
        Example.Run.Start();
        var items = StatsManager.instance.itemDictionary;
        Assert.Same(PrefabFactory.Item, items[PrefabFactory.ItemId]);
        Assert.Same(PrefabFactory.TestItem, items[PrefabFactory.TestItemId]);
        // A price of 8000 is expected to give a minimum value of 2000.
        Assert.Equal(2000f, PrefabFactory.Item.value.valueMin);
        Assert.Contains("BAZOOKA_STATS_REGISTERED: " + PrefabFactory.ItemId, Host.Log);
    }

    [Fact]
    public void DestroyingASpawnedBazookaKeepsTheSharedIcon()
    {
        Host.Load();
        Example.Run.Start();
        Object.Destroy(REPOLib.Modules.Items.SpawnItem(PrefabFactory.Item, Vector3.zero, Quaternion.identity));
        // The handgun is the contrast: destroying it also destroys its own icon, whereas the
        // bazooka's shared icon must outlive a destroyed copy.
        var handgun = Object.Instantiate(Resources.Load<GameObject>("items/items/Item Gun Handgun"), Vector3.zero, Quaternion.identity);
        var handgunIcon = handgun.GetComponent<ItemAttributes>().icon;
        Object.Destroy(handgun);
        Scene.Frame();
        Assert.True(Assets.ItemIcon() == PrefabFactory.Prefab.GetComponent<ItemAttributes>().icon && Assets.ItemIcon());
        Assert.False(handgunIcon);
    }
}
