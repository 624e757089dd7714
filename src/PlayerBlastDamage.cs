/*
 * Turns a blast centre into player damage on the host. Apply gathers colliders in a sphere and
 * maps each to its PlayerAvatar through Resolve. It drops ineligible or covered players and keeps
 * the nearest visible distance for each player. It then converts that distance to damage through
 * Calculate and calls HurtOther once per player. Visible lets rays pass through the launcher's own
 * colliders and through player or blast-target colliders, so only other geometry gives cover.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RepoBazooka
{
    public static class PlayerBlastDamage
    {
        /// <summary>
        /// Private avatar fields, read through reflection for every candidate so that disabled or
        /// dead players are skipped.
        /// </summary>
        private static readonly FieldInfo disabled = AccessTools.Field(typeof(PlayerAvatar), "isDisabled");
        private static readonly FieldInfo dead = AccessTools.Field(typeof(PlayerAvatar), "deadSet");

        private sealed class Target
        {
            public PlayerAvatar Avatar;
            /// <summary>
            /// Starts at infinity, so the first visible collider of a player always sets it.
            /// </summary>
            public float Distance = float.PositiveInfinity;
        }

        /// <summary>
        /// Checks the collider's parents for an avatar first, then for a tumble or controller that
        /// points back to one, and returns null if none is found.
        /// </summary>
        public static PlayerAvatar Resolve(Collider collider)
        {
            PlayerAvatar avatar = collider.GetComponentInParent<PlayerAvatar>();
            if (avatar) return avatar;
            PlayerTumble tumble = collider.GetComponentInParent<PlayerTumble>();
            if (tumble) return tumble.playerAvatar;
            PlayerController controller = collider.GetComponentInParent<PlayerController>();
            return controller ? controller.playerAvatarScript : null;
        }

        public static int Calculate(float distance, float radius, int maximum)
            => BlastDamage.Calculate(distance, radius, maximum, true, 0f);

        private static bool Visible(Vector3 centre, Vector3 point, Transform launcher)
        {
            Vector3 offset = point - centre;
            // A point at the centre itself has no direction to cast along, so it counts as
            // visible.
            if (offset.sqrMagnitude < 0.000001f) return true;
            foreach (RaycastHit hit in Physics.RaycastAll(centre, offset.normalized, offset.magnitude,
                SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore))
            {
                if (launcher && hit.collider.transform.IsChildOf(launcher)) continue;
                // Any hit that is neither a player nor accepted by BlastDamage.Resolve blocks the
                // blast.
                if (!Resolve(hit.collider) && !BlastDamage.Resolve(hit.collider)) return false;
            }
            return true;
        }

        public static int Apply(Vector3 centre, Transform launcher, PlayerAvatar shooter)
        {
            if (!SemiFunc.IsMasterClientOrSingleplayer() || !Plugin.EnableFriendlyFire.Value) return 0;
            // Fail closed if a damage-initiating rocket somehow lacks live owner identity.
            if (!shooter && !Plugin.AllowSelfDamage.Value) return 0;
            float radius = Plugin.PlayerDamageRadius.Value;
            int dispatched = 0;
            var targets = new Dictionary<PlayerAvatar, Target>();
            // Every layer is searched and triggers are included, so a player with several
            // colliders shows up here several times.
            foreach (Collider collider in Physics.OverlapSphere(centre, radius, Physics.AllLayers,
                QueryTriggerInteraction.Collide))
            {
                if (launcher && collider.transform.IsChildOf(launcher)) continue;
                PlayerAvatar avatar = Resolve(collider);
                if (!avatar || !avatar.playerHealth || !avatar.gameObject.activeInHierarchy ||
                    (bool)disabled.GetValue(avatar) || (bool)dead.GetValue(avatar) ||
                    (avatar == shooter && !Plugin.AllowSelfDamage.Value)) continue;
                Vector3 point = collider.ClosestPoint(centre);
                float distance = Vector3.Distance(centre, point);
                if (!Visible(centre, point, launcher)) continue;
                // Keyed by avatar, so several colliders of one player merge into one entry that
                // holds the smallest distance; colliders 0.8 m and 0.9 m away leave 0.8 m.
                if (!targets.TryGetValue(avatar, out Target target))
                {
                    target = new Target { Avatar = avatar };
                    targets.Add(avatar, target);
                }
                if (distance < target.Distance) target.Distance = distance;
            }
            foreach (Target target in targets.Values)
            {
                int damage = Calculate(target.Distance, radius, Plugin.PlayerMaxDamage.Value);
                // Damage is zero at or past the radius edge and for a NaN distance, so those
                // players are skipped and not counted in the result.
                if (damage <= 0) continue;
                // The target's own position is passed as the hurt position, and the return value
                // counts only the players actually hurt.
                target.Avatar.playerHealth.HurtOther(damage, target.Avatar.transform.position, false);
                dispatched++;
                if (Plugin.DiagnosticLog.Value)
                    Plugin.Log($"BAZOOKA_PLAYER_DAMAGE target={target.Avatar.name} requested={damage} distance={target.Distance:F2} native_owner_dispatch=true");
            }
            return dispatched;
        }
    }
}
