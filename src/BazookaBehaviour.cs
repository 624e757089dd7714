/*
 * Handles a launcher's shots. On the master or in single player, ReceiveShot spends a bar, applies
 * recoil, numbers the shot and broadcasts BazookaLaunchRPC, which each client runs to spawn a
 * local Rocket stored by that id. Only the master's rockets test for hits through FindHit. When
 * one hits or expires, Impact applies enemy and player blast damage once and broadcasts
 * BazookaImpactRPC, which removes that rocket on every client and plays the blast for explosions.
 * FindHit and ContactAtOverlap turn sphere casts and overlaps into a surface point and normal,
 * skipping the launcher and whoever holds it.
 */
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace RepoBazooka;

/// <summary>
/// Every networked mutation originates on the master; other clients receive
/// the same rocket by shot id.
/// </summary>
[DefaultExecutionOrder(-50)]
public sealed class BazookaBehaviour : MonoBehaviour
{
    /// <summary>
    /// One gate per launcher, so each item keeps its own cooldown.
    /// </summary>
    private readonly FireGate gate = new();
    /// <summary>
    /// Entries stay until BazookaImpactRPC, Forget or OnDestroy removes them; Impact ignores any id
    /// missing here.
    /// </summary>
    private readonly Dictionary<int, Rocket> rockets = new();
    /// <summary>
    /// One probe is shared by all launchers, created on first need and kept across scene loads.
    /// </summary>
    private static SphereCollider overlapProbe;
    private void Awake()
    {
        var body = GetComponent<Rigidbody>();
        // Use a 3.2 kg item from the first simulation step.
        body.mass = 3.2f;
        GetComponent<PhysGrabObject>().massOriginal = 3.2f;
    }

    /// <summary>Checks holder, equip state, battery and cooldown.</summary>
    public bool AllowShot()
    {
        bool held = GetComponent<PhysGrabObject>().playerGrabbing.Count > 0;
        // Without an ItemEquippable component, the item counts as not equipped.
        bool equipped = GetComponent<ItemEquippable>() && GetComponent<ItemEquippable>().IsEquipped();
        var battery = GetComponent<ItemBattery>();
        // The gate gets batteryBars as capacity, so with 6 bars it needs battery life of at least
        // 100/6 minus 0.01: 16.66 passes. The cooldown only advances when every check passes.
        return gate.TryFire(Time.time, SemiFunc.IsMasterClientOrSingleplayer(),
            held, equipped, battery.batteryLife, battery.batteryBars);
    }

    public bool InfiniteAmmo;
    private int sequence;

    public void ReceiveShot()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        var gun = GetComponent<ItemGun>();
        var muzzle = gun.gunMuzzle;

        // For infinite-ammo items, AmmoPolicy's RemoveFullBar prefix also blocks this call.
        if (!InfiniteAmmo) GetComponent<ItemBattery>().RemoveFullBar(1);
        var body = GetComponent<Rigidbody>();
        // The impulse is applied at the muzzle rather than at the centre of mass, so recoil also
        // twists the item.
        body.AddForceAtPosition(-muzzle.forward * gun.gunRecoilForce,
            muzzle.position, ForceMode.Impulse);

