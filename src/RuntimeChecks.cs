/*
 * Runs a self-test of the bazooka item inside a Unity batch process, writing one PASS line per
 * check to a report file and logging each one. Run first truncates the report, then runs its
 * checks in a fixed order: prefab and asset checks, FireGate logic, REPOLib registration, real
 * firing through Harmony-patched SemiFunc host queries, rocket flight and collision, ammo policy,
 * blast damage and player damage. Later steps depend on fixtures and patches set up earlier, such
 * as the inactive stats object, the reflection-wired battery and the grabbing player. The first
 * failed Check throws, so the report stops at the last passing check and the completion line is
 * never written.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.Events;

namespace RepoBazooka
{
    /// <summary>
    /// Executes every automatable check in a headless Unity batch process. A failed check aborts without printing the final pass marker.
    /// </summary>
    public static class RuntimeChecks
    {
        /// <summary>
        /// Count of successful checks, written into the final RESULT line.
        /// </summary>
        private static int passed;

        /// <summary>
        /// Evaluated on every access, so each append re-reads the command line. Uses the argument
        /// after "--bazooka-report" when one follows it. If the flag is missing or is the last
        /// argument, the report goes to runtime-checks.txt beside the plugin assembly.
        /// </summary>
        private static string ReportPath
        {
            get
            {
                string[] args = Environment.GetCommandLineArgs();
                int index = Array.IndexOf(args, "--bazooka-report");
                if (index < 0 || index + 1 >= args.Length) return Path.Combine(PluginDirectory(), "runtime-checks.txt");
                return args[index + 1];
            }
        }

        private static string PluginDirectory()
        {
            return Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
        }

        /// <summary>
        /// Throws before counting, so a failed check never gets a PASS line.
        /// </summary>
        private static void Check(bool condition, string name)
        {
            if (!condition) throw new Exception("CHECK FAILED: " + name);
            passed++;
            File.AppendAllText(ReportPath, "PASS: " + name + Environment.NewLine);
            Plugin.Log("SELFTEST PASS: " + name);
        }

        /// <summary>
        /// Appends the full exception text to the same report file that Check writes to.
        /// </summary>
        public static void Fail(Exception exception)
        {
            File.AppendAllText(ReportPath, "FAIL: " + exception + Environment.NewLine);
        }

        /// <summary>
        /// Harmony prefix: assigning __result and returning false skips the patched method, so its
        /// caller always receives true.
        /// </summary>
        private static bool True(ref bool __result)
        {
            __result = true;
            return false;
        }

        /// <summary>
        /// Harmony prefix that skips the original method and makes it return false.
        /// </summary>
        private static bool False(ref bool __result)
        {
            __result = false;
            return false;
        }

        /// <summary>
        /// Parameterless Harmony prefix that returns false, so the patched Awake body never runs.
        /// </summary>
        private static bool SkipAwake()
        {
            return false;
        }

        public static void Run()
        {
            // WriteAllText replaces any earlier report. It must run before the first Check,
            // because every later write appends.
            File.WriteAllText(ReportPath,
                "Chubby Bazooka 0.3.0 - Unity batch runtime checks\n" +
                DateTime.UtcNow.ToString("o") + "\nApplication.version: " + Application.version + "; Unity: " + Application.unityVersion + "\n");
            Check(PrefabFactory.Prefab && PrefabFactory.Item, "Runtime prefab and Item created from installed game resources");
            Check(NetworkPrefabs.HasNetworkPrefab("Items/Item Chubby Bazooka V01"), "REPOLib network prefab registered with stable ID");
            GameObject prefab = PrefabFactory.Prefab;
            // Active itself but not active in the hierarchy, which means an inactive parent holds
            // the template.
            Check(prefab.activeSelf && !prefab.activeInHierarchy, "Template inactive in storage; spawned copies retain activeSelf");
            Check(prefab.GetComponent<ItemEquippable>() && prefab.GetComponent<ItemToggle>() && prefab.GetComponent<PhysGrabObject>() && prefab.GetComponent<PhotonView>(), "Vanilla inventory, interaction, physics and Photon components present");
            Check(prefab.GetComponentsInChildren<PhysGrabObjectCollider>(true).Length == 2, "Two grab-aware physical collider markers");
            Check(Math.Abs(prefab.GetComponent<NotValuableObject>().physAttributePreset.mass - 3.2f) < 0.001f, "Native NotValuableObject preset keeps bazooka mass at 3.2 kg");
            Check(prefab.GetComponent<ItemGun>().gunMuzzle.localPosition.z > 0.64f, "Muzzle clears barrel mesh");
            int triangles = 0;
            foreach (MeshFilter filter in prefab.transform.Find("bazooka_Visual").GetComponentsInChildren<MeshFilter>(true))
            {
                triangles += filter.sharedMesh.triangles.Length / 3;
                Check(filter.sharedMesh.vertexCount > 0, "Mesh loaded: " + filter.sharedMesh.name);
            }
            Check(triangles < 2000 && triangles > 100, "Low-poly bazooka triangle budget: " + triangles);
            Check(Assets.Clip("launch").samples > 1000 && Assets.Clip("impact").samples > 1000, "Both embedded PCM sound assets decoded");
            Check(prefab.GetComponent<ItemAttributes>().icon && prefab.GetComponent<ItemEquippable>().ItemIcon == Assets.ItemIcon(), "Original bazooka icon assigned to item and inventory");
            FireGate gate = new FireGate();
            // Each rejection here changes exactly one argument from the accepted call two checks
            // below.
            Check(!gate.TryFire(0, false, true, false, 100, 6), "Client cannot authorize a shot");
            Check(!gate.TryFire(0, true, false, false, 100, 6), "Unheld item cannot fire");
            Check(!gate.TryFire(0, true, true, true, 100, 6), "Stored inventory item cannot fire");
            Check(!gate.TryFire(0, true, true, false, 0, 6), "Empty battery cannot fire");
            Check(gate.TryFire(0, true, true, false, 100, 6), "First held host shot accepted");
            // A shot at time 0 blocks 1.99 and allows exactly 2, so the cooldown boundary is
            // inclusive.
            Check(!gate.TryFire(1.99, true, true, false, 100, 6), "Cooldown blocks rapid repeat");
            Check(gate.TryFire(2, true, true, false, 100, 6), "Shot accepted at cooldown boundary");
            Check(!gate.TryFire(double.NaN, true, true, false, 100, 6), "Invalid clock rejected");
            Check(!gate.TryFire(10, true, true, false, float.NaN, 6), "Invalid battery value rejected");
            // The object is deactivated before components are added, so Unity defers their Awake
            // and the StatsManager stays a bare data holder.
            GameObject statsObject = new GameObject("Bazooka_TestStats");
            statsObject.SetActive(false);
            StatsManager stats = statsObject.AddComponent<StatsManager>();
            StatsManager.instance = stats;
            // Invokes REPOLib's non-public static RegisterItems by reflection, which fills
            // itemDictionary on the StatsManager instance set just above.
            typeof(Items).GetMethod("RegisterItems", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Check(stats.itemDictionary.ContainsKey("Item Chubby Bazooka V01"), "REPOLib registers Item in a real StatsManager fixture");
            Check(PrefabFactory.Item.value.valueMin == 1250 && PrefabFactory.Item.value.valueMax == 1250, "Default native shop value x4 gives exactly $5000");
            Check(PrefabFactory.Item.maxAmountInShop == 1 && PrefabFactory.Item.itemSecretShopType == SemiFunc.itemSecretShopType.none, "Normal bazooka eligible for regular shop pool");
            Check(PrefabFactory.TestItem.maxAmountInShop == 0, "TEST bazooka excluded from native shop pool");
            Check(stats.itemDictionary.ContainsKey("Item Chubby Bazooka TEST V021") && NetworkPrefabs.HasNetworkPrefab("Items/Item Chubby Bazooka TEST V021"), "Separate TEST save/network identity registered");
            Check(!prefab.GetComponent<BazookaBehaviour>().InfiniteAmmo && PrefabFactory.TestPrefab.GetComponent<BazookaBehaviour>().InfiniteAmmo, "Only TEST template has infinite ammo");
            Check(!Plugin.Instance.Config.Bind("Testing", "EnableInfiniteAmmoSpawn", false).Value, "F7 test mode defaults OFF");
            Harmony harmony = new Harmony("brasalin.repo.chubbybazooka.tests");
            // These four prefixes make the fixture behave as a singleplayer host outside the shop,
            // and they stay active for the rest of the run.
            harmony.Patch(AccessTools.Method(typeof(SemiFunc), "IsMasterClientOrSingleplayer"), prefix: new HarmonyMethod(typeof(RuntimeChecks), "True"));
            harmony.Patch(AccessTools.Method(typeof(SemiFunc), "IsMultiplayer"), prefix: new HarmonyMethod(typeof(RuntimeChecks), "False"));
            harmony.Patch(AccessTools.Method(typeof(SemiFunc), "MasterOnlyRPC"), prefix: new HarmonyMethod(typeof(RuntimeChecks), "True"));
            harmony.Patch(AccessTools.Method(typeof(SemiFunc), "RunIsShop"), prefix: new HarmonyMethod(typeof(RuntimeChecks), "False"));
            BazookaBehaviour sharedOwner = prefab.GetComponent<BazookaBehaviour>();
            GameManager manager = statsObject.AddComponent<GameManager>();
            // The GameManager instance field is set by reflection, because Awake does not run on
            // the inactive fixture.
            AccessTools.Field(typeof(GameManager), "instance").SetValue(null, manager);
            manager.SetGameMode(0);
            ItemBattery battery = prefab.GetComponent<ItemBattery>();
            ItemGun gun = prefab.GetComponent<ItemGun>();
            // Private references are wired by hand, since no lifecycle method runs on the stored
            // template.
            AccessTools.Field(typeof(ItemGun), "itemBattery").SetValue(gun, battery);
            AccessTools.Field(typeof(ItemBattery), "itemAttributes").SetValue(battery, prefab.GetComponent<ItemAttributes>());
            PhysGrabber player = statsObject.AddComponent<PhysGrabber>();
            PhysGrabObject physGrab = prefab.GetComponent<PhysGrabObject>();
            // Registers a grabbing player, so the item counts as held when it fires.
            physGrab.playerGrabbing.Add(player);
            prefab.GetComponent<Rigidbody>().isKinematic = false;
            Check(gun.Shoot(), "Real ItemGun.Shoot passes through Harmony to rocket launch");
            // One of six bars is 100 / 6, about 16.67, so 100 becomes about 83.33, inside the
            // checked range.
            Check(battery.batteryLife > 83 && battery.batteryLife < 84, "Actual launch consumes exactly one of six battery bars");
            Check(sharedOwner.ActiveRockets == 1, "Actual launch creates one tracked rocket");
            Check(!gun.Shoot(), "Actual firing method rejects repeat during cooldown");
            AmmoChecks(statsObject, player, battery);
            // Runs after AmmoChecks, so the TEST shots are also covered by this count.
            Check(UnityEngine.Object.FindObjectsOfType<ItemGunBullet>().Length == 0, "Original hitscan bullet is suppressed for bazooka");
            // Ends shot 1 from the first launch, so later ActiveRockets counts start at zero.
            sharedOwner.BazookaImpactRPC(1, Vector3.zero, false, new PhotonMessageInfo());
            physGrab.playerGrabbing.Clear();
            GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The wall spans x and y from 98 to 102 and has its centre plane at z 104. With depth
            // 0.02 its near face is at z 103.99.
            wall.transform.position = new Vector3(100, 100, 104);
            wall.transform.localScale = new Vector3(4, 4, 0.02f);
            // Transforms moved without a physics step, so they are synced before queries for them
            // to see the wall.
            Physics.SyncTransforms();
            RaycastHit hit;
            // The sweep from z 100 with vector (0, 0, 8) reaches z 108 and crosses the wall's 0.02
            // m thickness.
            Check(sharedOwner.FindHit(new Vector3(100, 100, 100), new Vector3(0, 0, 8), out hit), "Swept sphere detects a thin wall at rocket speed");
            Check(Math.Abs(hit.point.z - 103.99f) < 0.1f, "Collision point lies on the wall");
            // Starts inside the wall, which exercises the path where the sphere already overlaps
            // at the origin of the sweep.
            Check(sharedOwner.FindHit(new Vector3(100, 100, 104), Vector3.back, out hit), "Initial sphere overlap with thin wall is detected");
            Check(Vector3.Distance(hit.point, new Vector3(100, 100, 104)) < 0.1f && hit.point.sqrMagnitude > 1000,
                "Initial-overlap contact stays on real surface, never resets to world origin");
            Check(hit.normal.sqrMagnitude > 0.9f, "Initial-overlap contact has an outward surface normal");
            // x = 110 lies 8 m outside the wall's x range, so nothing should be hit.
            Check(!sharedOwner.FindHit(new Vector3(110, 100, 100), new Vector3(0, 0, 1), out hit), "Clear flight path has no false collision");
            Rocket rocket = sharedOwner.TrackRocket(1000, new Vector3(110, 100, 100), Vector3.forward, true);
            rocket.Step(0.02f);
            // 18 m/s × 0.02 s = 0.36 m, so z goes from 100 to 100.36.
            Check(Math.Abs(rocket.transform.position.z - 100.36f) < 0.001f, "Rocket advances 18 m/s in FixedUpdate step");
            Rocket collidingRocket = sharedOwner.TrackRocket(1001, new Vector3(100, 100, 100), Vector3.forward, true);
            // 0.25 s at 18 m/s moves 4.5 m, to z 104.5, which crosses the wall at 104.
            collidingRocket.Step(0.25f);
            // Reads the private finished flag by reflection, since Rocket exposes no state for it.
            Check((bool)typeof(Rocket).GetField("finished", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(collidingRocket), "Rocket collision stops simulation instead of tunnelling through wall");
            // Rocket 1001 hit the wall, so only rocket 1000 remains tracked.
            Check(sharedOwner.ActiveRockets == 1, "Impact removes the correct shot from the active projectile table");
            Check(UnityEngine.Object.FindObjectsOfType<Effects>().Length == 1, "Authoritative impact creates the blast visual");
            Effects blast = UnityEngine.Object.FindObjectOfType<Effects>();
            Check(blast.GetComponentsInChildren<ParticleSystem>().Length == 4 && blast.GetComponentsInChildren<Collider>().Length == 0,
                "Actual blast creates flash/fire/sparks/smoke without gameplay colliders");
            Check(gun.gunRecoilForce > 3.2f, "Held physical recoil increased while weapon mass stays unchanged");
            Check(VfxLight.Active <= 6, "Dynamic VFX light budget bounded to six");
            // Repeats the impact for 1001, which has already been resolved. The count of Effects
            // must stay at one.
            sharedOwner.BazookaImpactRPC(1001, hit.point, true, new PhotonMessageInfo());
            Check(UnityEngine.Object.FindObjectsOfType<Effects>().Length == 1, "Duplicate impact does not create a second blast");
            // Four seconds in one step is used to exceed the rocket's lifetime.
            rocket.Step(4);
            Check((bool)typeof(Rocket).GetField("finished", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rocket), "Rocket lifetime caps flight duration");
            Check(sharedOwner.ActiveRockets == 0, "Expired projectile removed from active table");
            // 987 is an arbitrary host-chosen ID that does not follow the earlier IDs.
            sharedOwner.BazookaLaunchRPC(987, new Vector3(120, 100, 100), Vector3.forward, new PhotonMessageInfo());
            Check(sharedOwner.ActiveRockets == 1, "Launch uses host-supplied shot ID even after earlier missed shots");
            sharedOwner.BazookaImpactRPC(987, new Vector3(120, 100, 103), false, new PhotonMessageInfo());
            Check(sharedOwner.ActiveRockets == 0, "Host-supplied ID matches subsequent impact");
            // Objects are destroyed immediately, because no frame passes in batch mode for Destroy
            // to complete.
            UnityEngine.Object.DestroyImmediate(wall);
            UnityEngine.Object.DestroyImmediate(rocket.gameObject);
            UnityEngine.Object.DestroyImmediate(collidingRocket.gameObject);
            DamageChecks(harmony, sharedOwner);
            // Passes Check as a delegate, so player-damage checks count toward the same total and
            // report.
            PlayerDamageChecks.Run(Check, harmony, sharedOwner);
            File.AppendAllText(ReportPath,
                "RESULT: " + passed + " passed; isolated fixtures in real Unity/game assemblies. Map gameplay and multiplayer require separate integration evidence.\n");
            Plugin.Log("BAZOOKA_SELFTEST_COMPLETE: " + passed + " checks passed.");
        }
        /// <summary>
        /// Reads the private healthCurrent field by reflection. The damage checks compare against
        /// it because it is not exposed directly.
        /// </summary>
        private static int Health(EnemyHealth health)
        {
            return (int)AccessTools.Field(typeof(EnemyHealth), "healthCurrent").GetValue(health);
        }

        /// <summary>
        /// Runs with the host patches and the held normal bazooka from Run. It restores
        /// StartingAmmo to 6 and re-initialises the normal template before returning.
        /// </summary>
        private static void AmmoChecks(GameObject fixture, PhysGrabber holder, ItemBattery normal)
        {
            // The copy is parented under the inactive storage object, like the template, so its
            // Awake is deferred.
            GameObject testCopy = UnityEngine.Object.Instantiate(PrefabFactory.TestPrefab, PrefabFactory.Storage.transform, false);
            BazookaBehaviour testBazooka = testCopy.GetComponent<BazookaBehaviour>();
            ItemGun testGun = testCopy.GetComponent<ItemGun>();
            ItemBattery testBattery = testCopy.GetComponent<ItemBattery>();
            AccessTools.Field(typeof(ItemGun), "itemBattery").SetValue(testGun, testBattery);
            AccessTools.Field(typeof(ItemBattery), "itemAttributes").SetValue(testBattery, testCopy.GetComponent<ItemAttributes>());
            testCopy.GetComponent<PhysGrabObject>().playerGrabbing.Add(holder);
            testCopy.GetComponent<AmmoPolicy>().Initialize();
            Check(testBazooka.InfiniteAmmo && testBattery.batteryBars == 6, "Cloned TEST prefab retains isolated ammo policy");
            Sprite icon = Assets.ItemIcon();
            // Calls the non-public OnDestroy directly on the copy to simulate a purchased item
            // being destroyed, then checks that the shared template icon survives.
            AccessTools.Method(typeof(ItemAttributes), "OnDestroy").Invoke(testCopy.GetComponent<ItemAttributes>(), null);
            Check(icon && PrefabFactory.Prefab.GetComponent<ItemAttributes>().icon == icon, "Destroying a purchased shelf item preserves the shared bazooka icon");
            float before = normal.batteryLife;
            for (int i = 0; i < 8; i++)
            {
                // Each pass sets the gate's private next time to negative infinity, so the
                // cooldown never blocks these eight shots.
                FireGate testGate = (FireGate)AccessTools.Field(typeof(BazookaBehaviour), "gate").GetValue(testBazooka);
                AccessTools.Field(typeof(FireGate), "next").SetValue(testGate, double.NegativeInfinity);
                Check(testGun.Shoot(), "TEST actual ItemGun shot beyond normal capacity: " + (i + 1));
                // Closes each shot with an impact RPC numbered i + 1 before the next shot.
                testBazooka.BazookaImpactRPC(i + 1, new Vector3(300, 100, 100), false, new PhotonMessageInfo());
            }
            // Eight shots exceed six bars. The TEST battery stays full while the normal battery
            // stays unchanged.
            Check(testBattery.batteryLife == 100 && normal.batteryLife == before, "Eight TEST shots do not drain TEST or refill normal ammo");
            // The cooldown set by the eighth shot is left in place here, so an immediate retry
            // must fail.
            Check(!testGun.Shoot(), "TEST still rejects immediate repeat during normal cooldown");
            testBattery.RemoveFullBar(1);
            Check(testBattery.batteryLife == 100, "Scoped native RemoveFullBar protection only on TEST");
            normal.RemoveFullBar(1);
            Check(normal.batteryLife < before, "Normal ammo still drains while TEST item exists");
            // Changes the host config value, then re-initialises the template's AmmoPolicy so the
            // new capacity applies to its battery.
            Plugin.StartingAmmo.Value = 3;
            PrefabFactory.Prefab.GetComponent<AmmoPolicy>().Initialize();
            Check(normal.batteryBars == 3, "Host config sets normal capacity to three rockets");
            FireGate lastRound = new FireGate();
            // 100 / 12, about 8.33, is one bar of a twelve-round capacity, and it is accepted as
            // the last round.
            Check(lastRound.TryFire(0, true, true, false, 100.0f / 12.0f, 12), "Last round accepted with configured twelve-round capacity");
            Check(!lastRound.TryFire(3, true, true, false, 0, 12), "Configured normal capacity never allows empty fire");
            // Restores six rounds so any checks that follow see the default capacity.
            Plugin.StartingAmmo.Value = 6;
            PrefabFactory.Prefab.GetComponent<AmmoPolicy>().Initialize();
            UnityEngine.Object.DestroyImmediate(testCopy);
        }



        /// <summary>
        /// The target is activated later, at which point Awake would run on its components. The
        /// three SkipAwake prefixes suppress it, so only the fields set here define the fixture.
        /// </summary>
        private static void DamageChecks(Harmony harmony, BazookaBehaviour owner)
        {
            // Arguments are distance, radius, max damage, falloff on and minimum fraction.
            Check(BlastDamage.Calculate(0, 3, 120, true, 0.25f) == 120, "Blast centre uses maximum damage");
            // 75 is 120 × 0.625, which is midway between a fraction of 1 and the 0.25 minimum at
            // half the radius.
            Check(BlastDamage.Calculate(1.5f, 3, 120, true, 0.25f) == 75, "Linear distance falloff produces expected damage");
            // Distance equal to the radius already counts as outside.
            Check(BlastDamage.Calculate(3, 3, 120, true, 0.25f) == 0, "Outside blast radius produces zero damage");
            Check(BlastDamage.Calculate(2, 3, 120, false, 0.25f) == 120, "Falloff can be disabled");
            Check(BlastDamage.Calculate(float.NaN, 3, 120, true, 0.25f) == 0, "Invalid target distance rejected");

            // Initialise only component identities; no shop, AI, renderer or network lifecycle is attached.
            harmony.Patch(AccessTools.Method(typeof(EnemyHealth), "Awake"), prefix: new HarmonyMethod(typeof(RuntimeChecks), "SkipAwake"));
            harmony.Patch(AccessTools.Method(typeof(Enemy), "Awake"), prefix: new HarmonyMethod(typeof(RuntimeChecks), "SkipAwake"));
            harmony.Patch(
                AccessTools.Method(typeof(EnemyBombThrowerHead), "Awake"),
                prefix: new HarmonyMethod(typeof(RuntimeChecks), "SkipAwake"));
            GameObject target = new GameObject("Bazooka_EnemyHealthFixture");
            target.SetActive(false);
            target.transform.position = new Vector3(200, 200, 200);
            Enemy enemyComponent = target.AddComponent<Enemy>();
            EnemyHealth health = target.AddComponent<EnemyHealth>();
            health.health = 1000;
            AccessTools.Field(typeof(EnemyHealth), "enemy").SetValue(health, enemyComponent);
            // The UnityEvents are created here because Awake is skipped and they would otherwise
            // be unset.
            health.onHurt = new UnityEvent();
            health.onDeathStart = new UnityEvent();
            health.onDeath = new UnityEvent();
            int deathEvents = 0;
            health.onDeath.AddListener(() => deathEvents++);
            SphereCollider collider = target.AddComponent<SphereCollider>();
            collider.radius = 0.2f;
            // A bomb head parented 10 m from the body. Resolve must return false for its collider
            // and not reach the parent's EnemyHealth.
            GameObject detachedCleanupHead = new GameObject("DetachedCleanupHeadFixture");
            detachedCleanupHead.transform.SetParent(target.transform, false);
            detachedCleanupHead.transform.localPosition = Vector3.right * 10f;
            detachedCleanupHead.AddComponent<EnemyBombThrowerHead>();
            SphereCollider cleanupHeadCollider = detachedCleanupHead.AddComponent<SphereCollider>();
            Check(
                !BlastDamage.Resolve(cleanupHeadCollider),
                "Detached Cleanup Crew bomb never forwards damage to distant body health");
            // Removed before the blast, so only the body and the duplicate collider are near the
            // blast point.
            UnityEngine.Object.DestroyImmediate(detachedCleanupHead);
            // A second collider on the same enemy, used to prove that damage is counted once per
            // EnemyHealth.
            GameObject duplicate = new GameObject("SecondEnemyCollider");
            duplicate.transform.SetParent(target.transform, false);
            duplicate.transform.localPosition = new Vector3(0.1f, 0, 0);
            duplicate.AddComponent<SphereCollider>().radius = 0.1f;
            target.SetActive(true);
            // Calls OnSpawn directly after activation to start health, since Awake is skipped.
            health.OnSpawn();
            Physics.SyncTransforms();

            // Fixes every blast setting, so the expected health values below do not depend on user
            // configuration.
            Plugin.BlastRadius.Value = 3;
            Plugin.BlastMaxDamage.Value = 120;
            Plugin.DamageFalloff.Value = true;
            Plugin.MinimumDamageFraction.Value = 0.25f;
            Plugin.BlastLineOfSight.Value = false;
            // The point is 1 m from the centre and 0.8 m from the 0.2 m collider surface. The
            // result 1000 − 904 = 96 equals 0.8 × 120.
            Vector3 point = target.transform.position - Vector3.right;
            int applied = BlastDamage.Apply(point, owner.transform);
            Check(applied == 1, "Two colliders resolve to one unique EnemyHealth target");
            Check(Health(health) == 904, "Real EnemyHealth.Hurt subtracts expected blast damage once");
            // Resistance 0.5 halves 100 damage to 50, taking 904 to 854.
            health.OverrideDamageResistance(0.5f, 1);
            health.Hurt(100, Vector3.up);
            Check(Health(health) == 854, "Native enemy damage resistance remains effective");
            // Resets resistance so the blasts below take the full 96.
            health.OverrideDamageResistance(0, 0);

            GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The thin wall sits halfway between the blast point and the enemy, so the line of
            // sight is blocked.
            wall.transform.position = target.transform.position - Vector3.right * 0.5f;
            wall.transform.localScale = new Vector3(0.1f, 2, 2);
            Plugin.BlastLineOfSight.Value = true;
            Physics.SyncTransforms();
            Check(BlastDamage.Apply(point, owner.transform) == 0 && Health(health) == 854, "World cover blocks blast damage");
            UnityEngine.Object.DestroyImmediate(wall);
            Plugin.BlastLineOfSight.Value = false;
            // Moving the point 10 m further away puts the enemy 11 m away, well beyond the 3 m
            // radius.
            Check(BlastDamage.Apply(point - Vector3.right * 10, owner.transform) == 0 && Health(health) == 854, "Enemy outside radius is not damaged");

            owner.TrackRocket(2001, point, Vector3.right, true);
            // 854 − 96 = 758 after the first impact. The second Impact with the same ID must leave
            // health unchanged.
            owner.Impact(2001, point, true);
            int afterFirst = Health(health);
            owner.Impact(2001, point, true);
            Check(afterFirst == 758 && Health(health) == afterFirst, "Duplicate authoritative impact cannot apply a second blast");

            MethodInfo isHost = AccessTools.Method(typeof(SemiFunc), "IsMasterClientOrSingleplayer");
            // Unpatch with this instance's ID removes only its own prefix. The host query is
            // switched to false, then restored to true after the check.
            harmony.Unpatch(isHost, HarmonyPatchType.Prefix, harmony.Id);
            harmony.Patch(isHost, prefix: new HarmonyMethod(typeof(RuntimeChecks), "False"));
            Check(BlastDamage.Apply(point, owner.transform) == 0 && Health(health) == afterFirst, "Non-host blast cannot mutate enemy health");
            harmony.Unpatch(isHost, HarmonyPatchType.Prefix, harmony.Id);
            harmony.Patch(isHost, prefix: new HarmonyMethod(typeof(RuntimeChecks), "True"));

            // Raw native damage enters DeathImpulseRPC; masterless self-RPC completes the same clean-up path.
            health.Hurt(2000, Vector3.up);
            Check(Health(health) == 0 && (bool)AccessTools.Field(typeof(EnemyHealth), "deadImpulse").GetValue(health), "Lethal damage enters the native enemy death sequence");
            // Invoked directly with an empty message info, standing in for the RPC that a master
            // client would send.
            health.DeathImpulseRPC(new PhotonMessageInfo());
            // deathEvents counts onDeath invocations, so exactly one listener call is required.
            Check(deathEvents == 1 && (bool)AccessTools.Field(typeof(EnemyHealth), "dead").GetValue(health), "Native death event completes once");
            UnityEngine.Object.DestroyImmediate(target);
        }
    }
}
