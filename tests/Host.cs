using System;
using System.IO;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using RepoBazooka;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Plays the loader's and the game's part for the tests: one fresh scene per test.
/// </summary>
public static class Host
{
    public static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.Id + ".cfg");
    private static StringWriter log;

    public static string Log => log.ToString();

    /// <summary>Loads both plugins as the loader does, after the config file holds the given text.</summary>
    public static Plugin Load(string config = null)
    {
        new Harmony("tests").UnpatchAll();
        Scene.Clear();
        PhotonNetwork.LocalPlayer = PhotonNetwork.MasterClient = new Player(1);
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        if (config != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, config);
        }
        Console.SetOut(log = new StringWriter());
        new GameObject("REPOLib").AddComponent<REPOLib.Plugin>();
        return new GameObject(Plugin.Id).AddComponent<Plugin>();
    }

    /// <summary>A run as the game starts it: mode, run, stats and a generated level.</summary>
    public static void StartRun(int gameMode = 0)
    {
        var game = new GameObject("Game");
        game.AddComponent<GameManager>().SetGameMode(gameMode);
        game.AddComponent<RunManager>();
        game.AddComponent<StatsManager>().RunStartStats();
        game.AddComponent<LevelGenerator>().Generated = true;
    }

    /// <summary>A player at the origin with a collider, a controller and a camera looking along +z.</summary>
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

    /// <summary>An enemy with a sphere collider, spawned with the given health.</summary>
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

    public static int Health(EnemyHealth enemy) => (int)AccessTools.Field(typeof(EnemyHealth), "healthCurrent").GetValue(enemy);

    public static GameObject Wall(Vector3 at, Vector3 size)
    {
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = at;
        wall.transform.localScale = size;
        return wall;
    }

    /// <summary>A shop bazooka spawned as a purchase would, held by the grabber along +z.</summary>
    public static BazookaBehaviour Held(PhysGrabber holder, bool test = false)
    {
        var item = REPOLib.Modules.Items.SpawnItem(test ? PrefabFactory.TestItem : PrefabFactory.Item, new Vector3(0, 1.2f, 0.6f), Quaternion.identity);
        item.GetComponent<PhysGrabObject>().playerGrabbing.Add(holder);
        Scene.Frame();
        return item.GetComponent<BazookaBehaviour>();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Scene.Frame();
    }
}
