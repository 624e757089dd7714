using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace RepoBazooka;

/// <summary>
/// Sets the battery's bar capacity from the host, either the configured starting
/// ammo or a full load for infinite-ammo items.
/// </summary>
public sealed class AmmoPolicy : MonoBehaviour
{
    public void Initialize()
    {
        // Only the host decides capacity; every other client waits for the buffered RPC.
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        int capacity = GetComponent<BazookaBehaviour>().InfiniteAmmo
            ? 6
            : Plugin.StartingAmmo.Value;
        // AllBuffered lets clients joining later get the capacity too.
        if (SemiFunc.IsMultiplayer())
            GetComponent<PhotonView>().RPC("BazookaCapacityRPC", RpcTarget.AllBuffered, capacity);
        else BazookaCapacityRPC(capacity);
    }

    [PunRPC]
    public void BazookaCapacityRPC(int capacity, PhotonMessageInfo info = default)
    {
        // Only the master may set capacity, and values outside 1..12 are dropped; 6 gives the full
        // load used for infinite-ammo items.
        if (!SemiFunc.MasterOnlyRPC(info) || capacity < 1 || capacity > 12) return;
        var battery = GetComponent<ItemBattery>();
        battery.batteryBars = capacity;
        // Scale the displayed bar count to the new capacity; it is kept in four
        // private fields.
        int bars = Mathf.RoundToInt(battery.batteryLife * capacity / 100f);
        foreach (var name in new[]
        { "batteryLifeInt", "currentBars", "batteryLifeCountBars", "batteryLifeCountBarsPrev" })
            AccessTools.Field(typeof(ItemBattery), name).SetValue(battery, bars);
    }
}

// Apply the capacity once the battery has started.
[HarmonyPatch(typeof(ItemBattery), "Start")]
internal static class InitializeAmmoCapacity
{
    [HarmonyPostfix]
    private static void Postfix(ItemBattery __instance)
    {
        var policy = __instance.GetComponent<AmmoPolicy>();
        if (policy) policy.Initialize();
    }
}

[HarmonyPatch(typeof(ItemBattery), "RemoveFullBar")]
internal static class TestAmmoOnly
{
    [HarmonyPrefix]
    private static bool Prefix(ItemBattery __instance)
    {
        var bazooka = __instance.GetComponent<BazookaBehaviour>();
        // Returning false skips the bar removal, so an infinite-ammo bazooka never uses up charge.
        return !bazooka || !bazooka.InfiniteAmmo;
    }
}

[HarmonyPatch(typeof(ItemAttributes), "OnDestroy")]
internal static class PreserveSharedBazookaIcon
{
    // Skip the attribute cleanup for the bazooka so its shared runtime icon
    // survives for later shop icons.
    [HarmonyPrefix]
    private static bool Prefix(ItemAttributes __instance)
        => !__instance.GetComponent<BazookaBehaviour>();
}