        // Pre-increment makes the first id 1, and ids only grow.
        int id = ++sequence;
        if (Plugin.DiagnosticLog.Value)
            Plugin.Log($"BAZOOKA_SHOT id={id} test={InfiniteAmmo} ammo={GetComponent<ItemBattery>().batteryLife} origin={muzzle.position} forward={muzzle.forward}");
        // The rocket must be in the dictionary before the blocked-path check below, since Impact
        // returns early for an unknown id.
        if (SemiFunc.IsMultiplayer())
            GetComponent<PhotonView>().RPC("BazookaLaunchRPC", RpcTarget.All,
                id, muzzle.position, muzzle.forward);
        else BazookaLaunchRPC(id, muzzle.position, muzzle.forward);
        // Detonate at once if something blocks the way from the body to the muzzle.
        if (FindHit(transform.position, muzzle.position - transform.position,
                out var initialHit))
            Impact(id, initialHit.point + initialHit.normal * .03f, true);
    }

    [PunRPC]
    public void BazookaLaunchRPC(int id, Vector3 position, Vector3 direction,
        PhotonMessageInfo info = default)
    {
        // A repeated id is ignored, so one shot never spawns two rockets here.
        if (!SemiFunc.MasterOnlyRPC(info) || rockets.ContainsKey(id)) return;
        // The local counter stays at least as high as any id received, so ids issued later from
        // this instance don't reuse one in flight.
        sequence = System.Math.Max(sequence, id);
        TrackRocket(id, position, direction,
            SemiFunc.IsMasterClientOrSingleplayer());
        WeaponVfx.Muzzle(position, direction);
        Assets.Play("launch", position);
        if (Camera.main) SemiFunc.CameraShakeImpactDistance(position,
            2.5f, .1f, 2f, 9f);
    }

    /// <summary>
    /// Picks the grabber whose avatar's PhotonView id matches ItemToggle's private toggler id.
    /// Otherwise it takes the first grabber with an avatar, or null when no one holds the item.
    /// </summary>
    private PlayerAvatar ShotOwner()
    {
        var grabbers = GetComponent<PhysGrabObject>().playerGrabbing;
        // Prefer the grabber who toggled the item, else any grabber.
        int id = (int)AccessTools.Field(typeof(ItemToggle), "playerTogglePhotonID")
            .GetValue(GetComponent<ItemToggle>());
        foreach (var grabber in grabbers)
        {
            if (grabber && grabber.playerAvatar)
            {
                var view = grabber.playerAvatar.GetComponent<PhotonView>();
                if (view && view.ViewID == id) return grabber.playerAvatar;
            }
        }
        foreach (var grabber in grabbers)
            if (grabber && grabber.playerAvatar) return grabber.playerAvatar;
        return null;
    }

    /// <summary>Spawns and returns the local rocket.</summary>
    internal Rocket TrackRocket(int id, Vector3 position, Vector3 direction,
        bool authority)
    {
        var rocket = Rocket.Create(this, id, position, direction, authority);
        // Only the authority needs a shooter, because only it applies player damage.
        rocket.Shooter = authority ? ShotOwner() : null;
        // The indexer overwrites any rocket already stored under this id.
        rockets[id] = rocket;
        return rocket;
    }

    internal int ActiveRockets => rockets.Count;

    /// <summary>
    /// Sweeps a 6 cm sphere along travel and keeps the nearest non-ignored hit; ties keep the first
    /// found. If the sweep finds nothing, a 5.5 cm overlap at the start takes the first non-ignored
    /// collider, not the nearest. It returns false with closest left default when neither finds
    /// anything.
    /// </summary>
    public bool FindHit(Vector3 start, Vector3 travel, out RaycastHit closest)
    {
        closest = default;
        float best = float.PositiveInfinity;
        bool found = false;
        // All layers, triggers ignored.
        var hits = Physics.SphereCastAll(start, .06f, travel.normalized,
            travel.magnitude, Physics.AllLayers, QueryTriggerInteraction.Ignore);
        foreach (var hit in hits)
        {
            if (IgnoreCollider(hit.collider) || hit.distance >= best) continue;
            closest = hit; best = hit.distance; found = true;
            // A distance-zero start overlap has no usable hit point, so the
            // contact is computed from the collider instead.
            if (hit.distance <= .0001f)
            {
                if (Plugin.DiagnosticLog.Value)
                    Plugin.Log($"BAZOOKA_INITIAL_OVERLAP collider={hit.collider.name} raw={hit.point} start={start}");
                ContactAtOverlap(hit.collider, start, travel,
                    out var surface, out var normal);
                closest.point = surface; closest.normal = normal;
            }
        }
        if (!found)
        {
            foreach (var collider in Physics.OverlapSphere(start, .055f, Physics.AllLayers,
                         QueryTriggerInteraction.Ignore))
            {
                if (IgnoreCollider(collider)) continue;
                ContactAtOverlap(collider, start, travel, out var surface, out var normal);
                closest.point = surface; closest.normal = normal; found = true; break;
            }
        }
        return found;
    }

    private bool IgnoreCollider(Collider collider)
    {
        // Because && binds tighter than ||, a collider is skipped if it belongs to the launcher, a
        // holder's avatar, the local player's controller while a local player holds the item, or a
        // holder's own grabber. With no holder, only the launcher's own colliders are skipped.
        if (collider.transform.IsChildOf(transform)) return true;
        var owner = collider.GetComponentInParent<PlayerAvatar>();
        var controller = collider.GetComponentInParent<PlayerController>();
        foreach (var grabber in GetComponent<PhysGrabObject>().playerGrabbing)
        {
            if (!grabber) continue;
            if (owner && grabber.playerAvatar == owner ||
                controller && grabber.isLocal &&
                controller == PlayerController.instance ||
                collider.GetComponentInParent<PhysGrabber>() == grabber)
                return true;
        }
        return false;
    }

    private static void ContactAtOverlap(Collider collider, Vector3 start,
        Vector3 travel, out Vector3 point, out Vector3 normal)
    {
        if (!overlapProbe)
        {
            var probe = new GameObject("Bazooka_QuerySphere");
            Object.DontDestroyOnLoad(probe);
            overlapProbe = probe.AddComponent<SphereCollider>();
            overlapProbe.radius = .06f;
            // The probe is disabled, so it takes no part in the simulation and only supplies the
            // shape passed to ComputePenetration.
            overlapProbe.enabled = false;
        }
        // Project the start onto the surface of the identified collider.
        if (Physics.ComputePenetration(overlapProbe, start, Quaternion.identity,
                collider, collider.transform.position, collider.transform.rotation,
                out normal, out float depth))
        {
            // Depth 0.1 moves the point 0.04 along the normal, onto the surface; depth 0.04 leaves
            // the sphere's centre outside, so the point stays at start.
            point = start + normal * Mathf.Max(0f, depth - .06f);
        }
        else
        {
            // The normal points from the surface to start, or against travel when start lies
            // within 1 mm of the surface.
            point = collider.ClosestPoint(start);
            normal = (start - point).sqrMagnitude > 1e-6f
                ? (start - point).normalized : -travel.normalized;
        }
    }

    /// <summary>Host-only shared impact and explosion-damage accounting.</summary>
    public void Impact(int id, Vector3 position, bool explode)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        if (!rockets.TryGetValue(id, out var rocket) || !rocket || rocket.Resolved)
            return;
        // Marking the rocket resolved makes each shot deal damage once, even when both the
        // blocked-path check and the rocket's own step report an impact.
        rocket.Resolved = true;
        // These counts are only used by the log line.
        int hit = explode ? BlastDamage.Apply(position, transform) : 0;
        int players = explode
            ? PlayerBlastDamage.Apply(position, transform, rocket.Shooter) : 0;
        if (Plugin.DiagnosticLog.Value)
            Plugin.Log($"BAZOOKA_IMPACT id={id} exploded={explode} enemies={hit} players={players} position={position}");
        if (SemiFunc.IsMultiplayer())
            GetComponent<PhotonView>().RPC("BazookaImpactRPC", RpcTarget.All,
                id, position, explode);
        else BazookaImpactRPC(id, position, explode);
    }

    [PunRPC]
    public void BazookaImpactRPC(int id, Vector3 position, bool explode,
        PhotonMessageInfo info = default)
    {
        if (!SemiFunc.MasterOnlyRPC(info)) return;
        if (!rockets.TryGetValue(id, out var rocket)) return;
        // The dictionary entry is removed even if the rocket object is already gone, so no stale
        // id lingers.
        if (rocket)
        {
            rocket.GetComponent<RocketTrail>().Release();
            Object.Destroy(rocket.gameObject);
        }
        rockets.Remove(id);
        // Range-end impacts with explode false remove the rocket without a blast.
        if (explode) Effects.Blast(position);
    }

    /// <summary>
    /// Non-authority rockets call this when they outlive Lifetime plus one second without an impact
    /// RPC.
    /// </summary>
    public void Forget(int id) => rockets.Remove(id);
    private void OnDestroy()
    {
        // Rockets in flight are destroyed with their launcher; Rocket.Step also destroys itself
        // once Owner is gone.
        foreach (var rocket in rockets.Values)
            if (rocket) Object.Destroy(rocket.gameObject);
        rockets.Clear();
    }
}
