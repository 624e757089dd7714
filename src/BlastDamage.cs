/*
 * On the master, collects every collider within the configured radius, triggers included, maps
 * each to an EnemyHealth and optionally drops those with a blocked line from the centre. It keeps
 * the closest surviving point for each enemy, then calls Hurt once per enemy with Calculate's
 * damage and returns how many enemies were hurt.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RepoBazooka;

/// <summary>
/// Authority-side explosion accounting. One blast contributes at most one hit to
/// any enemy, however many of its colliders are in range.
/// </summary>
public static class BlastDamage
{
    public static EnemyHealth Resolve(Collider collider)
    {
        // Colliders under a bomb thrower's head never take blast damage.
        if (collider.GetComponentInParent<EnemyBombThrowerHead>()) return null;
        // Next it tries the nearest EnemyHealth above, then the enemy behind an EnemyRigidbody,
        // then any EnemyHealth under an EnemyParent; it returns null if none matches.
        var health = collider.GetComponentInParent<EnemyHealth>();
        if (health) return health;
        var body = collider.GetComponentInParent<EnemyRigidbody>();
        if (body && body.enemy) return body.enemy.GetComponent<EnemyHealth>();
        var parent = collider.GetComponentInParent<EnemyParent>();
        return parent ? parent.GetComponentInChildren<EnemyHealth>() : null;
    }

    /// <summary>
    /// Non-finite distance, NaN or non-positive radius, negative distance, distance at or past the
    /// radius and non-positive maximum all give 0. Falloff scales linearly from full damage at the
    /// centre to the clamped minimum fraction at the edge: maximum 100, radius 5, distance 2,
    /// minimum 0.25 gives 1 - 0.75 × 0.4 = 0.7, so 70.
    /// </summary>
    public static int Calculate(float distance, float radius, int maximum,
        bool falloff, float minimum)
    {
        if (float.IsNaN(distance) || float.IsInfinity(distance) || float.IsNaN(radius) ||
            radius <= 0f || distance < 0f || distance >= radius || maximum <= 0) return 0;
        float scale = falloff ? Mathf.Lerp(1f, Mathf.Clamp01(minimum), distance / radius) : 1f;
        return Mathf.Max(0, Mathf.RoundToInt(maximum * scale));
    }

    public static int Apply(Vector3 centre, Transform launcher)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return 0;
        float radius = Plugin.BlastRadius.Value;
        int damaged = 0;
        var nearest = new Dictionary<EnemyHealth, Target>();
        var overlaps = Physics.OverlapSphere(centre, radius, Physics.AllLayers,
            QueryTriggerInteraction.Collide);
        foreach (var collider in overlaps)
        {
            var health = Resolve(collider);
            if (!health || !health.enabled || !health.gameObject.activeInHierarchy) continue;
            // For a centre inside the collider, ClosestPoint returns the centre itself, giving
            // distance 0 and full damage.
            var point = collider.ClosestPoint(centre);
            float distance = Vector3.Distance(centre, point);
            // Sight is tested per collider, so an enemy is hit if any one of its colliders is
            // visible.
            if (Plugin.BlastLineOfSight.Value &&
                !Visible(centre, point, health, launcher)) continue;
            if (!nearest.TryGetValue(health, out var target))
            {
                target = new Target { Health = health };
                nearest.Add(health, target);
            }
            if (distance < target.Distance) { target.Distance = distance; target.Point = point; }
        }
        foreach (var target in nearest.Values)
        {
            int damage = Calculate(target.Distance, radius,
                Plugin.BlastMaxDamage.Value, Plugin.DamageFalloff.Value,
                Plugin.MinimumDamageFraction.Value);
            if (damage <= 0) continue;
            var direction = (target.Point - centre).normalized;
            // A zero direction, from a centre inside the enemy, becomes straight up.
            if (direction == Vector3.zero) direction = Vector3.up;
            target.Health.Hurt(damage, direction);
            damaged++;
            if (Plugin.DiagnosticLog.Value)
                Plugin.Log($"BAZOOKA_ENEMY_DAMAGE target={target.Health.name} requested={damage} distance={target.Distance:F2}");
        }
        // This is the number of enemies hurt, not the total damage.
        return damaged;
    }

    private static bool Visible(Vector3 centre, Vector3 point, EnemyHealth target,
        Transform launcher)
    {
        var delta = point - centre;
        // Points within 5 cm of the centre count as visible without a raycast.
        if (delta.sqrMagnitude < .0025f) return true;
        // Any single hit on the vision-obstruction layers blocks the blast unless it is exempt
        // below.
        foreach (var hit in Physics.RaycastAll(centre, delta.normalized,
                     delta.magnitude, SemiFunc.LayerMaskGetVisionObstruct(),
                     QueryTriggerInteraction.Ignore))
        {
            // The launcher, players and enemy colliders never block the blast.
            if (launcher && hit.collider.transform.IsChildOf(launcher)) continue;
            if (hit.collider.GetComponentInParent<PlayerAvatar>()) continue;
            if (Resolve(hit.collider)) continue;
            return false;
        }
        return true;
    }

    private sealed class Target
    {
        public EnemyHealth Health;
        public Vector3 Point;
        /// <summary>
        /// It starts infinite, so the first collider seen for an enemy always sets the point.
        /// </summary>
        public float Distance = float.PositiveInfinity;
    }
}
