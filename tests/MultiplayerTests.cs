/*
 * Checks the bazooka's network rules with a fake Photon setup in which actor 1 is both local
 * player and master client. Each test reloads the plugin, starts a run, calls RPC methods directly
 * with chosen senders, and asserts that only the permitted sender changes anything. The last test
 * sets friendly-fire options per case and reads the friend's and the shooter's health after one
 * blast.
 */
using Example;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using RepoBazooka;
using UnityEngine;
using Xunit;

namespace Tests;

public class MultiplayerTests
{
    private static Vector3 Eye => Camera.main.transform.position;
    /// <summary>
    /// Actor 2 is never the master here, so any RPC carrying this info counts as coming from a
    /// client.
    /// </summary>
    private static readonly PhotonMessageInfo FromClient = new(new Player(2));

    [Fact]
    public void OnlyTheOwnerOfTheHoldingAvatarTogglesTheBazooka()
    {
        Host.Load();
        Run.Start(1);
        Run.Player(view: 1, actor: 1);
        // The bazooka is held by the avatar with view 7, owned by actor 2, so only actor 2 may
        // toggle it. The three calls below come from actor 3, from an empty info, and from actor 1
        // naming view 1; all must leave it off.
        var toggle = Host.Held(Run.Player(Vector3.right * 2, view: 7, actor: 2)).GetComponent<ItemToggle>();
        toggle.ToggleItemRPC(7, new PhotonMessageInfo(new Player(3)));
        toggle.ToggleItemRPC(7, default);
        toggle.ToggleItemRPC(1, new PhotonMessageInfo(new Player(1)));
        Assert.False(toggle.toggleState);
        toggle.ToggleItemRPC(7, FromClient);
        Assert.True(toggle.toggleState);
        // The stock handgun is not bound by that rule: a toggle with an empty sender still
        // switches it on.
        var handgun = Object.Instantiate(Resources.Load<GameObject>("items/items/Item Gun Handgun"), Vector3.zero, Quaternion.identity).GetComponent<ItemToggle>();
        handgun.ToggleItemRPC(7, default);
        Assert.True(handgun.toggleState);
    }

    [Fact]
    public void OnlyTheMastersLaunchAndImpactCount()
    {
        Host.Load();
        Run.Start(1);
        var bazooka = Host.Held(Run.Player());
        Run.Wall(Eye + Vector3.forward * 5, new Vector3(4, 4, 0.2f));
        // A client's launch request must spawn nothing, while the master's own Shoot spawns
        // exactly one rocket.
        bazooka.BazookaLaunchRPC(40, Eye, Vector3.forward, FromClient);
        Assert.Empty(Object.FindObjectsOfType<Rocket>());
        Assert.True(bazooka.GetComponent<ItemGun>().Shoot());
        var rocket = Assert.Single(Object.FindObjectsOfType<Rocket>());
        // A client's claimed impact must neither end the rocket nor make a blast; within 20 frames
        // the rocket reaches the wall by itself and explodes once.
        bazooka.BazookaImpactRPC(rocket.Shot, Eye, true, FromClient);
        Run.Frames(1);
        Assert.True(rocket);
        Assert.Empty(Object.FindObjectsOfType<Effects>());
        Run.Frames(20);
        Assert.False(rocket);
        Assert.Single(Object.FindObjectsOfType<Effects>());
    }

    [Fact]
    public void TheCapacityRpcTakesOnlyTheMastersValuesInRange()
    {
        Host.Load("[Ammo]\nStartingRockets = 5\n");
        Run.Start(1);
        var item = REPOLib.Modules.Items.SpawnItem(PrefabFactory.Item, Vector3.zero, Quaternion.identity);
        Run.Frames(1);
        var battery = item.GetComponent<ItemBattery>();
        Assert.Equal(5, battery.batteryBars);
        var policy = item.GetComponent<AmmoPolicy>();
        var master = new PhotonMessageInfo(PhotonNetwork.MasterClient);
        policy.BazookaCapacityRPC(4, master);
        Assert.Equal(4, battery.batteryBars);
        // 13 and 0 lie outside the accepted range and 8 comes from a client, so the count stays at
        // the 4 the master set.
        policy.BazookaCapacityRPC(13, master);
        policy.BazookaCapacityRPC(0, master);
        policy.BazookaCapacityRPC(8, FromClient);
        Assert.Equal(4, battery.batteryBars);
    }

    [Fact]
    public void AClientCannotUseTheSpawnKey()
    {
        Host.Load("[Testing]\nEnableInfiniteAmmoSpawn = true\n");
        Run.Start(1);
        // The master stays actor 1 while the local player becomes actor 2, making this machine a
        // client, so the key press must be refused and logged.
        PhotonNetwork.LocalPlayer = new Player(2);
        Run.Player();
        Run.Frames(1, KeyCode.F7);
        Assert.Empty(Object.FindObjectsOfType<BazookaBehaviour>());
        Assert.Contains("F7 test spawn refused", Host.Log);
    }

    /// <summary>
    /// A blast on a wall 2.9 m ahead of the shooter's eye: a friend's near surface is 0.8 m from it,
    /// the shooter's 2.89 m.
    /// </summary>
    [Theory]
    [InlineData("", "", 100, 100)]
    [InlineData("EnableFriendlyFire = true", "", 56, 100)]
    [InlineData("EnableFriendlyFire = true\nAllowSelfDamage = true", "", 56, 98)]
    [InlineData("EnableFriendlyFire = true\nPlayerDamageRadius = 1.6", "", 70, 100)]
    [InlineData("EnableFriendlyFire = true", "cover", 100, 100)]
    [InlineData("EnableFriendlyFire = true", "deadSet", 100, 100)]
    [InlineData("EnableFriendlyFire = true", "isDisabled", 100, 100)]
    public void FriendlyFireHurtsPlayersOnlyAsTheHostAllows(string config, string arrange, int friendHealth, int shooterHealth)
    {
        // Damage taken is 100 minus the expected health: 44 for the friend by default, 30 with a
        // 1.6 m player radius, and 2 for the shooter only when self-damage is on.
        Host.Load("[FriendlyFire]\n" + config + "\n");
        Run.Start(1);
        var shooter = Run.Player(view: 1, actor: 1);
        var bazooka = Host.Held(shooter);
        var blast = Eye + Vector3.forward * 2.87f;
        Run.Wall(Eye + Vector3.forward * 3, new Vector3(4, 4, 0.2f));
        var friend = Run.Player(blast + Vector3.right * 1.2f, view: 2, actor: 2).playerAvatar;
        new GameObject("Arm").transform.SetParent(friend.transform, false);
        friend.transform.Find("Arm").gameObject.AddComponent<SphereCollider>().radius = 0.2f;
        // Any other arrange value names a PlayerAvatar bool field that is set true by reflection;
        // cover, deadSet and isDisabled must each spare the friend.
        if (arrange == "cover") Run.Wall(blast + Vector3.right * 0.6f, new Vector3(0.1f, 2, 1));
        else if (arrange != "") AccessTools.Field(typeof(PlayerAvatar), arrange).SetValue(friend, true);
        bazooka.GetComponent<ItemGun>().Shoot();
        Run.Frames(10);
        Assert.Single(Object.FindObjectsOfType<Effects>());
        Assert.Equal(friendHealth, friend.playerHealth.health);
        Assert.Equal(shooterHealth, shooter.playerAvatar.playerHealth.health);
    }
}
