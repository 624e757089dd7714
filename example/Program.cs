// The start: a short console host that plays the mod loader's part, loading each plugin as a
// component on a new GameObject, and then the game's part of one short singleplayer run.
using System;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using RepoBazooka;
using UnityEngine;

namespace Example;

public static class Program
{
    public static int Main()
    {
        // With --bazooka-selftest the plugin's Awake runs the checks and ends the process.
        Run.Play(Load());
        return 0;
    }

    /// <summary>Loads the plugins as the loader does, each on a new GameObject.</summary>
    public static Plugin Load()
    {
        // The item library's plugin loads first, as the bazooka depends on it.
        new GameObject("REPOLib").AddComponent<REPOLib.Plugin>();
        return new GameObject(Plugin.Id).AddComponent<Plugin>();
    }
}

/// <summary>
/// The game's part: a run with a player, one enemy before a wall, and frames at 50 a second.
/// </summary>
public static class Run
{
    /// <summary>A run as the game starts it: mode, run manager, stats and a generated level.</summary>
    public static void Start(int gameMode = 0)
    {
        var game = new GameObject("Game");
        game.AddComponent<GameManager>().SetGameMode(gameMode);
        game.AddComponent<RunManager>();
        game.AddComponent<StatsManager>().RunStartStats();
        game.AddComponent<LevelGenerator>().Generated = true;
    }

    /// <summary>A player with a collider, a controller, a grabber and a camera at eye height along +z.</summary>
    public static PhysGrabber Player(Vector3 at = default, int view = 1, int actor = 1)
    {
        var body = new GameObject("Player");
        body.transform.position = at;
        body.AddComponent<PlayerHealth>();
        var avatar = body.AddComponent<PlayerAvatar>();
        var photon = body.AddComponent<PhotonView>();
        photon.ViewID = view;
        photon.OwnerActorNr = actor;
        body.AddComponent<SphereCollider>().radius = 0.4f;
        body.AddComponent<PlayerController>().playerAvatarScript = avatar;
        var grabber = body.AddComponent<PhysGrabber>();
        grabber.playerAvatar = avatar;
        grabber.isLocal = true;
        var eye = new GameObject("Main Camera");
        eye.transform.SetParent(body.transform, false);
        eye.transform.localPosition = new Vector3(0, 1.6f, 0);
        eye.AddComponent<Camera>();
        return grabber;
    }

    public static EnemyHealth Enemy(Vector3 at, int health = 500)
    {
        var body = new GameObject("Enemy");
        body.transform.position = at;
        body.AddComponent<Enemy>();
        var enemy = body.AddComponent<EnemyHealth>();
        enemy.health = health;
        enemy.OnSpawn();
        body.AddComponent<SphereCollider>().radius = 0.5f;
        return enemy;
    }

    public static int Health(EnemyHealth enemy) => (int)HarmonyLib.AccessTools.Field(typeof(EnemyHealth), "healthCurrent").GetValue(enemy);

    public static GameObject Wall(Vector3 at, Vector3 size)
    {
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = at;
        wall.transform.localScale = size;
        return wall;
    }

    /// <summary>The player takes the item, pointing along the camera's view.</summary>
    public static ItemGun Grab(GameObject item, PhysGrabber player)
    {
        item.GetComponent<PhysGrabObject>().playerGrabbing.Add(player);
        item.transform.rotation = Camera.main.transform.rotation;
        return item.GetComponent<ItemGun>();
    }

    public static void Frames(int count, params KeyCode[] pressed)
    {
        for (int i = 0; i < count; i++) Scene.Frame(i == 0 ? pressed : Array.Empty<KeyCode>());
    }

    public static void Play(Plugin plugin)
    {
        Start();
        var player = Player();
        var eye = Camera.main.transform.position;
        var enemy = Enemy(eye + Vector3.forward * 6);
        Wall(eye + Vector3.forward * 7, new Vector3(4, 4, 0.2f));
        Frames(5);
        // The host presses the configured test-spawn key; binding the key again returns its entry.
        Frames(5, plugin.Config.Bind("Testing", "InfiniteAmmoSpawnKey", KeyCode.F7).Value);
        var item = UnityEngine.Object.FindObjectsOfType<BazookaBehaviour>().FirstOrDefault()?.gameObject
            ?? REPOLib.Modules.Items.SpawnItem(StatsManager.instance.itemDictionary[PrefabFactory.ItemId], eye + Vector3.forward * 1.4f, Quaternion.identity);
        Frames(1);
        var gun = Grab(item, player);
        // The use action: a shot, one at once that the cooldown refuses, and one 2.5 s later.
        bool first = gun.Shoot(), second = gun.Shoot();
        Frames(125);
        bool third = gun.Shoot();
        Frames(14);
        var battery = item.GetComponent<ItemBattery>();
        int bars = Mathf.RoundToInt(battery.batteryLife * battery.batteryBars / 100f);
        Console.WriteLine($"Shots: {first}, {second}, {third}");
        Console.WriteLine($"Enemy health: {Health(enemy)} of {enemy.health}");
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: battery {1:F1}, {2} of {3} bars", item.name, battery.batteryLife, bars, battery.batteryBars));
        Console.WriteLine($"Rockets flying: {UnityEngine.Object.FindObjectsOfType<Rocket>().Length}");
    }
}
