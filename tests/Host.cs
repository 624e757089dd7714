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
        return Example.Program.Load();
    }

    /// <summary>A bazooka spawned ahead of the camera as a purchase would, and held by the player.</summary>
    public static BazookaBehaviour Held(PhysGrabber holder, bool test = false)
    {
        var item = REPOLib.Modules.Items.SpawnItem(test ? PrefabFactory.TestItem : PrefabFactory.Item, Camera.main.transform.position + Vector3.forward * 1.4f, Quaternion.identity);
        Example.Run.Grab(item, holder);
        Scene.Frame();
        return item.GetComponent<BazookaBehaviour>();
    }
}
