// Stand-in for the host game's run, its managers and its helper functions (global namespace).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;

public static class SemiFunc
{
    public enum itemVolume { small, large }
    public enum itemSecretShopType { none, shelf }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsMultiplayer() => GameManager.instance && GameManager.instance.gameMode == 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;

    /// <summary>True in singleplayer; in multiplayer only for an RPC that the master sent.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool MasterOnlyRPC(PhotonMessageInfo info) => !IsMultiplayer() || info.Sender != null && info.Sender.IsMasterClient;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool RunIsLevel() => RunManager.instance && RunManager.instance.levelCurrent == RunManager.Level.Level;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool RunIsLobby() => RunManager.instance && RunManager.instance.levelCurrent == RunManager.Level.Lobby;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool RunIsShop() => RunManager.instance && RunManager.instance.levelCurrent == RunManager.Level.Shop;

    // The stand-in has no text fields.
    public static bool NoTextInputsActive() => true;

    // The stand-in has no camera to shake.
    public static void CameraShakeImpactDistance(Vector3 position, float strength, float time, float distanceMin, float distanceMax) { }

    /// <summary>The layers of world geometry and physical objects.</summary>
    public static int LayerMaskGetVisionObstruct() => 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("PhysGrabObject");
}

public sealed class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public int gameMode;

    private void Awake() => instance = this;

    /// <summary>0 is singleplayer, 1 multiplayer.</summary>
    public void SetGameMode(int mode) => gameMode = mode;
}

public sealed class RunManager : MonoBehaviour
{
    public enum Level { Level, Lobby, Shop }

    public static RunManager instance;
    public Level levelCurrent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;
}

public sealed class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    private void Awake() => Instance = this;
}

public sealed class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new();

    private void Awake() => instance = this;

    /// <summary>Starts a run's stats with an empty item dictionary.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RunStartStats() => itemDictionary.Clear();
}

public sealed class AudioManager : MonoBehaviour
{
    public static AudioManager instance;
    public AudioMixerGroup SoundMasterGroup;

    private void Awake() => instance = this;
}
