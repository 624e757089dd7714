/*
 * Self-test for player blast damage, run with a check callback that receives each result and its
 * label. It first checks the config defaults and the damage curve. It then replaces the Awake
 * methods of PlayerAvatar and PlayerHealth with Skip and HurtOther with Dispatch, builds a
 * two-collider player fixture, and calls Apply under a series of config states. The steps depend
 * on their order, because friendly fire and self damage are switched between checks and the host
 * check is swapped to Deny and back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RepoBazooka
{
    public static class PlayerDamageChecks
    {
        /// <summary>
        /// Holds the last damage requested per health component, and calls holds the total number
        /// of HurtOther calls; both are reset before the dispatch checks.
        /// </summary>
        static readonly Dictionary<PlayerHealth, int> requests = new Dictionary<PlayerHealth, int>();
        static int calls;
        /// <summary>
        /// Returning false from a prefix skips the original method, which here is the Awake of the
        /// fixture's player components.
        /// </summary>
        static bool Skip() => false;
        /// <summary>
        /// Records the request and skips the real HurtOther, and throws if the hurt position is not
        /// the target's own position.
        /// </summary>
        static bool Dispatch(PlayerHealth __instance, int damage, Vector3 hurtPosition)
        {
            requests[__instance] = damage; calls++;
            if (hurtPosition != __instance.transform.position) throw new Exception("Player RPC must receive target-position snapshot");
            return false;
        }
        /// <summary>
        /// Makes the patched host check return false and skips the original.
        /// </summary>
        static bool Deny(ref bool __result) { __result = false; return false; }

        public static void Run(Action<bool,string> check, Harmony harmony, BazookaBehaviour launcher)
        {
            check(!Plugin.EnableFriendlyFire.Value && !Plugin.AllowSelfDamage.Value, "Friendly fire and self damage default OFF");
            check(Plugin.PlayerMaxDamage.Value==60 && Plugin.PlayerDamageRadius.Value==3f, "Host player damage defaults: 60 HP / 3 m");
            check(PlayerBlastDamage.Calculate(0,3,60)==60 && PlayerBlastDamage.Calculate(1.5f,3,60)==30, "Player damage falls linearly from 60 to 30 at half radius");
            check(PlayerBlastDamage.Calculate(3,3,60)==0 && PlayerBlastDamage.Calculate(float.NaN,3,60)==0, "Player radius edge and invalid distance dispatch no damage");
            harmony.Patch(AccessTools.Method(typeof(PlayerAvatar),"Awake"), prefix:new HarmonyMethod(typeof(PlayerDamageChecks),"Skip"));
            harmony.Patch(AccessTools.Method(typeof(PlayerHealth),"Awake"), prefix:new HarmonyMethod(typeof(PlayerDamageChecks),"Skip"));
            harmony.Patch(AccessTools.Method(typeof(PlayerHealth),"HurtOther"), prefix:new HarmonyMethod(typeof(PlayerDamageChecks),"Dispatch"));
            // Placed far from other geometry; colliders are added while the object is inactive,
            // and SyncTransforms after activation lets the next physics queries see them.
            GameObject go = new GameObject("PlayerDispatchFixture"); go.SetActive(false); go.transform.position = new Vector3(500,500,500);
            PlayerAvatar avatar = go.AddComponent<PlayerAvatar>(); avatar.playerHealth = go.AddComponent<PlayerHealth>();
            SphereCollider c = go.AddComponent<SphereCollider>(); c.radius = .2f;
            // A second, smaller collider on a child, so the sphere query finds the same player
            // twice.
            GameObject child = new GameObject("SecondPlayerCollider"); child.transform.SetParent(go.transform,false);
            child.AddComponent<SphereCollider>().radius = .1f;
            go.SetActive(true); Physics.SyncTransforms();
            // One metre to the left of the player, well inside the 3 m radius.
            Vector3 source = go.transform.position - Vector3.right;
            check(PlayerBlastDamage.Resolve(c)==avatar, "Avatar collider resolves to native player identity");
            // A separate, inactive avatar, used only as a shooter identity distinct from the
            // target.
            GameObject firer = new GameObject("ShooterFixture"); firer.SetActive(false);
            PlayerAvatar firingAvatar = firer.AddComponent<PlayerAvatar>();
            calls=0; requests.Clear();
            check(PlayerBlastDamage.Apply(source,launcher.transform,firingAvatar)==0 && calls==0, "Disabled friendly fire dispatches no player health calls");
            Plugin.EnableFriendlyFire.Value=true;
            check(PlayerBlastDamage.Apply(source,launcher.transform,null)==0, "Missing shooter identity fails closed when self damage is disabled");
            // The nearest point lies on the 0.2 m collider, 0.8 m from the source, so damage is 60
            // × (1 − 0.8 / 3) = 44, and it is sent once.
            check(PlayerBlastDamage.Apply(source,launcher.transform,firingAvatar)==1 && calls==1 && requests[avatar.playerHealth]==44, "Two player colliders dispatch once, with falloff and target-position snapshot");
            int beforeSelf = calls;
            check(PlayerBlastDamage.Apply(source,launcher.transform,avatar)==0 && calls==beforeSelf, "Firing player excluded while self damage is OFF");
            Plugin.AllowSelfDamage.Value=true;
            check(PlayerBlastDamage.Apply(source,launcher.transform,avatar)==1 && calls==beforeSelf+1, "Self damage can be explicitly enabled by host");
            Plugin.AllowSelfDamage.Value=false;
            // A thin cube halfway between the source and the player, acting as cover.
            GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube); wall.transform.position = avatar.transform.position - Vector3.right*.5f; wall.transform.localScale=new Vector3(.1f,2,2); Physics.SyncTransforms();
            check(PlayerBlastDamage.Apply(source,launcher.transform,firingAvatar)==0, "World cover blocks player blast even when enemy LOS config is disabled");
            UnityEngine.Object.DestroyImmediate(wall); Physics.SyncTransforms();
            // The source is moved 10 m further away, to 11 m from the player.
            check(PlayerBlastDamage.Apply(source-Vector3.right*10,launcher.transform,firingAvatar)==0, "Player outside configured radius receives no request");
            beforeSelf=calls;
            Rocket rocket = launcher.TrackRocket(7001,source,Vector3.right,true); rocket.Shooter=firingAvatar;
            // The same rocket id hits twice, and only one HurtOther call may follow.
            launcher.Impact(7001,source,true); launcher.Impact(7001,source,true); check(calls==beforeSelf+1, "Duplicate rocket impact dispatches player damage only once");
            MethodInfo hostCheck = AccessTools.Method(typeof(SemiFunc),"IsMasterClientOrSingleplayer");
            // Removes this Harmony instance's prefixes from the host check before installing Deny,
            // and does so again below before reinstalling RuntimeChecks.True.
            harmony.Unpatch(hostCheck,HarmonyPatchType.Prefix,harmony.Id); harmony.Patch(hostCheck, prefix:new HarmonyMethod(typeof(PlayerDamageChecks),"Deny"));
            beforeSelf=calls;
            check(PlayerBlastDamage.Apply(source,launcher.transform,firingAvatar)==0 && calls==beforeSelf, "Non-host cannot calculate or dispatch player damage regardless of config");
            harmony.Unpatch(hostCheck,HarmonyPatchType.Prefix,harmony.Id); harmony.Patch(hostCheck, prefix:new HarmonyMethod(typeof(RuntimeChecks),"True"));
            // Restores both friendly-fire settings to their defaults for later checks.
            Plugin.EnableFriendlyFire.Value=false; Plugin.AllowSelfDamage.Value=false;
            harmony.Unpatch(AccessTools.Method(typeof(PlayerHealth),"HurtOther"), HarmonyPatchType.Prefix, harmony.Id);
            UnityEngine.Object.DestroyImmediate(go);
            UnityEngine.Object.DestroyImmediate(firer);
        }
    }
}
