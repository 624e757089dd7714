/*
 * Plays single-player scenarios end to end. Each test loads a config, starts a run, holds a
 * bazooka or presses a key for some frames, and checks what is left in the scene. The tests cover
 * the test-spawn key, when a shot may fire and what it costs, and how a rocket ends. They also
 * check how a blast's damage depends on distance, cover and radius.
 */
using System;
using System.Linq;
using Example;
using RepoBazooka;
using UnityEngine;
using Xunit;

namespace Tests;

public class PlayTests
{
    private static Vector3 Eye => Camera.main.transform.position;

    [Fact]
    public void TheConfiguredSpawnKeySpawnsOneTestBazookaAheadOfTheCamera()
    {
        Host.Load("[Testing]\nEnableInfiniteAmmoSpawn = true\nInfiniteAmmoSpawnKey = F8\n");
        Run.Start();
        Run.Player();
        // F7 is the default key but F8 is configured, so F7 must do nothing.
        Run.Frames(1, KeyCode.F7);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<BazookaBehaviour>());
        Run.Frames(1, KeyCode.F8);
        var spawned = Assert.Single(UnityEngine.Object.FindObjectsOfType<BazookaBehaviour>());
        Assert.True(spawned.InfiniteAmmo);
        Assert.True(spawned.transform.position == Eye + Vector3.forward * 1.4f);
        Assert.Contains("BAZOOKA_TEST_SPAWN", Host.Log);
        // Keeping F8 down for 100 more frames must not add a second bazooka.
        Run.Frames(100, KeyCode.F8);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<BazookaBehaviour>());
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void SpawnKeyNeedsTheSettingAndAGeneratedLevel(bool enabled, bool generated)
    {
        Host.Load($"[Testing]\nEnableInfiniteAmmoSpawn = {enabled}\n");
        Run.Start();
        // Each case drops one condition: the setting is off with a generated level, or on without
        // one.
        LevelGenerator.Instance.Generated = generated;
        Run.Player();
        Run.Frames(1, KeyCode.F7);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<BazookaBehaviour>());
    }

    [Fact]
    public void AHeldBazookaFiresOneRocketAndUsesOneBar()
    {
        Host.Load();
        Run.Start();
        var gun = Host.Held(Run.Player()).GetComponent<ItemGun>();
        Assert.True(gun.Shoot());
        // A second shot in the same frame is refused. The shot that fired takes one of six bars,
        // leaving 100 × 5 / 6 ≈ 83.333, and spawns no ordinary bullet.
        Assert.False(gun.Shoot());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Rocket>());
        Assert.Equal(100f * 5 / 6, gun.GetComponent<ItemBattery>().batteryLife, 3);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ItemGunBullet>());
    }

    [Fact]
    public void UnheldStoredAndEmptyBazookasDoNotFire()
    {
        Host.Load();
        Run.Start();
        var player = Run.Player();
        var bazooka = Host.Held(player);
        var gun = bazooka.GetComponent<ItemGun>();
        var grab = bazooka.GetComponent<PhysGrabObject>();
        // Three refusals in turn: nobody grabbing, equipped, and a battery of 10, which is below
        // one bar of 100 / 6 ≈ 16.7.
        grab.playerGrabbing.Clear();
        Assert.False(gun.Shoot());
        grab.playerGrabbing.Add(player);
        bazooka.GetComponent<ItemEquippable>().isEquipped = true;
        Assert.False(gun.Shoot());
        bazooka.GetComponent<ItemEquippable>().isEquipped = false;
        bazooka.GetComponent<ItemBattery>().batteryLife = 10f;
        Assert.False(gun.Shoot());
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Rocket>());
    }

    [Fact]
    public void TheTestBazookaNeverDrains()
    {
        Host.Load();
        Run.Start();
        var gun = Host.Held(Run.Player(), test: true).GetComponent<ItemGun>();
        for (int shot = 0; shot < 8; shot++)
        {
            Assert.True(gun.Shoot());
            // Waiting 110 frames between shots lets all eight fire; the battery must still be full
            // afterwards.
            Run.Frames(110);
        }
        Assert.Equal(100f, gun.GetComponent<ItemBattery>().batteryLife);
    }

    [Fact]
    public void ARocketExplodesOnceOnAWall()
    {
        Host.Load();
        Run.Start();
        var gun = Host.Held(Run.Player()).GetComponent<ItemGun>();
        Run.Wall(Eye + Vector3.forward * 5, new Vector3(4, 4, 0.2f));
        gun.Shoot();
        Run.Frames(20);
        var blast = Assert.Single(UnityEngine.Object.FindObjectsOfType<Effects>());
        Assert.Equal(4, blast.GetComponentsInChildren<ParticleSystem>().Length);
        // The wall's near face is 5 − 0.1 = 4.9 m ahead of the eye, and the blast is expected 0.03
        // m before it.
        Assert.Equal(Eye.z + 4.87f, blast.transform.position.z, 2);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Rocket>());
    }

    [Fact]
    public void ARocketThatMeetsNothingEndsAfterItsLifetime()
    {
        Host.Load();
        Run.Start();
        Host.Held(Run.Player()).GetComponent<ItemGun>().Shoot();
        // With nothing in its path, the rocket survives 190 frames, is gone by 210, and leaves no
        // blast.
        Run.Frames(190);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Rocket>());
        Run.Frames(20);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Rocket>());
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Effects>());
    }

    [Fact]
    public void ABlastHurtsANearbyEnemyOnceByDistance()
    {
        Host.Load("[Damage]\nRadius = 4\nMaxDamage = 200\nMinimumDamageFraction = 0.5\n");
        Run.Start();
        var gun = Host.Held(Run.Player()).GetComponent<ItemGun>();
        Run.Wall(Eye + Vector3.forward * 6, new Vector3(4, 4, 0.2f));
        var enemy = Run.Enemy(Eye + new Vector3(1.5f, 0, 5));
        var arm = new GameObject("Arm");
        arm.transform.SetParent(enemy.transform, false);
        arm.AddComponent<SphereCollider>().radius = 0.3f;
        gun.Shoot();
        Run.Frames(20);
        var centre = UnityEngine.Object.FindObjectOfType<Effects>().transform.position;
        // Enemies start at 500 health. Damage falls linearly from 200 toward half at the 4 m
        // radius; at d = 2 it is 200 × (1 − 0.25) = 150. The Arm gives the enemy a second
        // collider, yet the loss must equal a single hit.
        float distance = Vector3.Distance(centre, enemy.transform.position) - 0.5f;
        Assert.Equal((int)Math.Round(200 * (1 - 0.5 * distance / 4)), 500 - Run.Health(enemy));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CoverBlocksWhileLineOfSightIsRequiredAndTheRadiusBounds(bool lineOfSight)
    {
        Host.Load($"[Damage]\nRequireLineOfSight = {lineOfSight}\n");
        Run.Start();
        var gun = Host.Held(Run.Player()).GetComponent<ItemGun>();
        Run.Wall(Eye + Vector3.forward * 6, new Vector3(4, 4, 0.2f));
        // The covered enemy stands 1 m behind the wall and is spared only when line of sight is
        // required; the far one, about 4 m to the side, is spared either way.
        var covered = Run.Enemy(Eye + Vector3.forward * 7);
        var far = Run.Enemy(Eye + new Vector3(4, 0, 5.9f));
        gun.Shoot();
        Run.Frames(20);
        Assert.Equal(lineOfSight, Run.Health(covered) == 500);
        Assert.Equal(500, Run.Health(far));
    }

    [Fact]
    public void StartingRocketsSetTheCapacityWhenTheBatteryStarts()
    {
        Host.Load("[Ammo]\nStartingRockets = 3\n");
        Run.Start();
        var battery = REPOLib.Modules.Items.SpawnItem(PrefabFactory.Item, Vector3.zero, Quaternion.identity).GetComponent<ItemBattery>();
        // The prefab comes with six bars; StartingRockets applies only after a frame, once the
        // battery has started.
        Assert.Equal(6, battery.batteryBars);
        Run.Frames(1);
        Assert.Equal(3, battery.batteryBars);
    }
}
