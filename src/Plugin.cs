/*
 * BepInEx entry point that binds the host configuration and applies every Harmony patch in the
 * assembly. It then either runs the self-test and exits, or waits for RunManager.Awake. That
 * postfix creates one persistent object, whose Update polls the test-spawn key, and registers the
 * prefabs; StatsManager.RunStartStats registers them again before each run. The remaining patches
 * gate bazooka items: toggle RPCs are accepted only from a player holding the item, Shoot is
 * refused when AllowShot says no, and ShootRPC is replaced by ReceiveShot on the host.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

namespace RepoBazooka
{
[BepInPlugin(Id, "Chubby Bazooka", "0.3.0")]
[BepInDependency("REPOLib", "4.2.0")]
public sealed class Plugin : BaseUnityPlugin
{
public const string Id = "brasalin.repo.chubbybazooka";
public static Plugin Instance;
public static bool SelfTest;
/// <summary>
/// Test-spawn settings, plus the unscaled time before which another spawn is refused.
/// </summary>
ConfigEntry<bool> spawnEnabled; ConfigEntry<KeyCode> spawnKey; float nextSpawn;
public static ConfigEntry<int> ShopPrice, StartingAmmo, BlastMaxDamage;
public static ConfigEntry<float> SpawnCooldown, BlastRadius, MinimumDamageFraction;
public static ConfigEntry<bool> DamageFalloff, BlastLineOfSight, DiagnosticLog;
public static ConfigEntry<bool> EnableFriendlyFire, AllowSelfDamage;
public static ConfigEntry<int> PlayerMaxDamage;
public static ConfigEntry<float> PlayerDamageRadius;
    void Awake()
    {
        // Self-test mode is chosen by a command-line flag.
        Instance = this; SelfTest = Array.IndexOf(Environment.GetCommandLineArgs(), "--bazooka-selftest")>=0;
        ShopPrice = Config.Bind("Shop", "Price", 5000, new ConfigDescription("Starting price in dollars; vanilla shop rounds UP to thousands. Host config; restart after changing.", new AcceptableValueRange<int>(1000, 100000)));
        StartingAmmo = Config.Bind("Ammo", "StartingRockets", 6, new ConfigDescription("Normal bazooka capacity/starting rockets. Native charging station refills it. Host config is synchronized per item; restart after changing.", new AcceptableValueRange<int>(1, 12)));
        spawnEnabled = Config.Bind("Testing", "EnableInfiniteAmmoSpawn", false, "Enable F7 infinite-ammo TEST bazooka spawning. Host/singleplayer only; missions and truck lobby.");
        spawnKey = Config.Bind("Testing", "InfiniteAmmoSpawnKey", KeyCode.F7, "Test spawn key. Old V0.2 F6 settings do not enable this feature.");
        SpawnCooldown = Config.Bind("Testing", "SpawnCooldownSeconds", 3.0f, new ConfigDescription("Minimum time between TEST bazooka spawns.", new AcceptableValueRange<float>(1.0f,30.0f)));
        BlastRadius = Config.Bind("Damage", "Radius", 3f, new ConfigDescription("Enemy blast radius in metres. Host configuration is authoritative.", new AcceptableValueRange<float>(0.5f,10f)));
        BlastMaxDamage = Config.Bind("Damage", "MaxDamage", 120, new ConfigDescription("Enemy damage at the centre; vanilla resistance still applies.", new AcceptableValueRange<int>(1,500)));
        DamageFalloff = Config.Bind("Damage", "DistanceFalloff", true, "Reduce enemy damage linearly with distance.");
        BlastLineOfSight = Config.Bind("Damage", "RequireLineOfSight", true, "World geometry and physical objects block blast damage.");
        MinimumDamageFraction = Config.Bind("Damage", "MinimumDamageFraction", 0.25f, new ConfigDescription("Damage fraction at the edge when falloff is enabled.", new AcceptableValueRange<float>(0f,1f)));
        EnableFriendlyFire = Config.Bind("FriendlyFire", "EnableFriendlyFire", false, "Allow bazooka blasts to damage players. Only the host setting is used.");
        AllowSelfDamage = Config.Bind("FriendlyFire", "AllowSelfDamage", false, "Allow the firing player to take blast damage. Host only.");
        PlayerMaxDamage = Config.Bind("FriendlyFire", "PlayerMaxDamage", 60, new ConfigDescription("Player damage at centre, falling linearly to zero at radius. Host only.", new AcceptableValueRange<int>(1,500)));
        PlayerDamageRadius = Config.Bind("FriendlyFire", "PlayerDamageRadius", 3f, new ConfigDescription("Player blast radius in metres; world cover always blocks it. Host only.", new AcceptableValueRange<float>(0.5f,10f)));
        DiagnosticLog = Config.Bind("Testing", "DiagnosticLog", false, "Log launches, impacts and enemy damage for testing.");
        // Applies the patch classes below, including the RunManager hook, before anything else in
        // Awake runs.
        new Harmony(Id).PatchAll(typeof(Plugin).Assembly);
        // In self-test mode the prefabs are built at once; in normal play they wait for
        // RunManager.
        try { if (SelfTest){ PrefabFactory.Register(); RuntimeChecks.Run(); } else Logger.LogInfo("Bazooka 0.3.0 ready; waiting for the real RunManager scene before constructing persistent prefabs."); }
        catch (Exception e){ Logger.LogError(e); if (SelfTest){ try { RuntimeChecks.Fail(e); } finally { Environment.Exit(1); } } }
        // A passing self-test exits with code 0 here, so the game never starts in that mode.
        if (SelfTest) Environment.Exit(0);
    }
    public void HandleInput()
    {
        // Called every frame by BazookaRuntime.Update.
        if (SelfTest || !spawnEnabled.Value || !Input.GetKeyDown(spawnKey.Value)) return; TrySpawnTest();
    }
    public bool TrySpawnTest()
    {
        if(!spawnEnabled.Value) return false;
        if(!SemiFunc.IsMasterClientOrSingleplayer()){Logger.LogWarning("F7 test spawn refused: only the host can spawn this item."); return false;}
        // Needs a generated level or lobby, no active text input and an elapsed cooldown.
        if(!RunManager.instance||!GameManager.instance||!LevelGenerator.Instance||!LevelGenerator.Instance.Generated||(!SemiFunc.RunIsLevel()&&!SemiFunc.RunIsLobby())||!SemiFunc.NoTextInputsActive()||Time.unscaledTime<nextSpawn) return false;
        if(!PlayerAvatar.instance||!Camera.main||PrefabFactory.TestItem==null) return false;
        // The cooldown starts before the spawn, so a failed spawn still waits the full time, which
        // is 3 s by default.
        nextSpawn = Time.unscaledTime + SpawnCooldown.Value;
        // Places the item 1.4 m in front of the camera, facing the way the camera looks.
        Vector3 p = Camera.main.transform.position + Camera.main.transform.forward*1.4f;
        GameObject g = REPOLib.Modules.Items.SpawnItem(PrefabFactory.TestItem, p, Quaternion.LookRotation(Camera.main.transform.forward,Vector3.up));
        Logger.LogInfo(g?"BAZOOKA_TEST_SPAWN: infinite ammo; host spawned one TEST bazooka.":"Bazooka test spawn failed; inspect REPOLib log.");
        // The UnityEngine.Object conversion to bool gives true only when an item was spawned.
        return g;
    }
    /// <summary>
    /// Uses Instance, so it works only after Awake has run.
    /// </summary>
    public static void Log(string value) => Instance.Logger.LogInfo(value);
}

[HarmonyPatch(typeof(RunManager), "Awake")] static class GameRuntimeReady
{
    [HarmonyPostfix]
    static void Postfix()
    {
        // The Instance check keeps a repeated RunManager.Awake from making a second runtime
        // object.
        if (Plugin.SelfTest || BazookaRuntime.Instance) return;
        GameObject runtime = new GameObject("ChubbyBazooka_Runtime");
        UnityEngine.Object.DontDestroyOnLoad(runtime);
        runtime.AddComponent<BazookaRuntime>();
        PrefabFactory.Register();
    }
}

public sealed class BazookaRuntime : MonoBehaviour
{
    public static BazookaRuntime Instance;
    /// <summary>
    /// AddComponent runs Awake at once, so Instance is set before the postfix returns.
    /// </summary>
    void Awake() => Instance = this;
    void Update() => Plugin.Instance.HandleInput();
}

[HarmonyPatch(typeof(ItemToggle), "ToggleItemRPC")] static class HeldInteractionPermission
{
    [HarmonyPrefix]
    static bool Prefix(ItemToggle __instance, int player, PhotonMessageInfo _info)
    {
        // Non-bazooka items, singleplayer and non-host clients run the original unchanged.
        if (!__instance.GetComponent<BazookaBehaviour>() || !SemiFunc.IsMultiplayer() || !SemiFunc.IsMasterClientOrSingleplayer()) return true;
        // A message with no sender is dropped.
        if (_info.Sender == null) return false;
        PhysGrabObject grab = __instance.GetComponent<PhysGrabObject>();
        foreach (PhysGrabber grabber in grab.playerGrabbing)
        {
            if (!grabber || !grabber.playerAvatar) continue;
            PhotonView view = grabber.playerAvatar.GetComponent<PhotonView>();
            // The toggle is accepted only if the player ID in the RPC belongs to a grabbing
            // player's view and the sender owns that view.
            if (view && view.ViewID == player && view.OwnerActorNr == _info.Sender.ActorNumber) return true;
        }
        return false;
    }
}

[HarmonyPatch(typeof(StatsManager), "RunStartStats")] static class StatsRegistration
{
    /// <summary>
    /// Registers the prefabs before the run's stats are set up.
    /// </summary>
    [HarmonyPrefix]
    static void Prefix() => PrefabFactory.Register();

    /// <summary>
    /// Priority.Last makes this postfix run after the others, so the log reflects the final
    /// dictionary.
    /// </summary>
    [HarmonyPostfix, HarmonyPriority(Priority.Last)]
    static void Postfix(StatsManager __instance)
    {
        if (PrefabFactory.Item && __instance.itemDictionary.ContainsKey(PrefabFactory.Item.name))
            Plugin.Log("BAZOOKA_STATS_REGISTERED: " + PrefabFactory.Item.name);
    }
}

[HarmonyPatch(typeof(ItemGun), "Shoot")] static class FirePermission
{
    [HarmonyPrefix]
    static bool Prefix(ItemGun __instance, ref bool __result)
    {
        BazookaBehaviour bazooka = __instance.GetComponent<BazookaBehaviour>();
        if (!bazooka || bazooka.AllowShot()) return true;
        // Shoot reports false and the original is skipped.
        __result = false;
        return false;
    }
}

[HarmonyPatch(typeof(ItemGun), "ShootRPC")] static class RocketInsteadOfBullet
{
    [HarmonyPrefix]
    static bool Prefix(ItemGun __instance, PhotonMessageInfo _info)
    {
        BazookaBehaviour bazooka = __instance.GetComponent<BazookaBehaviour>();
        if (!bazooka) return true;
        // The bullet ShootRPC is always skipped for a bazooka; a rocket is received only when the
        // message passes SemiFunc.MasterOnlyRPC and this instance is the host.
        if (SemiFunc.MasterOnlyRPC(_info) && SemiFunc.IsMasterClientOrSingleplayer()) bazooka.ReceiveShot();
        return false;
    }
}
}
